/*
 * Looks up rows and groups of a card layout held as an ordered list of groups, each with its own
 * ordered row list. Every lookup is a linear scan in group order, then row order, so the first
 * match wins when a field name or row index appears more than once. Lookups by row return null
 * when nothing matches, while the two group-id lookups throw instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Card
{
    public class CardItemGroupRowsContainer
    {
        public IList<CardItemGroupRow> Groups { get; private set; }

        public CardItemGroupRowsContainer(IList<CardItemGroupRow> groups)
        {
            Groups = groups;
        }

        /// <summary>
        /// Matches on the row's own Index property, not its position in the lists; GetRowIndices
        /// turns that Index into positions.
        /// </summary>
        public CardItemRow GetRow(int index)
        {
            foreach (CardItemGroupRow group in Groups)
                foreach (CardItemRow row in group.Rows)
                    if (row.Index == index)
                        return row;
            return null;
        }

        public CardItemRow GetRow(String fieldName)
        {
            foreach (CardItemGroupRow group in Groups)
                foreach (CardItemRow row in group.Rows)
                    if (row.Field.Name == fieldName)
                        return row;
            return null;
        }

        public CardItemGroupRow GetGroupByFieldName(String fieldName)
        {
            foreach (CardItemGroupRow group in Groups)
                foreach (CardItemRow row in group.Rows)
                    if (row.Field.Name == fieldName)
                        return group;
            return null;
        }

        /// <summary>
        /// Enumerable.First throws InvalidOperationException when no group has this id, unlike the
        /// row lookups, which return null.
        /// </summary>
        public CardItemGroupRow GetGroup(String id)
        {
            return Groups.First(g => g.Definition.Id == id);
        }

        public int GetGroupIndex(String id)
        {
            for (int i = 0; i < Groups.Count; i++)
                if (Groups[i].Definition.Id == id)
                    return i;

            throw new ArgumentException("Invalid group id: " + id);
        }

        /// <summary>
        /// Returns zero-based positions of the first matching row; for example, a field in the
        /// second row of the third group gives GroupIndex 2 and RowIndex 1.
        /// </summary>
        public RowIndices GetRowIndices(String fieldName)
        {
            for (int gi = 0; gi < Groups.Count; gi++)
            {
                CardItemGroupRow group = Groups[gi];
                for (int ri = 0; ri < group.Rows.Count; ri++)
                    if (group.Rows[ri].Field.Name == fieldName)
                        return new RowIndices { GroupIndex = gi, RowIndex = ri };
            }
            return null;
        }

        public RowIndices GetRowIndices(int index)
        {
            for (int gi = 0; gi < Groups.Count; gi++)
            {
                CardItemGroupRow group = Groups[gi];
                for (int ri = 0; ri < group.Rows.Count; ri++)
                    if (group.Rows[ri].Index == index)
                        return new RowIndices { GroupIndex = gi, RowIndex = ri };
            }
            return null;
        }
    }

    public class RowIndices
    {
        public int GroupIndex { get; set; }
        public int RowIndex { get; set; }
    }
}
