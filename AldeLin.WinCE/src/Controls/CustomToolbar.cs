/*
 * A WinForms user control that lays out a one-row grid of toolbar buttons from a list of menu
 * items and pushes any items that don't fit into a "more" button that opens a modal menu.
 * SetToolBarItems works out how many buttons fit from the screen width and scale, clears the grid
 * and builds each button with CreateToolbarButton. Every button click goes through
 * OnToolbarButtonClicked, which either shows the overflow items through ShowContextMenu or passes
 * the item id and a computed rectangle to the delegate registered with SetToolBarClicked. That
 * delegate is invoked without a null check, so it must be set before a tap that has no callback of
 * its own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using Resco.Controls.OutlookControls;

using AldeLin.Utils;
using AldeLin.Card;
using AldeLin.ViewModelController;
using Image = System.Drawing.Image;
using ImageLayout = Resco.UIElements.ImageLayout;
using TextImageRelation = Resco.UIElements.TextImageRelation;

using UIElementPanel = Resco.UIElements.UIPanel;
using UIElementPanelControl = Resco.UIElements.Controls.UIElementPanelControl;

using Resco.UIElements;
using Resco.UIElements.Controls;

namespace AldeLin.Controls
{
    public class CustomToolbar : UserControl
    {
        /// <summary>
        /// Column cap for the grid; SetToolBarItems can raise it to fit the screen but never lowers
        /// it.
        /// </summary>
        public int MaximumItemPerRow
        {
            get { return this._MaximumItemPerRow; }
            set { this._MaximumItemPerRow = value; }
        }

        /// <summary>
        /// Width of one item at scale 1; SetToolBarItems multiplies it by the scale factor to count
        /// how many items fit across the screen.
        /// </summary>
        const int TOOLBAR_ITEM_WIDTH = 59;
        const int TOOLBAR_ITEM_HEIGHT = 45;
        const int TOOLBAR_ITEM_HEIGHT_ONLY_IMAGE = 25;

        private int _MaximumItemPerRow = 4;

        /// <summary>
        /// Id of the overflow button, which OnToolbarButtonClicked compares against to tell it
        /// apart from ordinary items.
        /// </summary>
        const string MENU_ID_MORE = "MENU_ID_MORE";
        IList<MNMenuItem> _ToolbarItems;
        /// <summary>
        /// Items that did not fit in the grid; a new list is created only when a build adds the
        /// overflow button.
        /// </summary>
        List<MNMenuItem> _MoreMenuItems;

        /// <summary>
        /// Receives the item id, an approximate on-screen rectangle and a nullable flag that every
        /// call in this class passes as null.
        /// </summary>
        Action<string, MNRect, bool?> _ToolBarClicked;
        
        
        public CustomToolbar()
        {
            // InitializeComponent must run first, because ApplyColors and ApplyScale use the panel
            // and grid it creates.
            InitializeComponent();
            ApplyColors();
            ApplyScale();
        }

        private void ApplyScale()
        {
            MNUserControl.ApplyLayout(this._ToolbarGrid, true, FontStyle.Regular);
        }

        public void SetToolBarItems(IList<MNMenuItem> items)
        {
            SetToolBarItems(items, false);
        }

        public void SetToolBarItems(IList<MNMenuItem> items, bool onlyImages)
        {
			// When MNUserControl.Scale is 1 the factor is derived from the screen, e.g. a
			// 480-pixel-wide screen gives 480 / 240 = 2.
			int scale = (MNUserControl.Scale == 1) ? Screen.PrimaryScreen.Bounds.Width / 240 : MNUserControl.Scale;
            
	        Rectangle screenBounds = Screen.PrimaryScreen.Bounds;
	        // Example: 480 / (59 * 2) = 4 items; on a 240-wide screen at scale 1, 240 / 59 = 4.
	        int toolbarItemsCount = screenBounds.Width / (TOOLBAR_ITEM_WIDTH * scale);
            
            if (toolbarItemsCount > this.MaximumItemPerRow)
            {
                this.MaximumItemPerRow = toolbarItemsCount;
            }
            
            this._ToolbarItems = items;

            // Clearing happens before the empty check, so an empty list leaves the toolbar with no
            // buttons.
            this._ToolbarGrid.Children.Clear();
            
            if(items.Count == 0)
            {
                return;
            }

            if (onlyImages)
            {                
                // Screen factor again; the grid becomes 238 times it wide and 25 times it tall,
                // centred.
                int width = Screen.PrimaryScreen.Bounds.Width / 240;
                this._ToolbarGrid.Layout
                    = new ElementLayout(HAlignment.Center, VAlignment.Center, 0, 0, 0, 0,
                                            width * 238, width * TOOLBAR_ITEM_HEIGHT_ONLY_IMAGE);
            }
            
            // The grid has as many columns as items, capped at MaximumItemPerRow.
            if (items.Count <= this.MaximumItemPerRow)
            {
                this._ToolbarGrid.Columns = items.Count;
            }
            else
            {
                this._ToolbarGrid.Columns = this.MaximumItemPerRow;
            }

            // Generate toolbar buttons
            UIMouseEventHandler eventHandler = this.OnToolbarButtonClicked;
            for(int i = 0; i < items.Count; ++i)
            {
                MNMenuItem item = items[i];
                // With a cap of 4 and exactly 4 items, all four become buttons. With 6 items,
                // three are added, then the fourth iteration takes the else branch: it appends the
                // "more" button as the last column and sends items 4 to 6 to the overflow list.
                if (this._ToolbarGrid.Children.Count < this.MaximumItemPerRow - 1 ||
                    (this._ToolbarGrid.Children.Count == this.MaximumItemPerRow - 1 && items.Count == this.MaximumItemPerRow))
                {
                    this._ToolbarGrid.Children.Add(this.CreateToolbarButton(item, eventHandler, onlyImages));
                }
                else
                {
                    // create "more" button
                    if(this._ToolbarGrid.Children.Count == this.MaximumItemPerRow - 1)
                    {	
                        // The overflow button always has an empty title and is built in
                        // text-and-image mode, whatever onlyImages is.
                        this._ToolbarGrid.Children.Add(this.CreateToolbarButton(new MNMenuItem(MENU_ID_MORE, "", ResourceHelper.CreateImageId("menu_more")), eventHandler, false));
                        this._MoreMenuItems = new List<MNMenuItem>();
                    }
                    this._MoreMenuItems.Add(item);
                }
            }
        }

        /// <summary>
        /// The source item is stored in Id so OnCtxMenuClicked can cast it back and read its id.
        /// </summary>
        protected MenuItemEx GenerateCtxMenuItem(MNMenuItem item, MNRect rect, Action<string> menuSelectedCallback)
        {
            MenuItemEx ctxMenuItem = new MenuItemEx();
            ctxMenuItem.Text = item.Title;
            ctxMenuItem.Click += this.OnCtxMenuClicked;
			object id = item;
            ctxMenuItem.Id = id;
            ctxMenuItem.Rect = rect;
            ctxMenuItem.MenuSelectedCallback = menuSelectedCallback;
            return ctxMenuItem;
        }

        private MNRect GetMoreMenuRect()
        {
            Point morepos = this.GetMoreMenuPos();
            // Width is one column of the screen, e.g. 240 / 4 = 60; GetMoreMenuPos places it at
            // panel width minus that (238 - 60 = 178), 20 pixels above the control.
            return new MNRect(morepos.X, morepos.Y, Screen.PrimaryScreen.Bounds.Width / this.MaximumItemPerRow, TOOLBAR_ITEM_HEIGHT);
        }

        private Point GetMoreMenuPos()
        {
            return new Point(this._ToolbarPanel.Size.Width - (Screen.PrimaryScreen.Bounds.Width / this.MaximumItemPerRow),
                                                      this.Location.Y - 20);
        }

        private void OnCtxMenuClicked(Object sender, EventArgs e)
        {
            MenuItemEx item = (MenuItemEx)sender;
            MNMenuItem itemData = (MNMenuItem)item.Id;
            if (item.MenuSelectedCallback != null)
            {
                // The per-menu callback fires at most once; it is cleared after use, so a later
                // click falls back to the toolbar delegate with the stored rectangle.
                item.MenuSelectedCallback(itemData.Id);
                item.MenuSelectedCallback = null;
            }
            else
            {
                this._ToolBarClicked(itemData.Id, item.Rect, null);
            }
        }

        // Show context menu
        public void ShowContextMenu(IList<MNMenuItem> items, MNRect rect, Action<string> menuSelectedCallback, object owner)
        {
            // The owner argument is ignored.
            this.ShowContextMenu(items, rect, menuSelectedCallback);
        }

        public void ShowContextMenu(IList<MNMenuItem> items, MNRect rect, Action<String> menuSelectedCallback)
        {
            // Any modal menu that is already open is closed before the new one is shown.
            this.ClearBottomContextMenu();

            // menuSelectedCallback is captured and set to null after its first call, so later taps
            // through this same handler go to _ToolBarClicked with the original rect.
            Action<String> onMenuTapped = (id) =>
            {
                if (menuSelectedCallback != null)
                {
                    menuSelectedCallback(id);
                    menuSelectedCallback = null;
                }
                else
                {
                    this._ToolBarClicked(id, rect, null);
                }
            };

            MNPlatform.Inst.ModalMenuHandler.Show(items, onMenuTapped, null, rect);
        }

        private void ClearBottomContextMenu()
        {
            MNPlatform.Inst.ModalMenuHandler.Close();
        }

        //
        // Create toolbar button control and bind image and text to it
        private UIButton CreateToolbarButton(MNMenuItem toolbarItem, UIMouseEventHandler eventHandler, bool imageOnly)
        {
            UIButton button = new UIButton();

            button.BackColor = Color.Transparent;
            button.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowForeground);
            button.BackgroundImageLayout = ImageLayout.Stretch; 

            // The font size grows with the global scale, e.g. 14 points at Scale 2.
            button.Font = new Font("Tahoma", 7 * MNUserControl.Scale, FontStyle.Regular);


            // A null image name is treated as an empty string before the resource check.
            string imageNameOrPath = toolbarItem.ImageNameOrPath ?? "";
            if (ResourceHelper.IsResourceImage(imageNameOrPath))
            {
                try
                {
                    if (!imageOnly)
                    {
                        button.Image = ImageHelper.LoadImage(imageNameOrPath); // image property of button
                    }
                    else
                    {
                        button.BackgroundImage = ImageHelper.LoadImage(imageNameOrPath);
                    }
                }
                catch (KeyNotFoundException ex)
                {
                    // A missing resource key is logged and the button is left without an image.
                    Trace.LogError(ex);
                }
            }
            else
            {
                // Image files are cached under a key built from the file name without its
                // extension, e.g. "icons/save.png" gives "Resources.save"; a file that does not
                // exist gets the default image.
                string key = "Resources." + Path.GetFileNameWithoutExtension(imageNameOrPath);
                Image image = null;
                if (MNPlatform.Inst.SystemFileHelper.IsFileExists(MNPlatform.Inst.SystemFileHelper.GetFullPath(imageNameOrPath)))
                {
                    ImageHelper.AddImageIfNeeded(imageNameOrPath, key);
                    image = ImageHelper.GetResourceImage(key);
                }
                else
                {
                    image = ImageHelper.GetDefaultImage(true);
                }

                if (!imageOnly)
                {
                    button.Image = image; // image property of button
                }
                else
                {
                    button.BackgroundImage = image;
                }
            }

			// At scale 1 the 240-pixel reference width is used, otherwise the physical width; e.g.
			// 480 / 4 = 120 per button.
			int width = (MNUserControl.Scale == 1) ? 240 : Screen.PrimaryScreen.Bounds.Width;

            button.Layout = new ElementLayout(HAlignment.Center, VAlignment.Center,
                0,
                0, 0, 0,
                width / this.MaximumItemPerRow, // example: 240 / 4 = 60
                imageOnly ? TOOLBAR_ITEM_HEIGHT_ONLY_IMAGE : TOOLBAR_ITEM_HEIGHT);

            MNUserControl.ApplyLayout(button, false, FontStyle.Regular, false);
           
            button.PressedBackground.BackColor = Color.Transparent;
            button.FocusedBackground.BorderColor = Color.Transparent;
            button.BorderColor = Color.Transparent;
            
            button.TextImageRelation = TextImageRelation.ImageAboveText;

            if (imageOnly)
            {
                button.ImageAlignment = Resco.Drawing.Alignment.MiddleCenter;
                button.BackgroundImageLayout = ImageLayout.Stretch;
            }
            else
            {
                button.Text = toolbarItem.Title;
                button.TextAlignment = Resco.Drawing.Alignment.TopCenter;
                button.WordWrap = false;
                button.ImageAlignment = Resco.Drawing.Alignment.BottomCenter;
            }
            // Tag carries the menu item, and OnToolbarButtonClicked and FindToolbarButton read the
            // id back from it.
            button.Name = toolbarItem.Id;
            button.Tag = toolbarItem;
            button.Click += eventHandler;

            button.AutoEllipsis = true;

            return button;
        }

        public void SetToolBarClicked(Action<string, MNRect, bool?> del)
        {
            this._ToolBarClicked = del;
        }

        private void OnToolbarButtonClicked(Object sender, UIMouseEventArgs e)
        {
            // Clicks from anything other than a UIButton are ignored.
            if (!(sender is UIButton))
            {
                return;
            }
            UIButton button = (UIButton)sender;

            MNMenuItem itemData = (MNMenuItem)button.Tag;
            if (itemData.Id == MENU_ID_MORE)
            {
                this.ShowContextMenu(this._MoreMenuItems, this.GetMoreMenuRect(), null);
            }
            else
            {
                int index = this._ToolbarItems.IndexOf(itemData);
                // The rectangle comes from the button's horizontal position in the panel and a
                // one-column width.
                MNRect rect = this.GetToolbarButtonRect(button);
                if (index >= 0)
                {
                     rect = this.GetToolbarButtonRect(button);
                }                
                this._ToolBarClicked(itemData.Id, rect, null);
            }
        }


        private void ResetCtxMenuItemEventHandler(MenuItem item)
        {
            // Removing before adding keeps exactly one subscription, however many times this runs;
            // removing a handler that is not attached does nothing.
            item.Click -= this.OnCtxMenuClicked;
            item.Click += this.OnCtxMenuClicked;
        }
        #region AldeLin.ICustomToolbar Members

		/// <summary>
		/// Intentionally empty; there is nothing to close for this toolbar.
		/// </summary>
		public void CloseToolbarIfOpened()
        {
        }

        public void SetToolbarItemImage(String id, String imageNameOrPath)
        {
            Resco.UIElements.UIButton button = FindToolbarButton(id);
            if (button != null)
            {
                // Only the foreground Image is replaced, even for buttons built in image-only
                // mode; an unknown id is ignored.
                button.Image = ImageHelper.LoadImage(imageNameOrPath);
            }
        }

        public void SetToolbarItemText(String id, String text)
        {
            Resco.UIElements.UIButton button = FindToolbarButton(id);
            if (button != null)
            {
                button.Text = text;
            }
        }

        public MNRect GetToolbarItemRect(String id)
        {
            UIButton button = FindToolbarButton(id);
            // For an unknown id the button is null and the rectangle starts at the panel's X.
            return this.GetToolbarButtonRect(button);
        }

        protected virtual MNRect GetToolbarButtonRect(UIButton button)
        {
            Point parentLocation = this._ToolbarPanel.Location;
            // X is the panel offset plus the button's X; Y is the control's top; width is screen
            // width divided by the column cap; height is the fixed 45.
            return new MNRect(parentLocation.X + (button != null ? button.Bounds.X : 0),
                this.Location.Y,
                Screen.PrimaryScreen.Bounds.Width / this.MaximumItemPerRow,
                TOOLBAR_ITEM_HEIGHT);
        }

        private UIButton FindToolbarButton(String id)
        {
            // Linear search returning the first child whose tagged item id matches; the cast
            // relies on every child being a button created by CreateToolbarButton.
            for (int i = 0; i < this._ToolbarGrid.Children.Count; ++i)
            {
                UIButton button = (UIButton)this._ToolbarGrid.Children[i];
                if (((MNMenuItem)button.Tag).Id != id)
                {
                    continue;
                }
                return button;
            }
            return null;
        }
        #endregion

        #region AldeLin.IColorable Members

        private void ApplyColors()
        {
            this._ToolbarPanel.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
        }

        #endregion

        public void Destroy()
        {
            // Clears the click delegate and closes any open modal menu.
            this._ToolBarClicked = null;
            this.ClearBottomContextMenu();
        }

        #region Designer generated Code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        /// <summary>
        /// The uniform grid that holds the buttons, hosted inside _ToolbarPanel.
        /// </summary>
        private UIUniformGrid _ToolbarGrid;
        private UIElementPanelControl _ToolbarPanel;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the base class disposes child
            // controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._ToolbarPanel = new UIElementPanelControl();
            this._ToolbarGrid = new UIUniformGrid();
            this._ToolbarPanel.SuspendElementLayout();
            this.SuspendLayout();
            // 
            // _ToolbarPanel
            // 
            this._ToolbarPanel.Children.Add(this._ToolbarGrid);
            this._ToolbarPanel.Dock = DockStyle.Fill;
            this._ToolbarPanel.Name = "_ToolbarPanel";
            this._ToolbarPanel.Size = new Size(238, TOOLBAR_ITEM_HEIGHT);
            this._ToolbarPanel.TabIndex = 0;
            // 
            // toolbar
            // 
            this._ToolbarGrid.BorderColor = Color.Transparent;
            this._ToolbarGrid.Columns = 4;
            this._ToolbarGrid.Layout = new ElementLayout(HAlignment.Stretch, VAlignment.Center, 0, 0, 0, 0, 238, TOOLBAR_ITEM_HEIGHT);
            this._ToolbarGrid.Name = "_ToolbarGrid";
            this._ToolbarGrid.Rows = 1;
            // 
            // CustomToolbar
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.FromArgb(225, 242, 251);
            this.Controls.Add(this._ToolbarPanel);
            this.Name = "CustomToolbar";
            this.Size = new Size(238, TOOLBAR_ITEM_HEIGHT);
            this._ToolbarPanel.ResumeElementLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
