/*
 * Shows lists of menu items as popups through PopupHelper, keeps its own list of open menu popups,
 * and sends shortcut keys to the newest menu's view model. Choosing a group item closes the
 * current popup and shows the group's items as a new one. Choosing any other item closes it and
 * reports that item's id. A single cancel callback is stored, and OnClosed runs it only when a
 * popup closes without a menu item being chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.And.Native.Utils.ModalMenu;
using AldeLin.Shortcut;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using Plugin.CurrentActivity;
using Xamarin.Forms;

namespace AldeLin.Utils.ModalMenu
{
	public class ModalMenuHandler : ModalMenuHandlerBase
	{
		/// <summary>
		/// Menu popups opened here, newest last. HidePopup removes the last one, and OnClosed
		/// removes a popup by reference.
		/// </summary>
		private List<ModalMenuView> _PopupPages;
		/// <summary>
		/// Cancel callback for the current chain of menus. It is cleared once it has run or once a
		/// non-group item is chosen.
		/// </summary>
		private Action _Canceled;

		public ModalMenuHandler()
		{
			_PopupPages = new List<ModalMenuView>();
		}

		public override void CloseReal()
		{
			HideMenu();
		}

		/// <summary>
		/// Callers check that _PopupPages is not empty first. FindLast returns null when no popup
		/// matches, and reading BindingContext from that null result would throw.
		/// </summary>
		private ModalMenuViewModel GetModalMenuViewModelFromLastPopup
		{
			get
			{
				return (ModalMenuViewModel) _PopupPages.FindLast(x => x.BindingContext is ModalMenuViewModel)
					.BindingContext;
			}
		}

		/// <summary>
		/// Returns false only when no menu is open or shortcuts are off. Otherwise every key
		/// returns true, and Up or Down moves focus in the newest menu.
		/// </summary>
		public override bool OnKeyDown(int key)
		{
			if (_PopupPages.Count == 0 || !SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled)
				return false;

			GlobalShortcut? shortcutAction = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);

			if (shortcutAction != null)
			{
				if (shortcutAction == GlobalShortcut.Up)
				{
					GetModalMenuViewModelFromLastPopup.MoveFocus(true);
					return true;
				}
				else if (shortcutAction == GlobalShortcut.Down)
				{
					GetModalMenuViewModelFromLastPopup.MoveFocus(false);
					return true;
				}
			}
			return true;
		}

		/// <summary>
		/// Cancel closes the newest popup as not chosen by a menu item, so OnClosed will run the
		/// cancel callback. Ok returns whatever PressedMenuItem returns.
		/// </summary>
		public override bool OnKeyUp(int key)
		{
			if (_PopupPages.Count == 0 || !SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled)
				return false;

			GlobalShortcut? shortcutAction = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);

			if (shortcutAction != null)
			{
				if (shortcutAction == GlobalShortcut.Cancel)
				{
					HidePopup(false);
					return true;
				}
				else if (shortcutAction == GlobalShortcut.Ok)
				{
					return GetModalMenuViewModelFromLastPopup.PressedMenuItem();
				}
			}
			return true;
		}

		protected override void ShowReal(IList<MNMenuItem> menuItems, Action<string> menuButtonPressed, object owner,
			MNRect rect, String title, Action canceled)
		{
			ShowMenu(menuItems, menuButtonPressed, rect, canceled);
		}

		private void ShowMenu(IList<MNMenuItem> menuItems, Action<string> menuButtonPressed, MNRect rect,
			Action canceled)
		{
			Trace.LogError("Popup count:" + _PopupPages.Count);

			// Nothing is shown if a popup on the stack already holds a menu with the same item ids
			// in the same order.
			if (PopupHelper.Instance.PopupStack.Count > 0)
			{
				foreach (var popup in PopupHelper.Instance.PopupStack)
				{
					if (popup.BindingContext is ModalMenuViewModel &&
					    ((ModalMenuViewModel) popup.BindingContext).IsAlreadyShown(menuItems))
					{
						Trace.LogError("Modalmenu already shown, do nothing:" + (menuItems != null && menuItems.Count > 0
							? menuItems[0].Title
							: string.Empty));
						return;
					}
				}
			}

			bool shortcutEnabled = false;

			if (SessionManager.Instance != null)
				shortcutEnabled = SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled;

			var viewModel = new ModalMenuViewModel(menuItems, (menuItem) =>
			{
				Trace.LogError("Modalmenu closed");
				// Passing true marks the popup as closed by a menu item, so OnClosed skips the
				// cancel callback.
				HidePopup(true);

				// A group opens a child menu with the same button callback and rect.
				if (menuItem.IsGroup)
				{
					Trace.LogError("OnPopUpClosed: group");
					Show(((MNMenuItemGroup) menuItem).Items, menuButtonPressed, null, rect);
					_Canceled = canceled;
				}
				else
				{
					// Any other item ends the chain: the cancel callback is dropped, and the
					// chosen id goes out through CallMenuButtonPressed.
					_Canceled = null;
					CallMenuButtonPressed(menuButtonPressed, menuItem.Id);
				}
			}, rect, shortcutEnabled, _GroupSignImagePath);

			// Only one cancel action is kept; a nested group menu gets the parent's back after Show.
			_Canceled = canceled;

			var popupToAdd = new ModalMenuView(viewModel, OnClosed);
			_PopupPages.Add(popupToAdd);
			PopupHelper.Instance.Add(popupToAdd, true);
			Trace.LogError("Modalmenu added");
		}

		/// <summary>
		/// Removing a popup does nothing when HidePopup has already taken it off the list. Only a
		/// close that was not caused by a menu item marks the menu hidden and runs the cancel
		/// callback, once.
		/// </summary>
		private void OnClosed(ModalMenuView popupToAdd)
		{
			_PopupPages.Remove(popupToAdd);

			if (!popupToAdd.IsClosedByMenuItem)
			{
				IsDisplayed = false;
				ActionHelper.Call(_Canceled);
				_Canceled = null;
			}
		}

		/// <summary>
		/// Returns true when a popup was open and the newest one was closed as cancelled.
		/// </summary>
		public bool HideMenu()
		{
			bool isClosed = _PopupPages.Count > 0;
			if (isClosed)
			{
				HidePopup(false);
			}
			return isClosed;
		}

		/// <summary>
		/// Requires at least one popup. The popup leaves _PopupPages before the awaited removal, so
		/// a key that arrives meanwhile sees the next popup or an empty list.
		/// </summary>
		private async void HidePopup(bool isClosedByMenuItem)
		{
			var popup = _PopupPages[_PopupPages.Count - 1];
			popup.IsClosedByMenuItem = isClosedByMenuItem;
			_PopupPages.RemoveAt(_PopupPages.Count - 1);
			await PopupHelper.Instance.Remove(popup);
		}

		public override void SetGroupSignImagePath(string path)
		{
			base.SetGroupSignImagePath(path);
			// Turns the path stored by the base call into a full path.
			_GroupSignImagePath = MNPlatform.Inst.SystemFileHelper.GetFullPath(_GroupSignImagePath);
		}
	}
}
