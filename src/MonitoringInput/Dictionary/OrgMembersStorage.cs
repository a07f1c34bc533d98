/*
 * Keeps one list of OrgMembersStorageItem records for the whole process. The list is loaded from
 * ConfigHelper.OrgMembersStorageFileName on the first Instance access, and Save writes it back.
 * Merge looks for a matching record by Id and Code, then by Id alone, then by Code alone; it
 * merges the new members into the match or adds a new record. Save rewrites the whole file and
 * leaves it read-only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Contracts;
using Converter;
using Converter.Data;
using Shared.Base;

namespace MonitoringInput.Dictionary
{
    /// <summary>
    /// Сущность хранения
    /// </summary>
    public class OrgMembersStorage : BasePropertyChanged
    {
        #region Поля, свойства
        private static OrgMembersStorage _instance;
        /// <summary>
        /// Элементы списка
        /// </summary>
        public List<OrgMembersStorageItem> OrgMembersStorageItemList { get; private set; }
        /// <summary>
        /// Инстанс
        /// </summary>
        public static OrgMembersStorage Instance
        {
            get
            {
                // The lock means concurrent first calls create one instance. The constructor reads
                // the file inside this lock.
                lock (__locker)
                {
                    if (_instance == null)
                    {
                        _instance = new OrgMembersStorage();
                    }

                    return _instance;
                }
            }
        }

        private static object __locker = new object();
        #endregion

        #region OrgMembersStorage
        /// <summary>
        /// Конструктор
        /// </summary>
        private OrgMembersStorage()
        {
            OrgMembersStorageItemList = new List<OrgMembersStorageItem>();
            this.loadFromFile();
        }
        #endregion

        #region loadFromFile
        /// <summary>
        /// Загрузить из хранилища
        /// </summary>
        private void loadFromFile()
        {
            var fileName = ConfigHelper.OrgMembersStorageFileName;
            // If the file does not exist, the list starts empty.
            if (!File.Exists(fileName))
                return;

            var root = XElement.Parse(Utils.ReadFile(fileName));
            // Elements has already filtered by the name OrgMembersStorageItem, so Parse gets no
            // other elements. Each item is cloned before it is stored.
            var items = OrgMembersStorageItem.Parse(root.Elements("OrgMembersStorageItem"));

            foreach (var item in items)
                OrgMembersStorageItemList.Add(item.Clone());

        }
        #endregion

        #region Merge
        /// <summary>
        /// Объединить значения
        /// </summary>
        /// <param name="id">Ид выгрузки</param>
        /// <param name="code">Код НОР</param>
        /// <param name="orgMembers">Коллекция OrgMembers</param>
        public void Merge(Guid id, string code, IEnumerable<OrgMember> orgMembers)
        {
            // Taken under the lock of Save, so a save never enumerates the list while it changes.
            lock (__locker)
            {
                // Example: the list holds a record (A, "01"). Merge(A, "02") misses here, matches
                // by Id on the next line, and merges into that record, whose Code stays "01".
                // Merge(B, "01") matches by Code alone.
                var elm = OrgMembersStorageItemList.FirstOrDefault(a => a.Id == id && a.Code == code);

                if (elm == null)
                    elm = OrgMembersStorageItemList.FirstOrDefault(a => a.Id == id);
                if (elm == null)
                    elm = OrgMembersStorageItemList.FirstOrDefault(a => a.Code == code);

                if (elm == null)
                {
                    // The item constructor clones the given members, so later changes to the
                    // caller's objects do not reach the list.
                    elm = new OrgMembersStorageItem(id, code, orgMembers);
                    OrgMembersStorageItemList.Add(elm);
                }
                else
                {
                    // Only members that OrgMemberComparer finds new are added, each with StartedAt
                    // set to the current time.
                    elm.Merge(orgMembers);
                }
            }
        }
        #endregion
        
        #region Save
        /// <summary>
        /// Сохранить
        /// </summary>
        public void Save()
        {
            // Merge takes the same lock, so the list does not change while it is written.
            lock (__locker)
            {
                var fileName = ConfigHelper.OrgMembersStorageFileName;
                var root = new XElement("Root");
                foreach (var item in OrgMembersStorageItemList)
                    root.Add(item.ToXElement());

                // The file is set to Normal first because File.Delete fails on a read-only file,
                // and Save itself leaves the file read-only.
                if (File.Exists(fileName))
                {
                    File.SetAttributes(fileName, FileAttributes.Normal);
                    File.Delete(fileName);
                }

                Utils.WriteFile(fileName, root.ToString());

                if (File.Exists(fileName))
                    File.SetAttributes(fileName, FileAttributes.ReadOnly);
            }
        }
        #endregion
    }
}
