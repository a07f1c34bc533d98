namespace MonitoringInput.Distribute
{
    /// <summary>
    /// Папка для выгрузки
    /// </summary>
    public class UploadFolder : ExchangeFolder
    {
        #region Clone
        /// <summary>
        /// Сделать клона
        /// </summary>
        /// <returns></returns>
        public UploadFolder Clone()
        {
            // Copies only Name, because FullName is derived from it.
            return new UploadFolder
            {
                Name = this.Name
            };
        }
        #endregion

        /// <summary>
        /// Полное наименование папки
        /// </summary>
        public override string FullName
        {
            // Resolved under ConfigHelper.OutgoingDownLevelFolder on every read, so it follows
            // later changes of that setting.
            get { return System.IO.Path.Combine(ConfigHelper.OutgoingDownLevelFolder, this.Name); }
        }

        /// <summary>
        /// Наименование XML-тега
        /// </summary>
        protected override string NodeName
        {
            get { return "UploadFolder"; }
        }
    }
}
