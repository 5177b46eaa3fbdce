using AldeLin.Card;
using AldeLin.Database;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Offline
{
    /// <summary>
    /// Container for all changes that could happen as a result of a <see cref="ChangeLogItem"/> execution.
    /// e.g. Add, Modify, Remove, ModifySent, ModifyError
    /// </summary>
    public class ModificationResultEntry
    {
        /// <summary>
        /// Convenient shortcut that returns whether there was an update with no deletion.
        /// </summary>
        public bool IsUpdated
        {
            get
            {
                // An entry holding both Update and Deletion counts as deleted only, so at most one
                // of IsUpdated and IsDeleted is true.
                return Types.Any(t => t == CardModificationType.Update) && !IsDeleted;
            }
        }

        /// <summary>
        /// Convenient shortcut that returns whether there was a deletion.
        /// </summary>
        public bool IsDeleted
        {
            get
            {
                // With an empty Types list both shortcuts return false.
                return Types.Any(t => t == CardModificationType.Deletion);
            }
        }

        /// <summary>
        /// Modification that happened on <see cref="Card"/>.
        /// </summary>
        public Card.Card Card { get; set; }
        /// <summary>
        /// Modification that happened on <see cref="Card"/>.
        /// </summary>
        public IList<CardModificationType> Types { get; set; }
        /// <summary>
        /// Hierarchy position of <see cref="Card"/>.
        /// </summary>
        public ChangeLogHierarchyItem HierarchyItem { get; set; }

        public ModificationResultEntry()
        {
            // Starts empty so the shortcuts never see a null list unless a caller assigns one.
            Types = new List<CardModificationType>();
        }
    }

    /// <summary>
    /// List of <see cref="ModificationResultEntry"/> in the following format:
    /// <code>
    /// {
    ///   Current: ModificationResultEntry
    ///   Others: [ModificationResultEntry]
    /// }
    /// </code>
    /// There should not be two <see cref="ModificationResultEntry"/> with different types for the same <see cref="Card"/>.
    /// </summary>
    public class ModificationResult
    {
        /// <summary>
        /// <see cref="ModificationResultEntry"/> that actually needed to be processed.
        /// </summary>
        public ModificationResultEntry Current { get; set; }
        /// <summary>
        /// Further <see cref="ModificationResultEntry"/> items that needed to be procesed too.
        /// </summary>
        public List<ModificationResultEntry> Others { get; private set; }

        /// <summary>
        /// Convenient shortcut if <see cref="Current"/> was updated.
        /// </summary>
        public bool IsCurrentUpdated
        {
            get
            {
                // A null Current reads as neither updated nor deleted instead of throwing.
                return Current != null && Current.IsUpdated;
            }
        }

        /// <summary>
        /// Convenient shortcut if <see cref="Current"/> was deleted.
        /// </summary>
        public bool IsCurrentDeleted
        {
            get
            {
                return Current != null && Current.IsDeleted;
            }
        }

        public ModificationResult()
        {
            // Others is created here only and has a private setter, so callers add to it rather
            // than replace it.
            Others = new List<ModificationResultEntry>();
            // Current is never null after construction, though its public setter allows it later.
            Current = new ModificationResultEntry();
        }
        /// <summary>
        /// Initializer with <see cref="ModificationResultEntry.Card"/> and <see cref="ModificationResultEntry.HierarchyItem"/> properties.
        /// </summary>
        /// <param name="card"><see cref="ModificationResultEntry.Card"/></param>
        /// <param name="parentHierarchyItem"><see cref="ModificationResultEntry.HierarchyItem"/></param>
        public ModificationResult(Card.Card card, ChangeLogHierarchyItem parentHierarchyItem) : this()
        {
            Current.Card = card;
            Current.HierarchyItem = parentHierarchyItem;
        }
        /// <summary>
        /// Initializer with further <see cref="ModificationResultEntry.Types"/> property.
        /// </summary>
        /// <param name="card"><see cref="ModificationResultEntry.Card"/></param>
        /// <param name="parentHierarchyItem"><see cref="ModificationResultEntry.HierarchyItem"/></param>
        /// <param name="modificationTypes"><see cref="ModificationResultEntry.Types"/></param>
        public ModificationResult(Card.Card card, ChangeLogHierarchyItem parentHierarchyItem, CardModificationType[] modificationTypes) : this(card, parentHierarchyItem)
        {
            // The array is stored as the list itself, so Types is fixed-size here and adding to it
            // throws.
            Current.Types = modificationTypes;
        }
        /// <summary>
        /// Initializer with <see cref="ModificationResultEntry.Types"/> property, but just one.
        /// </summary>
        /// <param name="card"><see cref="ModificationResultEntry.Card"/></param>
        /// <param name="parentHierarchyItem"><see cref="ModificationResultEntry.HierarchyItem"/></param>
        /// <param name="modificationType"><see cref="ModificationResultEntry.Types"/></param>
        public ModificationResult(Card.Card card, ChangeLogHierarchyItem parentHierarchyItem, CardModificationType modificationType) : this(card, parentHierarchyItem, new CardModificationType[] { modificationType })
        {
        }
    }
}
