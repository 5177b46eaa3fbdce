namespace AldeLin.List
{
    /// <summary>
    /// The number of unread records of a list page.
    /// </summary>
    public class UnreadCountResult
    {
        public int? UnreadCount { get; set; }
    }
}
