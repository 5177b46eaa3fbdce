/*
 * Keeps, per page name, the names of fields hidden in filters and in cards, and saves both lists
 * to one XML file. Load must run before Save, because LoadXml sets the path that SaveXml writes
 * to. When the file is missing or empty, Load builds the card lists from per-login settings
 * holding '#'-separated names and writes them out, so later loads read the file instead.
 * UpdateHiddenFilters and UpdateHiddenCardFields replace a page's entry and save at once, while
 * the Update…Item and Clear… methods change only memory until the next Save.
 */
using AldeLin.Database;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace AldeLin.Utils
{
    public class ShowHideFieldManager
    {
        public const string FILE_NAME = "_MN_ShowHideFields.xml";

        private List<ShowHideFields> _HiddenFilters = new List<ShowHideFields>();
        private List<ShowHideFields> _HiddenCards = new List<ShowHideFields>();
        private string _FilePath;

        /// <summary>
        /// Virtual so that a subclass can choose another location; by default the path is in the
        /// login configuration directory.
        /// </summary>
        protected virtual string GetFilePath(IFileHelper fileHelper)
        {
            return fileHelper.GetShowHideFieldFilePathInLoginConfigDir();
        }


        public void Load(IFileHelper fileHelper)
        {
            // Both lists are emptied first so that loading again does not duplicate entries.
            _HiddenCards.Clear();
            _HiddenFilters.Clear();

            var xml = LoadXml(fileHelper);
            // If xml is NULL, that mean the file is empty
            if (xml == null)
            {
                // Only the card lists are filled from the settings; the filter lists stay empty.
                LoadAndSaveHiddenFieldsFromSql(fileHelper);
            }
            else
            {
                foreach (var item in xml.Filters)
                {
                    _HiddenFilters.Add(item);
                }
                foreach (var item in xml.Cards)
                {
                    _HiddenCards.Add(item);
                }
            }
        }

        public ShowHideFieldXml LoadXml(IFileHelper fileHelper)
        {
            // The path is recorded even when null is returned, and Save depends on it.
            _FilePath = GetFilePath(fileHelper);

            //if the file exist
            if (!MNPlatform.Inst.SystemFileHelper.IsFileExists(_FilePath))
                return null;

            using (Stream fileStream = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath, MNFileAccess.Read))
            {
                // A zero-length file is treated like a missing one.
                if (fileStream.Length == 0)
                    return null;

                return ShowHideFieldXml.ReadFrom(fileStream);
            }
        }

        public void Save()
        {
            ShowHideFieldXml xml = new ShowHideFieldXml();
            // The manager's lists are passed by reference, not copied.
            xml.Cards = _HiddenCards;
            xml.Filters = _HiddenFilters;
            SaveXml(xml);
        }

        public void SaveXml(ShowHideFieldXml xml)
        {
            using (var fileStream = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath, MNFileAccess.WriteNew))
            {
                xml.WriteTo(fileStream);
            }
        }

        //Get the Hidden Fields for the given Page
        private List<String> GetHiddenFields(String pageName, List<ShowHideFields> showHideList)
        {
            // The returned list is the stored one, so changing it changes the manager's state; a
            // page with no entry gets a new empty list.
            List<String> hiddenFields = new List<String>();
            ShowHideFields hiddenItem = showHideList.FirstOrDefault(x => x.Name == pageName);
            if (hiddenItem != null)
            {
                hiddenFields = hiddenItem.Fields;
            }
            return hiddenFields;
        }

        //Update the current pages list
        private void UpdateHiddenFields(String pageName, List<String> allItems, List<ShowHideFields> showHideList)
        {
            ShowHideFields hiddenItem = showHideList.FirstOrDefault(x => x.Name == pageName);
            // If item exists
            if (hiddenItem != null)
            {
                // The entry is removed and added again so each page has a single entry, which
                // moves to the end of the list.
                showHideList.Remove(hiddenItem);
            }
            // we always add all the page fields to the filter, even if it is empty
            showHideList.Add(new ShowHideFields(pageName, allItems));
            // Every update rewrites the whole file with both lists.
            Save();
        }

        private void LoadAndSaveHiddenFieldsFromSql(IFileHelper fileHelper)
        {
            // Without a session nothing is loaded or saved, so the next Load tries the settings
            // again.
            if (SessionManager.Instance != null)
            {
                foreach (Page page in SessionManager.Instance.Configuration.Pages)
                {
                    string[] sqlItems = LoadHiddenFieldNamesFromSql(page);

                    // Pages with no hidden fields get no entry.
                    if (sqlItems.Count() != 0)
                    {
                        _HiddenCards.Add(new ShowHideFields(page.Name, sqlItems.ToList()));
                    }
                }
                // The file is written even when no page had hidden fields, so later loads read it
                // rather than the settings.
                Save();
            }
        }

        private static string[] LoadHiddenFieldNamesFromSql(Page page)
        {
            String hiddenFieldsDatabaseValue = SessionManager.Instance.SettingsByLogin.LoadSetting(CreateHiddenFieldsSettingId(page.Name));

            // A stored value of "Name#City" gives ["Name", "City"]; a missing setting gives an
            // empty array.
            string[] hiddenFields = hiddenFieldsDatabaseValue == null
                                ? new string[0]
                                : hiddenFieldsDatabaseValue.Split(new[] { '#' });

            return hiddenFields;
        }

        /// <summary>
        /// For example, page "Orders" gives the key "HIDDENFIELDS_Orders".
        /// </summary>
        public static string CreateHiddenFieldsSettingId(string pageName)
        {
            return "HIDDENFIELDS_" + pageName; 
        }

        //Get the Hidden Fields for the  given Page as filters
        public List<String> GetHiddenFilterFields(String pageName)
        {
            return GetHiddenFields(pageName, _HiddenFilters);
        }

        //Update the current pages list
        public void UpdateHiddenFilters(Page page, List<String> allItems)
        {
            UpdateHiddenFields(page.Name, allItems, _HiddenFilters);
        }

        //Update the current pages list
        public void UpdateHiddenFilterItem(ShowHideFields item)
        {
            // Appends without removing an existing entry for the same page, and lookups return the
            // first match; nothing is saved.
            _HiddenFilters.Add(item);
        }

        //Clear all hides
        public void ClearHiddenFilterFields()
        {
            _HiddenFilters.Clear();
        }

        //Get the Hidden Fields for the given Page as cards
        public List<String> GetHiddenCardFields(String pageName)
        {
            return GetHiddenFields(pageName, _HiddenCards);
        }

        //Update the current pages list
        public void UpdateHiddenCardFields(String pageName, List<String> allItems)
        {
            UpdateHiddenFields(pageName, allItems, _HiddenCards);
        }

        //Update the current pages list
        public void UpdateHiddenCardItem(ShowHideFields item)
        {
            _HiddenCards.Add(item);
        }

        //Clear all hides
        public void ClearHiddenCardFields()
        {
            _HiddenCards.Clear();
        }
    }

    /// <summary>
    /// Serialized form: root element ShowHideFieldsRoot with Filters and Cards arrays of Page
    /// elements.
    /// </summary>
    [XmlRoot("ShowHideFieldsRoot", IsNullable = false)]
    public class ShowHideFieldXml
    {
        [XmlArray("Filters", IsNullable = false)]
        [XmlArrayItem(typeof(AldeLin.Utils.ShowHideFields), ElementName = "Page")]
        public List<ShowHideFields> Filters { get; set; }

        [XmlArray("Cards", IsNullable = false)]
        [XmlArrayItem(typeof(AldeLin.Utils.ShowHideFields), ElementName = "Page")]
        public List<ShowHideFields> Cards { get; set; }

        public void WriteTo(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ShowHideFieldXml));
            // CheckCharacters is off, so characters that are not allowed in XML are written
            // without raising an error.
            serializer.Serialize(System.Xml.XmlWriter.Create(stream, new System.Xml.XmlWriterSettings { CheckCharacters = false }), this);
        }

        public static ShowHideFieldXml ReadFrom(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ShowHideFieldXml));
            // Reading also has character checks turned off, matching WriteTo.
            return (ShowHideFieldXml)serializer.Deserialize(System.Xml.XmlReader.Create(stream, new System.Xml.XmlReaderSettings { CheckCharacters = false }));
        }
    }

    public class ShowHideFields
    {
        public string Name { get; set; }
        [XmlArrayItem(typeof(string), ElementName = "Field")]
        public List<String> Fields { get; set; }

        public ShowHideFields(string pageName, List<string> fields)
        {
            Name = pageName;
            Fields = fields;
        }

        /// <summary>
        /// XmlSerializer needs the parameterless constructor.
        /// </summary>
        public ShowHideFields()
        { }
    }
}
