/*
 * Describes where focus sits on a page, through home group and item indices, a list item, a card
 * field name and group id, or a sync row, and gives both it and SyncRowId value semantics.
 * Equality compares every field, and the hash codes are built from the same fields, so copies
 * compare equal to their source.
 */
using System;
using AldeLin.List;

namespace AldeLin.Pages
{
    public class RowFocusInfo
    {
        private ListItemIdentifier _ListItemId;

        public string CardItemFieldName { get; set; }
        public string CardGroupId { get; set; }

        public ListItemIdentifier ListItemId
        {
            get
            {
                return _ListItemId;
            }
            set
            {
                _ListItemId = value;
            }
        }

        public int? HomeGroupIndex { get; set; }
        public int? HomeItemIndex { get; set; }

		public SyncRowId SyncRowId { get; set; }

        /// <summary>
        /// Shallow copy: the SyncRowId object is shared, and its setters are private.
        /// </summary>
        public RowFocusInfo Copy()
        {
            return new RowFocusInfo
                                {
                                    CardItemFieldName = CardItemFieldName,
                                    CardGroupId = CardGroupId,
                                    ListItemId = ListItemId,
                                    HomeGroupIndex = HomeGroupIndex,
                                    HomeItemIndex = HomeItemIndex,
									SyncRowId = SyncRowId
                                };
        }

        public static bool operator ==(RowFocusInfo x, RowFocusInfo y)
        {
            // Casting to object makes the null checks compare references instead of recursing into
            // this operator; two nulls are equal, and one null is not.
            if (((object)x == null) || ((object)y == null))
            {
                return (object)x == null && (object)y == null;
            }

            if (ReferenceEquals(x, y))
            {
                return true;
            }

            // ListItemId and SyncRowId are compared with their own == operators, and SyncRowId's
            // compares Index and ChangeLogId.
            return (x.HomeGroupIndex == y.HomeGroupIndex) &&
                   (x.HomeItemIndex == y.HomeItemIndex) &&
                   (x.ListItemId == y.ListItemId) &&
                   (x.CardItemFieldName == y.CardItemFieldName) &&
                   (x.CardGroupId == y.CardGroupId) &&
				   (x.SyncRowId == y.SyncRowId);
        }

        public static bool operator !=(RowFocusInfo x, RowFocusInfo y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (!(obj is RowFocusInfo))
            {
                return false;
            }
            return (this == (RowFocusInfo)obj);
        }

        public override int GetHashCode()
        {
            // Summing the parts lets swapped values collide: group 2 with item 3 and group 3 with
            // item 2 both contribute 5. Collisions are allowed, because equal instances still give
            // equal sums.
            return (HomeGroupIndex ?? 0) +
                   (HomeItemIndex ?? 0) +
                   (ListItemId == null ? 0 : ListItemId.GetHashCode()) +
                   (CardItemFieldName == null ? 0 : CardItemFieldName.GetHashCode()) +
                   (CardGroupId == null ? 0 : CardGroupId.GetHashCode()) +
				   (SyncRowId == null ? 0 : SyncRowId.GetHashCode());
        }

        public override string ToString()
        {
            // Shows the first kind of position that is set, in the order home, list, card.
            // HomeItemIndex must be set whenever HomeGroupIndex is, or .Value throws. Group 1 with
            // item 4 gives "H 1, 4".
            if (HomeGroupIndex != null)
            {
                return $"H {HomeGroupIndex.Value}, {HomeItemIndex.Value}";
            }
            if (ListItemId != null)
            {
                return $"L {ListItemId.Index}";
            }
            if (CardItemFieldName != null)
            {
                return $"C {CardItemFieldName}";
            }
            return "";
        }
    }

	public class SyncRowId
	{
		#region PUBLIC

		public SyncRowId (int index, int changeLogId)
		{
			Index = index;
			ChangeLogId = changeLogId;
		}

		public int Index { get; private set; }
		public int ChangeLogId { get; private set; }

		public static bool operator ==(SyncRowId x, SyncRowId y)
		{
			if (((object)x == null) || ((object)y == null))
			{
				return (object)x == null && (object)y == null;
			}

			if (ReferenceEquals(x, y))
			{
				return true;
			}

			return (x.Index == y.Index) && (x.ChangeLogId == y.ChangeLogId);
		}

		public static bool operator !=(SyncRowId x, SyncRowId y)
		{
			return !(x == y);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, null))
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			if (!(obj is SyncRowId))
			{
				return false;
			}
			return (this == (SyncRowId)obj);
		}

		public override int GetHashCode()
		{
			// Gives (851 + Index) * 37 + ChangeLogId, so Index 2 with ChangeLogId 5 gives 853 * 37
			// + 5 = 31566. In the default unchecked context large values wrap instead of throwing.
			const int tmp = 23 * 37;
			const int multiplier = 37;

			return (tmp + Index) * multiplier + ChangeLogId;
		}

		public override string ToString()
		{
			return string.Format("{0}:{1}", Index, ChangeLogId);
		}

		#endregion
	}
}
