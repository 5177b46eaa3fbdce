/*
 * Groups the whole loaded configuration into one object: server metadata, user and lookup
 * dictionaries, styling and settings, with one computed member.
 */
using System;
using System.Collections.Generic;
using AldeLin.Style;
using AldeLin.Utils;
using AldeLin.ViewModelController;

namespace AldeLin.Model.Configuration
{
    public class Config
    {
        public ConfigInfo ConfigInfo { get; set; }
        public Dictionary<string, string> UserInfo { get; set; }

        public List<UserKeySelection> UserKeySelections { get; set; }
        public Dictionary<string, OfflinePageInfo> OfflinePages { get; set; }
        public Dictionary<string, double> ExchangeRates { get; set; }
        public List<MNColor> ThemeColors { get; set; }

        public LogoVersion LogoVersions { get; set; }

        public IDictionary<string, NoSeries> NoSeries { get; set; }

        public IList<FlowFilterItem> FlowFilters { get; set; }

        public GeneralSetting GeneralSettings { get; set; }

        public AppIcon AppIcon { get; set; }

        public IList<MNFeature> Features { get; set; }

        public MNStyleXml Style { get; set; }

        /// <summary>
        /// True when AddonVersion is 4.7 or later, so 4.7.1 or 5.0 gives true and 4.6 gives false.
        /// A null AddonVersion gives false, and a null ConfigInfo throws.
        /// </summary>
        public bool IsLoginOptimized => new Version("4.7") <= ConfigInfo.AddonVersion;
    }
}
