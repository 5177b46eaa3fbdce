/*
 * Reuses the saved-filter store for last-used filter options. It writes to the last-used filter
 * file in the login configuration directory and turns off forced replacement of the own filter.
 */
using System.Collections.Generic;
using AldeLin.Card.FieldValues;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Utils;

namespace AldeLin.List.Filter
{
    public class LastUsedFilterOptionManager : SavedFiltersManager
    {
        public const string FILE_NAME_PREFIX = "LastUsedFilterOptionConfiguredBy";
        public const string FILE_NAME = "_MN_LastUsedFilterOption.xml";

        public LastUsedFilterOptionManager()
        {
            _ForceReplaceOwnFilter = false;
        }

        protected override string GetFilePath(IFileHelper fileHelper)
        {
            return fileHelper.GetLastUsedFilterFilePathInLoginConfigDir();
        }
    }
}
