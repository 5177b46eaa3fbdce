/*
 * Adds the Windows CE-specific behaviour of the list-and-card form. Setting PageImagePath loads an
 * embedded image and makes it the menu's background. The toolbar and context-menu calls are handed
 * to whatever toolbar GetToolbar returns. The selection hooks and CloseToolbarIfOpened do nothing
 * here.
 */
using System;
using System.Collections.Generic;
using AldeLin.Resources;
using AldeLin.Utils;
using AldeLin.Controls;
using AldeLin.Utils.BackgroundWorkHelper;
using System.IO;
using AldeLin.Pages;
using AldeLin.ViewModelController;
using Resco.UIElements;

namespace AldeLin.ListAndCard
{
	public partial class ListAndCardFormBase : UserControlWithProgressBase, IListAndCardViewBase, IPageView, IViewBase
	{
		public ListAndCardFormBase()
		{
		}

		public override string PageImagePath
		{
			set
			{
				SetPageImage(value);
			}
		}

        private void SetPageImage(string name)
        {
            // The lookup key is the given name with "Resources." in front, so "header.png" becomes
            // "Resources.header.png".
            string imgName = "Resources." + name;
            try
            {
                // The image is registered under the prefixed key before it is fetched by that same
                // key.
                ImageHelper.AddImageIfNeeded(name, imgName);
                ImageMenu.BackgroundImage = ImageHelper.GetResourceImage(imgName);
            }
            catch (FileNotFoundException)
            {
                
            }
        }
		public void OnSelected()
		{
		}

		public void OnDeselected()
		{
		}
		
		/// <summary>
		/// Subclasses must override this to return a toolbar, because the toolbar methods below use
		/// the result without a null check.
		/// </summary>
		protected virtual CustomToolbar GetToolbar()
		{
			return null;
		}

		public void ShowToolbarContextMenu(IList<MNMenuItem> items, MNRect rect, object owner)
		{
			GetToolbar().ShowContextMenu(items, rect, null);
		}

		public void ShowContextMenu(IList<MNMenuItem> items, MNRect rect, Action<string> menuSelectedCallback, object owner)
		{
			GetToolbar().ShowContextMenu(items, rect, menuSelectedCallback, owner);
		}

		public void SetToolBarItems(IList<MNMenuItem> items)
		{
			GetToolbar().SetToolBarItems(items);
		}

		public void SetToolBarClicked(Action<string, MNRect,bool?> del)
		{
			GetToolbar().SetToolBarClicked(del);
		}

		public void CloseToolbarIfOpened()
		{
		}

		public void SetToolbarItemImage(string id, string imageNameOrPath)
		{
			GetToolbar().SetToolbarItemImage(id, imageNameOrPath);
		}

		public void SetToolbarItemText(string id, string text)
		{
			GetToolbar().SetToolbarItemText(id, text);
		}

		public MNRect GetToolbarItemRect(string id)
		{
			return GetToolbar().GetToolbarItemRect(id);
		}

		public override void  Destroy()
		{
			base.Destroy();
		}
	}
}
