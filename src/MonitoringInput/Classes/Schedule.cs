/*
 * Holds the on/off switch for scheduled upload and its ScheduleItem, and converts both to and from
 * a "Schedule" XML element. Parse reads the IsOn attribute and hands the child element to
 * ScheduleItem.Parse. ToXElement writes the same shape back.
 */
using System;
using Contracts;
using System.Xml.Linq;
using Shared.Base;

namespace MonitoringInput.Classes
{
    /// <summary>
    /// График
    /// </summary>
    public class Schedule : BasePropertyChanged, IToXElement
    {
        private static object __locker = new object();
        #region Поля, свойства
        private bool _isOn;
        /// <summary>
        /// Выгрузка по графику
        /// Вкл / Выкл
        /// </summary>
        public bool IsOn { get { return _isOn; } set { _isOn = value; RaisePropertyChanged("IsOn"); } }

        private ScheduleItem _scheduleItem;
        public ScheduleItem ScheduleItem { get { return _scheduleItem; } set { _scheduleItem = value; RaisePropertyChanged("ScheduleItem"); } }

        #endregion

        #region Parse
        /// <summary>
        /// Parse
        /// </summary>
        /// <param name="e">Xml</param>
        public static Schedule Parse(XElement e)
        {
            // Parse needs an IsOn attribute whose value bool.Parse accepts, "true" or "false" in
            // any case; a missing attribute or any other text throws.
            lock (__locker)
            {
                var res = new Schedule();

                res.IsOn = bool.Parse(e.Attribute("IsOn").Value);
                // Without a ScheduleItem child this passes null to ScheduleItem.Parse, which
                // throws when it reads the attributes.
                res.ScheduleItem = ScheduleItem.Parse(e.Element("ScheduleItem"));

                return res;
            }
        }
        #endregion

        #region ToXElement
        /// <summary>
        /// В формат xml
        /// </summary>
        public XElement ToXElement()
        {
            var elm = new XElement("Schedule");
            elm.Add(new XAttribute("IsOn", this.IsOn));
            // ScheduleItem must be set here. Parse always sets it, but a Schedule built with new
            // and never assigned one throws.
            elm.Add(this.ScheduleItem.ToXElement());

            return elm;
        }
        #endregion
    }
}
