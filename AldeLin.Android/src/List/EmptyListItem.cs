using System;
using System.Collections.Generic;
using AldeLin.Model.Configuration;

namespace AldeLin.List
{
    /// <summary>
    /// Placeholder row for an empty list: it shows only the given text on its first line, with an
    /// empty key and no fields.
    /// </summary>
    public class EmptyListItem : ListItem
    {
        /// <summary>
        /// The key value of the placeholder's identifier; no real list item has it.
        /// </summary>
        private const string EMPTY_KEY_VALUE = "0";

        private ListItemIdentifier _EmptyIdentifier;

        public EmptyListItem()
            : this(0, String.Empty)
        {
        }

        public EmptyListItem(int index, string firstLine)
            : base(index, String.Empty, new List<ListItemField>(), new TextFormats { FirstLine = firstLine, SecondLine = String.Empty },
                   new List<ListItemFieldVisibility>(), null)
        {
        }

        /// <summary>
        /// Set when the row stands for a failed download rather than for "no value".
        /// </summary>
        public bool IsError { get; set; }

        public override ListItemIdentifier Identifier
        {
            get
            {
                if (_EmptyIdentifier == null)
                {
                    _EmptyIdentifier = new ListItemIdentifier(OfflineCardId, new List<string> { EMPTY_KEY_VALUE }, Index);
                }
                return _EmptyIdentifier;
            }
        }
    }
}
