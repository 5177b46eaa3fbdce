/*
 * Android variant of the list view model whose ForceItemsUpdate flag is fixed to true.
 */
namespace AldeLin.List
{
    using AldeLin.Utils;
    public class AndroidListViewModel : ListViewModel
    {
        public override bool ForceItemsUpdate { get { return true; } }
    }
}
