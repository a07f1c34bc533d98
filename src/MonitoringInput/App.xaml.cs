using System.Windows;
using Converter;


namespace MonitoringInput
{
    /// <summary>
    /// The order Top, Middle, Down gives the underlying values 0, 1, 2.
    /// </summary>
    public enum AppLevelEnum
    {
        Top,    //ОСНОВН
        Middle, //ПРОМ
        Down,   //ЭКСП
    }
}
