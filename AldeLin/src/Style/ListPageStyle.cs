namespace AldeLin.Style
{
    /// <summary>
    /// List page style adding the item grid layout.
    /// </summary>
    public class ListPageStyle : PageStyle
    {
        public ListItemGridStyle ListItemGridStyle { get; set; }
    }
}
