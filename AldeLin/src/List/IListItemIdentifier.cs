/*
 * Exposes the ListItemIdentifier of a list item.
 */
namespace AldeLin.List
{
    public interface IListItemIdentifier
    {
        ListItemIdentifier Identifier { get; }
    }
}
