using System;
using System.Data;
using System.Windows.Forms;

namespace AldeLin
{
    public class ResourceHandler
    {
        private ContainerControl _Form;

        /// <summary>
        /// Constructor for the form resorce handler. Takes the form containing the controls to process as parameter
        /// </summary>
        /// <param name="form">Form that will be processed</param>
        public ResourceHandler(ContainerControl form)
        {
            _Form = form;            
        }

        /// <summary>
        /// This iterates all controls and resource tabs in the current form to apply the translations based on the tag-attribute
        /// </summary>
        public void ApplyResources()
        {
            // Only direct children of the form are walked here; deeper nesting is reached only
            // through the container cases below and the grid recursion in the element overload.
            foreach (Control myControl in _Form.Controls)
            {
                SetTextByTag(myControl); // process all controls recursively for Tag values

                if (myControl is Resco.Controls.CommonControls.TabControl)
                {
                    foreach (Resco.Controls.CommonControls.TabPage oTabpage
                        in ((Resco.Controls.CommonControls.TabControl)myControl).TabPages)
                    {
                        // A tab page without a tag, or whose tag has no resource entry, keeps
                        // its designer text.
                        string strTab = oTabpage.Tag == null ? null :
                            AldeLin.Resources.Strings.Strings.ResourceManager.GetString(oTabpage.Tag.ToString());
                        if (strTab != null)
                            oTabpage.TabItem.Text = strTab;

                        // if Tab Page has embedded panel (usually 0)
                        if (oTabpage.Controls.Count > 0)
                        {
                            // Only the first child of a tab page is checked, and only when it is
                            // an element panel; any other controls on the page stay untranslated.
                            var panel = oTabpage.Controls[0] as Resco.UIElements.Controls.UIElementPanelControl;
                            if (panel != null)
                                // iterate panel elements which need translation
                                foreach (Resco.UIElements.UIElement oControl in panel.Children)
                                {
                                    this.SetTextByTag(oControl);
                                }
                        }
                    }
                }

                if (myControl is Resco.UIElements.Controls.UIElementPanelControl)
                    foreach (Resco.UIElements.UIElement oUIControl
                        in ((Resco.UIElements.Controls.UIElementPanelControl)myControl).Children)
                    {
                        if (oUIControl is Resco.UIElements.UIPanel)
                        {
                            // Only one level of panel nesting is walked; a panel inside this panel
                            // is passed to the element overload, which translates only labels,
                            // buttons and uniform grids.
                            var oChildren = ((Resco.UIElements.UIPanel)oUIControl).Children;

                            foreach (Resco.UIElements.UIElement oPanelControl in oChildren)
                            {
                                this.SetTextByTag(oPanelControl);
                            }
                        }
                        
                        // The panel itself is passed too, so a tagged panel is looked up, but
                        // nothing is set because it is neither label nor button.
                        this.SetTextByTag(oUIControl);
                    }

                if (myControl is Resco.Controls.CommonControls.TouchPanel)
                    foreach (Control oTouch
                        in ((Resco.Controls.CommonControls.TouchPanel)myControl).Controls)
                        SetTextByTag(oTouch);

                if (myControl is Resco.Controls.CommonControls.TouchContainer)
                    foreach (var oControl in ((Resco.Controls.CommonControls.TouchContainer)myControl).Controls)
                    {
                        // Touch container children that are not element panels are skipped, so
                        // plain labels placed directly in it keep their text.
                        if (oControl is Resco.UIElements.Controls.UIElementPanelControl)
                        {
                            foreach (Resco.UIElements.UIElement oUIControl in
                                ((Resco.UIElements.Controls.UIElementPanelControl)oControl).Children)
                            {
                                this.SetTextByTag(oUIControl);
                            }
                        }
                    }
            }
        }

        //iterate all winforms components and set tag value if not empty
        private bool SetTextByTag(Control control)
        {
            
            object tag = control.Tag;
            if (tag != null)
            {
                // The tag's string form is the resource key. A key with no entry or an empty value
                // returns false and leaves the existing text unchanged.
                string strValue =
                    AldeLin.Resources.Strings.Strings.ResourceManager.GetString(tag.ToString());
                if (string.IsNullOrEmpty(strValue))
                    return false;
                // Resource strings store line breaks as the two characters backslash and n; this
                // turns them into real newlines.
                strValue = strValue.Replace("\\n", "\n");
                // Only these three control types get text; a tagged text box or combo box is
                // looked up but ignored.
                if (control is Label)
                {
                    control.Text = strValue;
                    return true;
                }
                if (control is Button)
                {
                    control.Text = strValue;
                    return true;
                }
                if (control is CheckBox)
                {
                    control.Text = strValue;
                    return true;
                }
            }

            return false;
        }

        //iterate all resco components from Windows controls menu and set tag value if not empty
        private bool SetTextByTag(Resco.UIElements.UIElement item)
        {
            //if ist uniform grid, then iterate all children
            if (item is Resco.UIElements.UIUniformGrid) // is not a leaf element
                foreach (Resco.UIElements.UIElement item2 in ((Resco.UIElements.UIUniformGrid)item).Children)
                {
                    this.SetTextByTag(item2);
                }

            object tag = item.Tag;
            if (tag != null)
            {
                string strValue = (AldeLin.Resources.Strings.Strings.ResourceManager.GetString(tag.ToString()));
                if (string.IsNullOrEmpty(strValue))
                    return false;
                // Unlike the control overload, carriage returns also become newlines, so CR LF
                // ends up as two newlines.
                strValue = strValue.Replace("\\n", "\n").Replace("\r", "\n");
                if (item is Resco.UIElements.UILabel)
                {
                    ((Resco.UIElements.UIControl)(Resco.UIElements.UILabel)item).Text = strValue;
                    return true;
                }
                if (item is Resco.UIElements.UIButton)
                {
                    ((Resco.UIElements.UIControl)(Resco.UIElements.UIButton)item).Text = strValue;
                    return true;
                }
            }

            return false;
        }
    }
}
