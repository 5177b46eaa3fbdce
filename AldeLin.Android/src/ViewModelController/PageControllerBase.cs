using System.Collections.Generic;
using AldeLin.Barcode;
using AldeLin.Help;
using AldeLin.Pages;

namespace AldeLin.ViewModelController
{
    /// <summary>
    /// This class repsesents a class, which controller a page.
    /// </summary>
    public abstract class PageControllerBase : ControllerBase, IBarcodeListener
    {
        #region Fields

        /// <summary>
        /// The view whose menu and close handlers this controller registered; set to null by
        /// Destroy after the handlers are cleared.
        /// </summary>
        private IPageView _ViewBase;
        protected bool _IsDestroyed;
        protected bool _HasPageFocus;
        protected int _FocusedRowIndex;

        #endregion

        /// <summary>
        /// Initialize a new instance of <see cref="PageControllerBase"/>.
        /// </summary>
        /// <param name="view">An instance of <see cref="IPageView"/>.</param>
        public PageControllerBase(IPageView view) : base(view)
        {
            _ViewBase = view;
            // The view keeps references to these handlers, so Destroy must clear them again or the
            // view keeps the destroyed controller alive.
            view.SetMainMenuClicked(OnMainMenuClicked);
            view.SetMainMenuItemClicked(OnMainMenuItemClicked);
            view.SetCloseClicked(OnCloseClicked);
        }

        public HelpType GetHelpType()
        {
            return _HelpType;
        }

        #region Methods

        internal void OnOrientationChanged(MNOrientation pageOrientation)
        {
            if (_ViewBase is IToolbarView)
            {
                ((IToolbarView) _ViewBase).OnOrientationChanged(pageOrientation);
            }

            // Runs after the toolbar has adapted to the new orientation, so the selected row is
            // scrolled into view in the final layout.
            ScrollToSelectedItem();
        }

        public virtual void OnNavigatedToAgain(MNNavigationMode mode)
        {
        }

        public virtual void OnSelected()
        {
        }

        public virtual void OnDeselected()
        {
        }

#region Event Handlers

        private List<MNMenuItem> OnMainMenuClicked()
        {
            return GetMainMenuItems();
        }

        /// <summary>
        /// Gets the list of menu items of main menu.
        /// </summary>
        /// <returns>The menu items.</returns>
        public abstract List<MNMenuItem> GetMainMenuItems();

        /// <summary>
        /// It is called when a main menu item is clicked.
        /// </summary>
        /// <param name="id">Identifier of selected menu item.</param>
        public abstract void OnMainMenuItemClicked(string id);

        /// <summary>
        /// It is called when "Close" main menu item is clicked.
        /// The controller can handle it as appropriate (e.g. close the page).
        /// </summary>
        protected virtual void OnCloseClicked()
        {
        }

#endregion

#region Barcode handling

        public void SetBarcodeFocus()
        {
            // Same as SetBarcodeFocus(false): the call is not caused by the page opening.
            SetBarcodeFocus(false);
        }

        /// <param name="justOpened">true: the method call is caused by the page opening</param>
        public virtual void SetBarcodeFocus(bool justOpened)
        {
        }

        public virtual void RemoveBarcodeFocus()
        {
        }

        public virtual bool CanBarcodeFocus => false;

        /// <param name="barcode">If null the text field will not be displayed</param>
        public virtual void OnBarcodeScannedByCamera(string barcode)
        {
        }

#endregion

#region Hardware key handling

        /// <param name="barcode">The scanned barcode (Row 26-125)</param>
        /// <param name="originalCharacters">The scanned barcode or barcode + terminal character (Row 3)</param>
        public virtual void OnBarcodeScannedByDevice(string barcode, string originalCharacters)
        {
        }

        public virtual void SetPageFocus()
        {
            _HasPageFocus = true;
        }

        public virtual void RemovePageFocus()
        {
            _HasPageFocus = false;
        }

        public virtual void ScrollToSelectedItem()
        {
        }

        public void SetFocusedRowIndex(int index)
        {
            // The stored index changes only while shortcuts are enabled; otherwise the call is
            // ignored and the previous index is kept.
            if (!IsShortcutEnabled)
            {
                return;
            }
            _FocusedRowIndex = index;
        }

#endregion

        public override void Destroy()
        {
            // Base cleanup runs first; then the handlers are detached from the view, the reference
            // is dropped, and the controller is marked destroyed.
            base.Destroy();

            // A second call to Destroy finds the view already null and only sets the destroyed
            // flag again.
            if (_ViewBase != null)
            {
                _ViewBase.SetMainMenuClicked(null);
                _ViewBase.SetMainMenuItemClicked(null);
                _ViewBase.SetCloseClicked(null);
                _ViewBase = null;
            }

            _IsDestroyed = true;
        }

        /// <summary>
        /// Gets the title of page.
        /// </summary>
        /// <returns>The title string.</returns>
        public abstract string GetTitle();

        public abstract string GetPageImagePath();

#endregion
    }
}
