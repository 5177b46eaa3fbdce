/*
 * Bundles the inputs for downloading related lists: the progress view, the modal owner, the
 * filters for each relation, the offline-connected flag and a cache of downloaded list items keyed
 * by download parameter.
 */
using AldeLin.Model.Configuration;
using System.Collections.Generic;
using AldeLin.List;
namespace AldeLin.Barcode
{
    public class DownloadRelatedListParam
    {
        public IProgressView ProgressView { get; set; }
        public object ModalOwner { get; set; }
        public Dictionary<Relation, IList<Model.FilterCriteria>> FiltersByRelation { get; set; }
        public bool IsConnectedOffline { get; set; }
        public Dictionary<ListDownloadParam, IList<ListItem>> ResultCache { get; set; }
    }
}
