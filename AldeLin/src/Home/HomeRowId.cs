namespace AldeLin.Home
{
    /// <summary>
    /// A row of the home page: a group, or an item of it (ItemIndex). Equal by value.
    /// </summary>
    public class HomeRowId
    {
        public int GroupId { get; private set; }
        public int? ItemIndex { get; private set; }

        public HomeRowId(int groupId, int? itemIndex)
        {
            GroupId = groupId;
            ItemIndex = itemIndex;
        }

        public override bool Equals(object obj)
        {
            HomeRowId other = obj as HomeRowId;
            return other != null && other.GroupId == GroupId && other.ItemIndex == ItemIndex;
        }

        public override int GetHashCode()
        {
            return GroupId * 397 ^ (ItemIndex ?? -1);
        }

        public static bool operator ==(HomeRowId a, HomeRowId b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(HomeRowId a, HomeRowId b)
        {
            return !(a == b);
        }
    }
}
