/*
 * Declares plain named integer sets with no behaviour; members given no explicit number take C#
 * defaults that count up from zero.
 */
namespace MonitoringInput
{
    public enum CheckReportEnum
    {
        None = 0,
        InvalidCheckSum = 1,
        NoCheckSum = 2,
        Valid = 3,
        Invalid = 4,
        Calculating = 5,
        WrongTemplateVersion = 6,
        NotUploaded = 7,
        IsFGODifferent = 8,
        InvalidSubtree = 9,
        IsFileRenamed = 10,
        Unknown = 11,
    }
    public enum FolderSourceEnum
    {
        /// <summary>
        /// ReportFolder gets 0, so it is also the default value of this type.
        /// </summary>
        ReportFolder,
        ArcFolder,
    }
    public enum ItemStatusEnum
    {
        None = 0,
        New = 1,
        Changed = 2,
        NotChanged = 3,
        Removed = 4
    }
    public enum OpenFileViewTypeEnum
    {
        Template = 0,
        Report = 1
    }
    public enum ScheduleEnum
    {
        /// <summary>
        /// EveryDay and Interval are unnumbered, so they follow as 1 and 2.
        /// </summary>
        EveryStartProgramm = 0,
        EveryDay,
        Interval
    }
    public enum StartAppActionEnum
    {
        Setup,
        Normal
    }
}
