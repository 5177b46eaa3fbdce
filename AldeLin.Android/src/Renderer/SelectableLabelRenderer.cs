using System;
using Android.Content;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AldeLin.Renderer;

namespace AldeLin.Renderer
{
    /// <summary>
    /// An editor that shows its text read-only but still lets the user select it and copy.
    /// </summary>
    public class SelectableLabelRenderer : CustomEditorRenderer
    {
        private class ReadonlyInputFilter : Java.Lang.Object, Android.Text.IInputFilter
        {
            /// <summary>
            /// Returning the replaced range of dest cancels every edit, while leaving selection
            /// alone.
            /// </summary>
            public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, Android.Text.ISpanned dest, int dstart, int dend)
            {
                // Source is what the user is attempting to change the field to.
                // Dest is the current, unchanged string.

                // Returning null means "allow whatever edit is occurring to progress unchanged"
                // Returning "" means "disallow the attempted modification"

                // Since a selectable label is readonly, I only want to return the current value, 
                // nullifying any attempts to change its contents. 
                // Note that we need to nullify ALL changes, so I just grab the current characters in the string
                // of the label and return it as the result. In this way, we allow any SELECTION attempts
                // to progress while not allowing any modifications.
                return new Java.Lang.String(dest.SubSequence(dstart, dend));
            }
        }

        /// <summary>
        /// This class allows us to modify the default behavior of copy/paste 
        /// menus when someone invokes it on this label. It's a bit hacky,
        /// but works fine for our purpose. 
        /// </summary>
        private class CustomInsertionActionModeCallback : Java.Lang.Object, ActionMode.ICallback
        {
            /// <summary>
            /// Returning false stops the insertion (paste) menu from appearing.
            /// </summary>
            public bool OnCreateActionMode(ActionMode mode, IMenu menu)
            {
                return false;
            }

            public bool OnActionItemClicked(ActionMode m, IMenuItem i)
            {
                return false;
            }

            public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
            {
                return true;
            }

            public void OnDestroyActionMode(ActionMode mode)
            {

            }
        }

        private class CustomSelectionActionModeCallback : Java.Lang.Object, ActionMode.ICallback
        {
            /// <summary>
            /// Android's built-in id for the copy menu item.
            /// </summary>
            const int CopyId = 16908321;

            public bool OnActionItemClicked(ActionMode m, IMenuItem i)
            {
                return (false);
            }

            public bool OnCreateActionMode(ActionMode mode, IMenu menu)
            {
                return true;
            }

            public void OnDestroyActionMode(ActionMode mode)
            {

            }

            public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
            {
                try
                {
                    // Keeps only the Copy entry and its system title; if there is no copy item
                    // FindItem returns null and the menu is left as it was.
                    var selectAll = menu.FindItem(CopyId).TitleFormatted;
                    menu.Clear();
                    menu.Add(0, CopyId, 0, selectAll);
                }
                catch {}
               
                return true;
            }
        }

        public SelectableLabelRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (Control == null) return;

            // Disable soft keyboard. There's surely a better, more supported way to handle this, but this works.
            Control.ShowSoftInputOnFocus = false;

            // Enable Selection capabilities
            Control.SetTextIsSelectable(true);
			// e.NewElement is null when the renderer is detached, so the catch also covers that
			// case.
			try 
			{
                // Hidden labels get no filter or menu callbacks.
                if (e.NewElement.IsVisible)
                {
                    Control.SetFilters(new Android.Text.IInputFilter[] { new ReadonlyInputFilter() });

                    Control.CustomSelectionActionModeCallback = new CustomSelectionActionModeCallback();
                    Control.CustomInsertionActionModeCallback = new CustomInsertionActionModeCallback();
                }
			} catch {}
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName && Control != null && Element != null && Element.IsVisible)
            {
                Control.SetFilters(new Android.Text.IInputFilter[] { new ReadonlyInputFilter() });

                Control.CustomSelectionActionModeCallback = new CustomSelectionActionModeCallback();
                Control.CustomInsertionActionModeCallback = new CustomInsertionActionModeCallback();
            }
        }
    }
}
