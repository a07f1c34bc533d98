/*
 * Holds one schedule entry: the interval kind RunAt and a day count that is used with Interval.
 * Parse keeps the defaults for any attribute that is absent. ToXElement always writes RunAt but
 * writes Day only for Interval, so an item with RunAt other than Interval and Day 5 reads back
 * with Day 0.
 */
using System;
using Contracts;
using System.Xml.Linq;
using Shared.Base;

namespace MonitoringInput.Classes
{
    /// <summary>
    /// Элемент графика
    /// </summary>
    public class ScheduleItem : BasePropertyChanged, IToXElement
    {
        /// <summary>
        /// This lock object is public, so other code can lock on it as well; Parse holds it while
        /// it builds the item.
        /// </summary>
        public static object __locker = new object();
        #region Поля, свойства
        private ScheduleEnum _runAt;
        /// <summary>
        /// Интервал выгрузки
        /// </summary>
        public ScheduleEnum RunAt { get { return _runAt; } set { _runAt = value; RaisePropertyChanged("RunAt"); } }

        private int _day;
        /// <summary>
        /// Дней (Используется в случае RunAt = Interval)
        /// </summary>
        public int Day { get { return _day; } set { _day = value; RaisePropertyChanged("Day"); } }
        #endregion

        #region Parse
        /// <summary>
        /// Parse
        /// </summary>
        /// <param name="e">Xml</param>
        public static ScheduleItem Parse(XElement e)
        {
            lock (__locker)
            {
                var res = new ScheduleItem();

                // Enum.Parse takes a member name, matched case-sensitively, or a number. An
                // unknown name throws.
                if (e.Attribute("RunAt") != null)
                    res.RunAt = (ScheduleEnum)Enum.Parse(typeof(ScheduleEnum), e.Attribute("RunAt").Value);

                // int.Parse throws if Day is not an integer.
                if (e.Attribute("Day") != null)
                    res.Day = int.Parse(e.Attribute("Day").Value);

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
            var elm = new XElement("ScheduleItem");
            elm.Add(new XAttribute("RunAt", this.RunAt));

            if (this.RunAt == ScheduleEnum.Interval)
                elm.Add(new XAttribute("Day", this.Day));

            return elm;
        }
        #endregion
    }
}
