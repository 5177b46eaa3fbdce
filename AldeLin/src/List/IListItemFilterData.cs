/*
 * Filter data for a list item.
 */
namespace AldeLin.List
{
    public interface IListItemFilterData
    {
        /// <summary>
        /// IsRead is bool?, so it can hold null as well as true and false.
        /// </summary>
        bool? IsRead { get; }
    }
}
