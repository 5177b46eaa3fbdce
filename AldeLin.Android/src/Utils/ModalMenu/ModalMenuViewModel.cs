/*
 * Holds the items of one popup menu. It maps a tapped item id, or the keyboard-focused item, back
 * to its menu item and passes it to the callback given to the constructor. When shortcuts are on,
 * focus starts on the first item, and MoveFocus steps it by one and stops at either end.
 * IsAlreadyShown lets the handler skip showing the same list twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using AldeLin.Common.ViewModelController;
using AldeLin.ViewModelController;

namespace AldeLin.Utils.ModalMenu
{
	public class ModalMenuViewModel : MNViewModelBase
	{
		private List<ModalMenuItemViewModel> _MenuItems;

		public List<ModalMenuItemViewModel> MenuItems
		{
			get
			{
				return _MenuItems;
			}
			set
			{
				_MenuItems = value;
			}
		}

		public MNRect PositionRect { get; private set; }
		public RelayCommand<string> MenuButtonCommand { get; set; }

		private Action<MNMenuItem> _MenuButtonPressed;

		private void OnMenuButtonCommand(string id)
		{
			// The first item with a matching id is used; an id missing from the list makes First
			// throw.
			if (_MenuButtonPressed != null && _MenuItems != null)

				_MenuButtonPressed(_MenuItems.First(m => m.MenuItem.Id == id).MenuItem);
		}

		public ModalMenuViewModel(IList<MNMenuItem> menuItems, Action<MNMenuItem> menuButtonPressed, MNRect positionRect,
			bool shortcutEnabled, String groupSignImagePath)
		{
			// Only group items get the group sign image path; all other items get null.
			_MenuItems = menuItems.Select(m => new ModalMenuItemViewModel(m, m.IsGroup ? groupSignImagePath : null)).ToList();
			MenuButtonCommand = new RelayCommand<string>(OnMenuButtonCommand);
			_MenuButtonPressed = menuButtonPressed;
			PositionRect = positionRect;

			if (shortcutEnabled)
			{
				for (int i = 0; i < MenuItems.Count; i++)
					MenuItems[i].IsFocused = i == 0;
			}
		}

		private MNMenuItem GetFocusedMenu()
		{
			var menu = MenuItems.FirstOrDefault(m => m.IsFocused);
			if (menu != null)
				return menu.MenuItem;

			return null;
		}

		/// <summary>
		/// With no item focused, the callback receives null.
		/// </summary>
		public bool PressedMenuItem()
		{
			_MenuButtonPressed(GetFocusedMenu());
			return true;
		}

		/// <summary>
		/// Finds the focused item, takes its focus away and gives focus to its neighbour. At either
		/// end, focus is set back on the same item. For example, with three items and focus on
		/// index 2, moving down sets index 2 false and then true again. With nothing focused, no
		/// item matches and nothing changes.
		/// </summary>
		public void MoveFocus(bool up)
		{
			MNMenuItem itemToFocus = GetFocusedMenu();

			if (up)
			{
				for (int i = 0; i < MenuItems.Count; i++)
				{
					ModalMenuItemViewModel menuItem = MenuItems[i];

					if (itemToFocus == menuItem.MenuItem)
					{
						menuItem.IsFocused = false;
						if (i > 0)
						{
							MenuItems[i - 1].IsFocused = true;
						}
						else
						{
							MenuItems[0].IsFocused = true;
						}
					}
				}
			}
			else
			{
				for (int i = 0; i < MenuItems.Count; i++)
				{
					ModalMenuItemViewModel menuItem = MenuItems[i];
					if (itemToFocus == menuItem.MenuItem)
					{
						menuItem.IsFocused = false;
						if (i < MenuItems.Count - 1)
						{
							MenuItems[i + 1].IsFocused = true;
						}
						else
						{
							MenuItems[MenuItems.Count - 1].IsFocused = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Compares ids position by position, so the same ids in a different order count as a
		/// different menu.
		/// </summary>
		public bool IsAlreadyShown(IList<MNMenuItem> menuItems)
		{
			if (MenuItems.Count != menuItems.Count)
				return false;

			for (int i = 0; i < MenuItems.Count; i++)
			{
				if (MenuItems[i].MenuItem.Id != menuItems[i].Id)
					return false;
			}
			return true;

		}

		/// <summary>
		/// Afterwards MenuItems is null and the callback is gone, so methods that read MenuItems
		/// can no longer run on this model.
		/// </summary>
		public override void Destroy()
		{
			base.Destroy();

			_MenuItems.Clear();
			_MenuItems = null;
			MenuButtonCommand = null;
			_MenuButtonPressed = null;
		}
	}
}
