/*
 * Keeps a visibility flag for each page's navigation panel and stores the flags in a text file in
 * the login configuration directory. Load must run before Save, since Load sets the path that Save
 * writes to. The file holds alternating lines of page name and "True" or "False", as
 * Convert.ToString writes a bool.
 */
using System;
using System.Collections.Generic;
using AldeLin.Utils;
using System.IO;

namespace AldeLin.Card
{
    public class NavPanelVisibilityManager
    {
        public const String NAV_PAN_FILE_NAME_PREFIX = "NavPanelVisibilityBy";
        public const String NAV_PAN_FILE_NAME = "_MN_NavPanelVisibility.txt";

        public Dictionary<string, bool> VisibilitiesByPageName { get; set; }

        private String _FilePath;

        public NavPanelVisibilityManager()
        {
            VisibilitiesByPageName = new Dictionary<string, bool>();
        }

        public void Save()
        {
            // Writes each entry as two lines; the flush before the stream is disposed pushes out
            // the buffered text.
            using (Stream stream = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath, MNFileAccess.WriteNew))
            {
                StreamWriter streamWriter = new StreamWriter(stream);
                foreach (KeyValuePair<String, bool> kv in VisibilitiesByPageName)
                {
                    streamWriter.WriteLine(kv.Key);
                    streamWriter.WriteLine(Convert.ToString(kv.Value));
                }
                streamWriter.Flush();
            }
        }

        public void Load(IFileHelper fileHelper)
        {
            _FilePath = fileHelper.GetNavPanelFilePathInLoginConfigDir();

            if (!MNPlatform.Inst.SystemFileHelper.IsFileExists(_FilePath))
                return;

            using (Stream stream = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath, MNFileAccess.Read))
            {
                StreamReader streamReader = new StreamReader(stream);
                bool first = true;
                String line, pageName = null;
                // Reading stops at the end of the file or at the first empty line. A page name
                // with no value line after it is ignored, and a repeated page name keeps its last
                // value.
                while ((line = streamReader.ReadLine()) != null && line.Length > 0)
                {
                    if (first)
                    {
                        pageName = line;
                        first = false;
                    }
                    else
                    {
                        VisibilitiesByPageName[pageName] = Convert.ToBoolean(line);
                        first = true;
                    }
                }
            }
        }

        public bool IsVisible(String pageName)
        {
            // A page with no recorded flag counts as hidden.
            if (!VisibilitiesByPageName.ContainsKey(pageName))
                return false;
            return VisibilitiesByPageName[pageName];
        }

        public void SetVisibility(String pageName, bool visible)
        {
            VisibilitiesByPageName[pageName] = visible;
        }
    }
}
