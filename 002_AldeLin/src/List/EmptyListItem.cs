using System;
using System.Collections.Generic;

namespace AldeLin.List
{
    /// <summary>
    /// Placeholder row for an empty list: it shows only the given text on its first line, with an
    /// empty key and no fields.
    /// </summary>
    public class EmptyListItem : ListItem
    {
        public EmptyListItem(string firstLine)
            : base(String.Empty, new List<ListItemField>(), firstLine, String.Empty)
        {
        }
    }
}
