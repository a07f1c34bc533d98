/*
 * Appends error and message records to the log file named in settings, one XML element per record
 * followed by blank lines, so the file is a series of fragments rather than a single XML document.
 * One lazily created instance serves the program, and each public Save writes under the lock that
 * the instance getter also uses. Failures while writing the file are swallowed, so a record can be
 * lost without the caller noticing.
 */
using System;
using System.Xml.Linq;
using System.IO;
using System.Text;

namespace MonitoringInput
{
    public class Logger
    {
        #region Поля

        private static object __locker = new object();
        private static Logger __instance;

        #endregion

        #region Конструктор, свойства

        public static Logger Instance
        {
            get
            {
                lock (__locker)
                {
                    if (__instance == null)
                        __instance = new Logger();
                    return __instance;
                }
            }
        }

        private Logger()
        {}

        #endregion

        #region Методы

        /// <summary>
        /// An Error record holds an Exception element with message, source, stack trace and target
        /// site, an optional Comment child, and one nested InnerException element per level of the
        /// inner-exception chain.
        /// </summary>
        public void Save(Exception ex, string comment)
        {
            lock (__locker)
            {
                XElement xnLog = createXElement(LogNodeTypeEnum.Error);
                XElement xnException = getExceptionXElement(ex, "Exception");
                if (!string.IsNullOrEmpty(comment))
                    xnException.Add(new XElement("Comment", comment));
                xnLog.Add(xnException);
                save(xnLog);
            }
        }

        public void Save(Exception ex)
        {
            // The lock is re-entrant, so taking it here and again in the two-argument overload
            // does not deadlock.
            lock (__locker)
            {
                Save(ex, null);
            }
        }

        public void Save(string text)
        {
            lock (__locker)
            {
                XElement xnLog = createXElement(LogNodeTypeEnum.Message);
                // A null text is logged as an empty Data element.
                xnLog.Add(new XElement("Data", text ?? ""));
                save(xnLog);
            }
        }

        private XElement getExceptionXElement(Exception ex, string node)
        {
            XElement xnException = new XElement(node);
            xnException.Add(new XAttribute("Message", ex.Message ?? ""));
            xnException.Add(new XAttribute("Source", ex.Source ?? ""));
            xnException.Add(new XAttribute("StackTrace", ex.StackTrace ?? ""));
            xnException.Add(new XAttribute("TargetSite", ex.TargetSite == null ? "" : ex.TargetSite.ToString()));
            // Recurses down the InnerException chain, nesting each level inside the one above it.
            if (ex.InnerException != null)
                xnException.Add(getExceptionXElement(ex.InnerException, "InnerException"));
            return xnException;
        }

        private XElement createXElement(LogNodeTypeEnum nodeType)
        {
            // The element name is the enum name, "Error" or "Message".
            XElement xnLog = new XElement(nodeType.ToString());
            // Local time as "yyyy-MM-dd HH:mm:ss", e.g. "2024-03-05 09:07:02". The time is read
            // once, so every part of the stamp comes from the same moment.
            DateTime now = DateTime.Now;
            xnLog.Add(
                new XAttribute("CreatedAt",
                               string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}", now.Year,
                                             now.Month, now.Day, now.Hour, now.Minute,
                                             now.Second)));
            return xnLog;
        }

        private void save(XElement e)
        {
            // Any failure in resolving the path, creating the folder or writing is caught and
            // dropped.
            try
            {
                string fileName = ConfigHelper.LogFileName;
                string path = Path.GetDirectoryName(fileName);
                // The log directory is created if missing; FileMode.Append then creates the file
                // itself when it does not exist.
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                // FileShare.Read lets other processes read the log while this one appends.
                using (FileStream fs = File.Open(fileName, FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                    {
                        // The format string adds two line breaks and WriteLine a third, so
                        // consecutive records are separated by two empty lines.
                        sw.WriteLine("{0}\r\n\r\n", e);
                    }
                }
            }
            catch
            { }
        }

        #endregion

        #region Тип элемента ноды лога

        private enum LogNodeTypeEnum
        {
            Message,
            Error
        }

        #endregion
    }
}
