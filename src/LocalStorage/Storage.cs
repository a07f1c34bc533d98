using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Converter;

namespace LocalStorage
{
    /// <summary>
    /// The program's local storage file: the change scripts it has received. One instance for the
    /// program, made by CreateInstace.
    /// </summary>
    public class Storage
    {
        private static object __locker = new object();

        /// <summary>
        /// Null until CreateInstace is called.
        /// </summary>
        public static Storage Instance { get; private set; }

        public Scripts Scripts { get; private set; }

        private readonly string _fileName;
        private readonly string _backupFolder;
        private readonly int _backupItemsCount;

        private Storage(string fileName, string backupFolder, int backupItemsCount)
        {
            _fileName = fileName;
            _backupFolder = backupFolder;
            _backupItemsCount = backupItemsCount;
            Scripts = new Scripts();
        }

        /// <summary>
        /// Makes the instance and reads the file when it exists.
        /// </summary>
        public static void CreateInstace(string fileName, string backupFolder, int backupItemsCount)
        {
            lock (__locker)
            {
                var storage = new Storage(fileName, backupFolder, backupItemsCount);
                if (File.Exists(fileName))
                    storage.Scripts = Scripts.Parse(XElement.Parse(Utils.ReadFile(fileName)).Element("Scripts"));
                Instance = storage;
            }
        }

        /// <summary>
        /// Copies the file as it was into the backup folder, keeping there the newest
        /// backupItemsCount copies, then writes the storage anew.
        /// </summary>
        public void Save()
        {
            lock (__locker)
            {
                if (File.Exists(_fileName))
                    backup();
                var root = new XElement("LocalStorage", Scripts.ToXElement());
                Utils.WriteFile(_fileName, root.ToString());
            }
        }

        /// <summary>
        /// Copies are named after the file with the time of the copy, for example
        /// LocalStorage_20240105093007123.xml, so their names sort by age.
        /// </summary>
        private void backup()
        {
            Directory.CreateDirectory(_backupFolder);
            string name = Path.GetFileNameWithoutExtension(_fileName);
            string extension = Path.GetExtension(_fileName);
            string copyName = Path.Combine(_backupFolder, String.Format("{0}_{1:yyyyMMddHHmmssfff}{2}", name, DateTime.Now, extension));
            File.Copy(_fileName, copyName, true);

            var oldCopies = Directory.GetFiles(_backupFolder, name + "_*" + extension)
                                     .OrderByDescending(a => a)
                                     .Skip(_backupItemsCount);
            foreach (var oldCopy in oldCopies)
                File.Delete(oldCopy);
        }
    }
}
