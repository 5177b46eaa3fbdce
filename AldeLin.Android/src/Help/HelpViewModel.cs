/*
 * Holds what the help dialog shows, all set by Init; the Is flags split the help type into one
 * flag per legend section so each section can bind its visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Common.ViewModelController;

namespace AldeLin.Help
{
    /// <summary>
    /// The help dialog: the legend of the page type it was opened from, with the toolbar icons of
    /// the running configuration and a card's own toolbar items.
    /// </summary>
    public class HelpViewModel : MNViewModelBase, IHelpView
    {
        public event Action OnDestroy;

        public HelpType Type { get; private set; }
        public HelpImagePathes ImagePathes { get; private set; }
        public string CardSpecificToolbarItemsTitle { get; private set; }
        public IList<HelpToolbarItem> CardSpecificToolbarItems { get; private set; }

        public bool IsList => Type == HelpType.List;
        public bool IsCard => Type == HelpType.Card;
        public bool IsReport => Type == HelpType.Report;
        public bool IsSettings => Type == HelpType.Settings;
        /// <summary>
        /// False when the list is empty; a null list also compares false.
        /// </summary>
        public bool HasCardSpecificToolbarItems => CardSpecificToolbarItems?.Count > 0;

        public void Init(HelpType type, HelpImagePathes imagePathes, string cardSpecificToolbarItemsTitle, IEnumerable<HelpToolbarItem> cardSpecificToolbarItems)
        {
            Type = type;
            ImagePathes = imagePathes;
            CardSpecificToolbarItemsTitle = cardSpecificToolbarItemsTitle;
            // Copied, so later changes to the caller's sequence do not reach the dialog; null
            // becomes an empty list.
            CardSpecificToolbarItems = cardSpecificToolbarItems?.ToList() ?? new List<HelpToolbarItem>();
            RaisePropertyChanged(string.Empty);
        }

        public override void Destroy()
        {
            base.Destroy();
            // Subscribers run once; the event is then cleared so a second Destroy calls none.
            OnDestroy?.Invoke();
            OnDestroy = null;
        }
    }
}
