/*
 * Stores one backlog item under an integer key as its runtime type name plus the text its ToString
 * returns, and rebuilds the item from those two values. The id-only constructor reads the stored
 * values for that id from the item folder, deserializes the item from JSON and marks it
 * persistable. The other constructor wraps a live item without reading anything. Save refreshes
 * the type name and data from the item before writing them to the folder.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Logging;
using WelmeVio.Serialization.Stores;
using WelmeVio.Settings;
using WelmeVio.Text;

namespace WelmeVio.Threading
{
    [Serializable]
    [ClassSetting(ClassSectionType.ByKeyOnly, StoreType.SingleSectionStore)]
    public class PersistableBacklogItem : SettingsBase
    {
        #region Constructors / Protected Variables

        [KeySetting]
        private int _id;

        [NonSetting]
        private IPersistableItem _item;

        [Setting]
        private string _itemType = string.Empty;

        [Setting]
        private string _itemData = string.Empty;

        [NonSetting]
        private string _itemFolder = string.Empty;

        public PersistableBacklogItem(int id, string itemFolder = null)
        {
            _id = id;
            // A null, empty or whitespace folder keeps the empty default, so loads and saves use
            // an empty folder string.
            if (!StringHelper.IsNullOrWhiteSpace(itemFolder))
                _itemFolder = itemFolder;
            // This load must come before LoadItem, because LoadItem reads the _itemType and
            // _itemData fields it fills.
            LoadSettingsDirectFromFile(ItemFolder);
            LoadItem();
            if (_item != null)
                _item.IsPersistable = true;
        }

        /// <summary>
        /// Nothing is read here; the item's type and data are captured only when SaveSettings runs.
        /// </summary>
        public PersistableBacklogItem(int id, IPersistableItem item, string itemFolder = null)
        {
            _id = id;
            _item = item;
            if (!StringHelper.IsNullOrWhiteSpace(itemFolder))
                _itemFolder = itemFolder;
        }

        protected PersistableBacklogItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Public Properties

        public int Id
        {
            get { return _id; }
        }

        public IPersistableItem Item
        {
            get { return _item; }
        }

        public string ItemData
        {
            get { return _itemData; }
        }

        #endregion

        #region Public Methods

        public void Save()
        {
            SaveSettings();
        }

        #endregion

        #region Private Methods

        private string ItemFolder
        {
            get { return _itemFolder; }
        }

        public override void SaveSettings()
        {
            // With no item, both fields are written as null, so a later load of this id returns
            // early in LoadItem and Item stays null.
            _itemType = _item?.GetType().FullName;
            _itemData = _item?.ToString();
            SaveSettingsDirectToFile(ItemFolder);
        }

        protected virtual void LoadItem()
        {
            // Nothing usable was stored, so Item stays null and the constructor skips setting
            // IsPersistable.
            if (StringHelper.IsNullOrWhiteSpace(_itemType))
                return;

            try
            {
                // Type.GetType resolves the stored full name only within the library and mscorlib,
                // so a type of another assembly is looked up among the loaded ones; if none has it,
                // the failure is logged and Item stays null.
                var type = Type.GetType(_itemType);
                if (type == null)
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                        if ((type = assembly.GetType(_itemType)) != null)
                            break;
                _item = WelmeVio.Serialization.JsonSerializationHelper.FromJson<IPersistableItem>(type, _itemData, null);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogError(this, "", ex);
            }
        }

        #endregion
    }
}
