using AldeLin.Model.Configuration;
using System.Collections.Generic;

namespace AldeLin.Barcode
{
    /// <summary>
    /// Represents the result of downloading the smart scan related lists.
    /// </summary>
    public class SmartScanListDownloadingResult
    {
        /// <summary>
        /// The results.
        /// </summary>
        public IList<RelatedResult> Results { get; set; }

        /// <summary>
        /// Holds the filter sets by relation that go with the downloaded results.
        /// </summary>
        public IList<Dictionary<Relation, IList<Model.FilterCriteria>>> RelationsWithFilters { get; set; }
        /// <summary>
        /// Determines the mobile has started with an offline session and then connected.
        /// just in this case we need to refresh filters.
        /// </summary>
        public bool IsConnectedOffline { get; set; }
    }
}
