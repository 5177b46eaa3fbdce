/*
 * Wraps one menu item for display. It exposes the item's id and title, colors that depend on
 * focus, and an image path for group items.
 */
using System;
using GalaSoft.MvvmLight;
using AldeLin.ViewModelController;

namespace AldeLin.Utils.ModalMenu	
{
	public class ModalMenuItemViewModel : ViewModelBase
	{
		public String Id
		{
			get
			{
				return MenuItem.Id;
			}
		}

		public String Title
		{
			get
			{
				return MenuItem.Title;
			}
		}

		public MNMenuItem MenuItem { get; private set; }

		private bool _IsFocused;
		public bool IsFocused
		{
			get
			{
				return _IsFocused;
			}
			// Setting focus raises change notices for both colors, which the item computes from
			// the focus flag. IsFocused itself raises no notice.
			set
			{
				_IsFocused = value;
				RaisePropertyChanged(() => BackgroundColor);
				RaisePropertyChanged(() => TextColor);
			}
		}

		public MNColor TextColor
		{
			get
			{
				return MenuItem.GetTextColor(_IsFocused);
			}
		}

		public MNColor BackgroundColor
		{
			get
			{
				return MenuItem.GetBackgroundColor(_IsFocused);
			}
		}

		public String GroupSignImagePath { get; private set; }

		public ModalMenuItemViewModel(MNMenuItem menuItem, String groupSignImagePath)
		{
			MenuItem = menuItem;
			GroupSignImagePath = groupSignImagePath;
		}
	}
}
