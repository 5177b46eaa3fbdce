using GalaSoft.MvvmLight;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace AldeLin.Card
{
    /// <summary>
    /// Csoport fejlécek publikus megjelenítendő adatainak tárolására
    /// </summary>
    public class CardItemGroupRowViewModel : ViewModelBase
    {
        /// <summary>
        /// Csoport fejléc aktuális állapota 
        /// </summary>
        public CardItemGroupRow GroupRow { get; private set; }

        /// <summary>
        /// Csoport fejléc megjelenítendő adatainak tárolására:tartalom
        /// </summary>
        private ObservableCollection<CardItemRowViewModel> _Items;

        /// <summary>
        /// Az előzô csoift fejléc
        /// Segítséget nyújt a biztosban levő csoportok közötti elválasztás meghatározásához
        /// </summary>
        public CardItemGroupRowViewModel PreviousGroupVM { get; set; }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="groupRow"></param>
        public CardItemGroupRowViewModel(CardItemGroupRow groupRow)
        {
            // GroupRow must be set first, because UpdateIsExpandedFromDefinition reads
            // GroupRow.Definition.
            this.GroupRow = groupRow;

            UpdateIsExpandedFromDefinition();
        }

        /// <summary>
        /// Csoport fejléc tartalmazott sorai megjelenítendő adatainak tárolására:tömb
        /// </summary>
        public ObservableCollection<CardItemRowViewModel> Items
        {
            get
            {
                return _Items;
            }
            set
            {
                _Items = value;
                RaisePropertyChanged("Items");
            }
        }

        /// <summary>
        /// Is the flag indicating the isExpanded property status of the previous group title record
        /// </summary>
		public bool IsPreviousExpanded
        {
            get
            {
                if (PreviousGroupVM == null) return false;
                // A previous group that is hidden counts as not expanded, so the separator depends
                // only on visible groups.
                return PreviousGroupVM.IsExpanded && PreviousGroupVM.IsVisible;
            }
        }

        /// <summary>
        /// Is the expanded flag of the group title record
        /// </summary>
        public bool IsExpanded { get; private set; }

        /// <summary>
        /// Background color of the group header record
        /// </summary>
		public MNColor BackgroundColor
        {
            get
            {
                return GroupRow.BackgroundColor;
            }
        }

        /// <summary>
        /// Color of the group header record title
        /// </summary>
        public MNColor NameColor
        {
            get
            {
                return GroupRow.TitleColor;
            }
        }

        /// <summary>
        /// Value color of the grouped heading record
        /// </summary>
        public MNColor ValueColor
        {
            get
            {
                return GroupRow.ValueColor;
            }
        }

        /// <summary>
        /// Is group record
        /// </summary>
        public bool IsGroup
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Csoport fejléc látható a felhasználónak
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return GroupRow.IsVisible;
            }
        }

        /// <summary>
        /// Csoport fejléc fókuszban van a felhasználónak
        /// </summary>
		public bool IsFocused
        {
            get
            {
                return GroupRow.IsFocused;
            }
        }

		public string Title
        {
            get
            {
                return GroupRow.Title;
            }
        }

        public string Value
        {
            get
            {
                return GroupRow.Value;
            }
        }

        public bool IsBarcodeVisible
        {
            get
            {
                return GroupRow.IsBarcodeImageVisible;
            }
        }

        public string BarcodeIconPath
        {
            get
            {
                return GroupRow.BarcodeImageNameOrPath;
            }
        }
        /// <summary>
        /// Accordion helyett plusz/minusz jelzés az expand állapotról
        /// </summary>
        public string ExpandedImagePath
        {
            get
            {
                return GroupRow.ExpandedImagePath;
            }
        }
        public int Separator { get; set; }

        public int CellSeparator { get; set; }
        /// <summary>
        /// Modell változásra reagál
        /// </summary>
        /// <param name="change"></param>
        public void OnPropertyChanged(CardItemGroupRowProperty change)
        {
            // Collapsed is raised for every change, whatever its kind.
            RaisePropertyChanged(CardItemGroupRowProperty.Collapsed.ToString());
            // A focus change affects only the focus state and the colours. The return skips the
            // final raise of change itself, which was already raised above.
            if (change is CardItemGroupRowProperty.IsFocused)
            {
                RaisePropertyChanged(CardItemGroupRowProperty.IsFocused.ToString());
                RaisePropertyChanged(CardItemGroupRowProperty.BackgroundColor.ToString());
                RaisePropertyChanged(CardItemGroupRowProperty.TitleColor.ToString());
                RaisePropertyChanged(CardItemGroupRowProperty.ValueColor.ToString());
                return;
            }
            if (change is CardItemGroupRowProperty.Collapsed)
            {
                RaisePropertyChanged(CardItemGroupRowProperty.GroupSeparator.ToString());
                // Both the enum name and the literal "GroupSeparator" are raised so that either
                // binding name refreshes.
                RaisePropertyChanged("GroupSeparator");
                RaisePropertyChanged("NameRowSpan");
                RaisePropertyChanged("NameAlignment");
                RaisePropertyChanged("IsBarcodeVisible");
                RaisePropertyChanged("Margin");
            }
            if (change == CardItemGroupRowProperty.BarcodeImageVisible)
            {
                RaisePropertyChanged("IsBarcodeVisible");
                RaisePropertyChanged("BarcodeIconPath");
            }
            RaisePropertyChanged(change.ToString());
        }

        /// <summary>
        /// Changing the existing model values with newly call
        /// </summary>
        /// <param name="groupRow"></param>
        public void ReplaceRow(CardItemGroupRow groupRow)
        {
            var changes = new List<string>();

            // Differences are collected against the old GroupRow before it is replaced; after the
            // assignment there is nothing left to compare against.
            if (groupRow.Title != GroupRow.Title)
                changes.Add("Title");

            if (groupRow.Value != GroupRow.Value)
                changes.Add("Value");

            if (groupRow.TitleColor != GroupRow.TitleColor)
                changes.Add(CardItemGroupRowProperty.TitleColor.ToString());

            if (groupRow.BackgroundColor != GroupRow.BackgroundColor)
                changes.Add(CardItemGroupRowProperty.BackgroundColor.ToString());

            // A change of barcode focus is reported as BarcodeIconPath, so the icon path is taken
            // to depend on focus.
            if (groupRow.IsBarcodeFocused != GroupRow.IsBarcodeFocused)
                changes.Add("BarcodeIconPath");

            if ((groupRow.IsBarcodeImageVisible != GroupRow.IsBarcodeImageVisible))
            {
                changes.Add("IsBarcodeVisible");
            }

            // Compared before UpdateIsExpandedFromDefinition, which would make IsExpanded equal to
            // the definition value.
            var expandedChanged = IsExpanded != groupRow.Definition.IsExpanded;
            GroupRow = groupRow;
            UpdateIsExpandedFromDefinition();

            if (expandedChanged)
            {
                OnPropertyChanged(CardItemGroupRowProperty.Collapsed);
                OnPropertyChanged(CardItemGroupRowProperty.GroupSeparator);
            }

            // Notifications are raised only after GroupRow is swapped, so handlers read the new
            // values.
            foreach (var change in changes)
                RaisePropertyChanged(change);
        }
		
        /// <summary>
        /// Is IsExpanded flag change or not
        /// </summary>
		public bool UpdateIsExpandedFromDefinition()
        {
            // Returns whether IsExpanded changed; it is false when the value is already in step
            // with the definition.
            if (this.IsExpanded == this.GroupRow.Definition.IsExpanded)
                return false;

            this.IsExpanded = this.GroupRow.Definition.IsExpanded;
            return true;
        }

        public void Destroy()
        {
            // Items is never set in the constructor, so this throws NullReferenceException when
            // Items was never assigned.
            foreach (var item in this.Items)
            {
                item.Destroy();
            }
        }
    }
}
