/*
 * Implements ICardView with no visible output, so card logic can run where no real view exists.
 * Setters and callback registrations are ignored, geometry queries return null, HandleKeyEvent
 * reports every event as unhandled, and IsUIReady is always true. Only JustCreated and IsEditable
 * hold state, in the two backing fields at the end of the class.
 */
using System;
using System.Collections.Generic;
using AldeLin.Common.ViewModelController;
using AldeLin.ListAndCard;
using AldeLin.State;
using AldeLin.Style;
using AldeLin.ViewModelController;
using AldeLin.Pages;

namespace AldeLin.Card
{
	public class DummyCardView: ICardView
	{
		/// <summary>
		/// Row data is discarded, so nothing set here can be read back through this view.
		/// </summary>
		public void SetRows(CardItemGroupRowsContainer rows, bool deleteRows, bool workFlowInProgress)
		{
		}

		public void SetRowModified(string fieldName, string visibleValue, string editableValue, bool modified) { }

		public void SetRow(string fieldName, string visibleValue, string editableValue) { }
		public void SetRowUpdateInProgress(string fieldName, bool inProgress) { }

		public void UpdateCurrentCacheableImage(string fieldName)
		{
		}
		
		public void UpdatePrevNextImageExisting(string fieldName)
		{
		}

		/// <summary>
		/// None of the callbacks passed here are stored, so no click, load or refresh callback ever
		/// fires from this view.
		/// </summary>
		public void Init(Action<CardItemRow, MNRect, ModalDialogState> itemClicked, Action<CardItemRow, string, MNRect> extraActionClicked, Action<CardItemRow, bool> incDecClicked, Action<CardItemRow, bool> prevNextImageClicked,
						 Func<CardItemRow, bool> booleanActionClicked, Action onLoaded, Action<CardItemGroupRow> onGroupHeaderClicked, Action refresh, 
						 string barcodeImageId, string focusedBarcodeImageId, bool isShortcutEnabled, CardPageStyle style) { }
		public void SetNavigationBarItems(bool isShown, IList<MNMenuItem> items) { }
		public void ShowHideNavigationBar(bool show) { }
		public void SetNavigationToolBarClicked(Func<string, bool> del) { }

		public void ResetNavigationBar()
		{
		}
		public void SetBarcodeFocus(int index, BarcodeFocusState focusState, BarcodeFocusScrollBehavior focusScrollBehavior) { }
		/// <summary>
		/// No layout exists, so every rectangle query in this class returns null.
		/// </summary>
		public MNRect GetBarcodeButtonRect(int groupIndex, int rowIndex)
		{
			 return null;
		}
		public MNRect GetToolbarItemRect(string id) { return null;}
		public MNRect GetRowRect(int groupIndex, int rowIndex)
		{
			return null;
		}
		public MNRect GetRowListRect()
		{
			return null;
		}
		public void SetRowFocus(int index) { }
		public void RemoveRowFocus() { }
		public void SetToolbarVisibility(bool visible, bool longerCaptionDisplayNeeded) { }

		public bool JustCreated
		{
			get { return _JustCreated; }
			set { _JustCreated = true; }
		}

		/// <summary>
		/// Unlike the no-op setters, IsEditable stores the assigned value and returns it unchanged.
		/// </summary>
		public bool IsEditable
		{
			get { return _IsEditable; }
			set { _IsEditable = value; }
		}

		public void ScrollToItem(int groupIndex, int itemIndexInGroup, string fieldName) { }
		public void ScrollToGroup(int groupIndex) { }
		public void SetToolBarItems(IList<MNMenuItem> items) { }
		public void SetToolBarClicked(Action<string, MNRect, bool?> del) { }
		public void CloseToolbarIfOpened() { }
		public void OnSelected() { }
		public void OnDeselected() { }
		public void SetTitlebarDescriptor(TitlebarDescriptor title) { }
		/// <summary>
		/// Write-only property; the assigned width is dropped.
		/// </summary>
		public int PageWidth { set { } }
		public void InitEvents(Action<MNRect> mainMenuClickedDel, Action closedDel, Action fullScreenModeChangeDel) { }
		public void SetPageImagePath(string path) { }
		public void SetIsOffline(bool offline) { }
		public void SetConnectionState(ConnDisplayedState state) { }
		public void SetOnKeyEventOccured(Func<MNKeyEventData, bool> onKeyEventOccured) { }
		/// <summary>
		/// Returning false reports every key event as unhandled.
		/// </summary>
		public bool HandleKeyEvent(MNKeyEventData keyEventData) { return false; }
		public bool IsUIReady { get { return true; } }
		public void SetPageFocus() { }
		public void RemovePageFocus() { }
		public void ShowRowChanges(CardItemGroupRowAction? groupAction, Dictionary<string, List<CardItemGroupRowProperty>> groupRowChanges, CardItemRowAction? rowAction, Dictionary<int, List<CardItemRowPropertyChangeInfo>> rowChanges) { }
		public void ShowConnectionControls(bool show) { }
		public void SetTitle(string firstLine, string secondLine) { }
		public void SetTitleFontStyles(FontStyle firstLine, FontStyle secondLine) { }
		public void ShowTitlebarChanges(IList<TitlebarProperty> titleBarChanges) { }
		public void ReInit(CardPageStyle pageStyle) { }
		/// <summary>
		/// The view holds no resources, so Destroy has nothing to release.
		/// </summary>
		public void Destroy() { }
		public void HandleToolbarShow()
		{
		}
		private bool _JustCreated;
		private bool _IsEditable;
	}
}
