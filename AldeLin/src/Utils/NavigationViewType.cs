namespace AldeLin.Utils
{
    /// <summary>
    /// Navigation view is either Pages or Map, valued zero and one.
    /// </summary>
    public enum NavigationViewType
    {
        Pages,
        Map
    }
}
