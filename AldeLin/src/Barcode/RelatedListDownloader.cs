using AldeLin.List;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using System.Collections.Generic;

namespace AldeLin.Barcode
{
    /// <summary>
    /// Compares the related list downloader parameter based on the page name
    /// </summary>
    public class RelatedListDownloaderParamComparer : IEqualityComparer<ListDownloadParam>
    {
        /// <summary>
        /// Determines whether the specified parameter are equal.
        /// In this case the comparison is made based on the page name
        /// </summary>
        /// <param name="p1">The parameter1.</param>
        /// <param name="p2">The parameter2.</param>
        /// <returns>
        /// True if the page names are the same, otherwise false.
        /// </returns>
        public bool Equals(ListDownloadParam p1, ListDownloadParam p2)
        {
            // Two nulls count as equal; exactly one null never matches.
            if (p1 == null || p2 == null)
            { return (p1 == null && p2 == null); }

            // Same reference is equal without looking at page or filters.
            if (p1 == p2)
            { return true; }

            // Page names decide first; filters only matter when the names already match.
            if (p1.Page.Name != p2.Page.Name)
            { return false; }

            //the parameters differ if only one of the filter lists is null
            if ((p1.PredefinedFilters != null && p2.PredefinedFilters == null)
                || (p1.PredefinedFilters == null && p2.PredefinedFilters != null)
                || (p1.PredefinedFilters != null && p2.PredefinedFilters != null
                    && !List.Filter.FilterHelper.CompareFilters(p1.PredefinedFilters, p2.PredefinedFilters)))
            {
                // Null filters on one side and a list on the other count as different, even if
                // that list is empty.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the hash code. In this case it is calculated from the page name
        /// </summary>
        /// <param name="p">The data to calculate</param>
        /// <returns>hash code</returns>
        public int GetHashCode(ListDownloadParam p)
        {
            // Hash uses only the page name, which Equals also requires to match, so equal
            // parameters hash alike; params for one page that differ only in filters share a
            // bucket. A null parameter or page throws here.
            return p.Page.Name.GetHashCode();
        }
    }

    /// <summary>
    /// Stores the scan related information of related lists for caching
    /// </summary>
    public class SmartScanSearchFieldInfo
    {
        /// <summary>
        /// Gets or sets the local scan not regex field info.
        /// </summary>
        public List<BarcodeFieldInfo> LocalNotRegexFieldInfos { get; set; }

        /// <summary>
        /// Gets or sets the local smart scanning field infos.
        /// </summary>
        public List<BarcodeFieldInfo> LocalSmartScanningFieldInfos { get; set; }

        /// <summary>
        /// Gets or sets the lookup smart scanning field infos.
        /// </summary>
        public List<KeyValuePair<BarcodeFieldInfo, Dictionary<Relation, IList<FilterCriteria>>>> LookupSmartScanningFieldInfos { get; set; }
    }
}
