using System;
using AldeLin.Settings;
using AldeLin.Shortcut;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using Resco.Controls.OutlookControls;
using AldeLin.Barcode;
using System.Linq;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using AldeLin.Common.ViewModelController;
using Resco.UIElements;
using Resco.UIElements.Controls;

namespace AldeLin.Utils.Modal
{
    /// <summary>
    /// Shows each dialog as a separate Windows Forms window, routes hardware keys to the dialog's
    /// view and buttons, and keeps the newest dialog in front.
    /// </summary>
    public class ModalDialogHandler : ModalDialogHandlerBase
    {
        // Subscribe to the LoginForm Activated event to handle scenarios where ModalDialogs may have been
        // opened up before the application is in the foreground. By doing this we can guarantee that all
        // ModalDialogs are brought to front independently of how they are displayed.
        public ModalDialogHandler(Form loginForm)
        {
            loginForm.Activated += OnActivated;
        }

        protected override ICloseableDialog PresentModalDialog(DialogInfo dialogInfo, ModalDialogSize modalDialogSize, ModalDialogStyle modalDialogStyle, bool isMessageBox, AldeLin.Style.FontStyle titleFontStyle)
        {
            // OnDialogClosed runs when the form closes and removes its entry from _Dialogs, so the
            // form must be stored in OtherInfo before it can close.
            var modalDialog = CreateForm(dialogInfo.Title, dialogInfo.Controller.View, dialogInfo.Buttons, modalDialogSize, OnDialogClosed);
            dialogInfo.ButtonAction = (button, rect) =>
                                          {
                                              modalDialog.OnButtonClicked(button);
                                          };

            // OnDialogClosed and OnActivated find a dialog's form through OtherInfo, so it is set
            // before Show.
            GetInfo(dialogInfo.Controller).OtherInfo = modalDialog;
            modalDialog.Activated += OnActivated;
            modalDialog.Show();
            SetIsModalDialogShowing(dialogInfo.Owner);
            return modalDialog;
        }

        /// <summary>
        /// Returns null when no dialog entry has this controller.
        /// </summary>
        private DialogInfo GetInfo(ControllerBase controller)
        {
            return _Dialogs.FirstOrDefault(di => di.Controller == controller);
        }

        /// <summary>
        /// Searches direct children first, then recurses depth-first, so a shallow focused control
        /// wins over a deeper one; returns null when nothing is focused.
        /// </summary>
        public static Control FindFocusedControl(Control container)
        {
            foreach (Control child in container.Controls)
            {
                if (child.Focused)
                    return child;
            }

            foreach (Control child in container.Controls)
            {
                var focused = FindFocusedControl(child);
                if (focused != null)
                    return focused;
            }

            return null;
        }

        /// <summary>
        /// Keys that no one handled are swallowed unless a text box has focus, so typing still
        /// reaches text input.
        /// </summary>
        private static bool IsTextBoxInFocus(Form form)
        {
            var focused = FindFocusedControl(form);
            if (focused is TextBox || focused is UITextBoxControl)
                return true;

            // Focus inside a UIElements panel sits on the panel control itself, so its child
            // elements are checked for a focused UITextBox.
            var panel = focused as UIElementPanelControl;
            if (panel != null)
            {
                foreach (UIElement element in panel.Children)
                {
                    if (element is UITextBox && element.Focused)
                        return true;
                }
            }

            return false;
        }

        public static ModalDialogForm CreateForm(string title, IViewBase vm, System.Collections.Generic.IList<ModalDialogButton> buttons, ModalDialogSize modalDialogSize, Action<Form, ModalDialogButton, System.Collections.Generic.IList<ModalDialogButton>> closed)
        {
            var form = new ModalDialogForm(closed);
            form.KeyPreview = true;
            form.KeyDown += OnKeyDown;
            form.KeyUp += OnKeyUp;
            form.KeyPress += OnKeyPressed;
            
            form.Init(title, buttons, vm);
            // At the screen's top left and borderless, as the device's shell shows each form (not cascaded, and
            // with no caption taking its height off the client).
            form.StartPosition = FormStartPosition.Manual;
            form.FormBorderStyle = FormBorderStyle.None;

            // On generic Windows CE devices the dialog fills the screen with no border.
            if (SystemSettings.Platform == WinCEPlatform.WinCEGeneric)
            {
                form.WindowState = FormWindowState.Maximized;
                form.FormBorderStyle = FormBorderStyle.None;
            }

            return form;
        }

        /// <summary>
        /// Walks _Dialogs from the newest entry down. Entries above the closed form are closed
        /// first, and each close re-enters this method for its own form, so after the walk only
        /// entries below the closed form remain.
        /// </summary>
        private void OnDialogClosed(Form form, ModalDialogButton closeButton, System.Collections.Generic.IList<ModalDialogButton> buttons)
        {
            // If this dialog is on top, other dialogs below will just update when the current dialog is closed. 
            // If not, it means that the dialog that was closed was on its way of being closed when some parent dialog closed.
            for (int i = _Dialogs.Count - 1; i >= 0; i--)
            {
                var info = _Dialogs[i];
                if (info.OtherInfo == form) // if this dialog is equal to the dialog we are about to close, close it!
                {
                    // The order matters here: the button's action and the closed callback run
                    // while the view still holds what the user entered (Apply reads it), then
                    // the view is destroyed, and only then is the entry removed and the form
                    // disposed.
                    var view = info.Controller.View;
                    ResetIsModalDialogShowing(info.Owner);

                    if(closeButton != null && closeButton.Action != null) // The user may have clicked on a button ...
                        closeButton.Action(null);

                    if(info.ClosedCallback != null)
                        info.ClosedCallback(closeButton != null);
                    // A page's view is destroyed by its controller when the page closes.
                    if (!info.IsPage)
                        view.Destroy();
                    foreach (var button in buttons)
                    {
                        button.Destroy();
                    }
                    _Dialogs.Remove(info);

                    // Clean the handlers up
                    form.Activated -= OnActivated;
                    form.KeyDown -= OnKeyDown;
                    form.KeyUp -= OnKeyUp;
                    form.KeyPress -= OnKeyPressed;
                    form.Dispose();

                    // Dialogs below the closed one are left open.
                    return;
                }
                else
                {
                    Trace.LogInfo("Dialog closed bacause parent closed - {0}", info.Title);
                    ((IModalDialog)info.OtherInfo).CloseDialog(); // close next dialog since we know that we are replacing this dialog.
                }
            }
        }

        public override void ShowHideGroupView(bool show)
        {
            // not used
        }

        public override void ReShow() {/*not used*/}

        public override void Resize() {/*not used*/}

        private static void OnKeyDown(object sender, KeyEventArgs e)
        {
            Trace.LogDebug("ModalDialogHandler::OnKeyDown " + e.KeyValue);

            // The sender is always a ModalDialogForm, because CreateForm is the only place these
            // handlers are attached.
            var form = (ModalDialogForm)sender;
            var view = GetViewFromForm(form);
            bool handled = view.HandleKeyEvent(new MNKeyEventData(MNKeyEventType.KeyDown, (int)e.KeyData, MNPlatform.Inst.GetNow()));
            // Any key is marked handled unless a text box needs it; otherwise it would go on to
            // the controls underneath.
            if(handled)
            {
                e.Handled = true;
            }
            else if(!IsTextBoxInFocus(form))
            {
                e.Handled = true;
            }
        }

        private static void OnKeyUp(object sender, KeyEventArgs e)
        {
            Trace.LogDebug("ModalDialogHandler::OnKeyUp " + e.KeyValue);

            var form = (ModalDialogForm)sender;
            var view = GetViewFromForm(form);
            
            // On CHD devices, Shift key-up is ignored while a ButtonPressForm is shown.
            if (view is ButtonPressForm && BarcodeDeviceIdentifier.IsCHDDevice() && e.KeyData == System.Windows.Forms.Keys.ShiftKey)
                return;

            // Keys are ignored until the view is ready, so a key released while it is still
            // loading does not trigger a button.
            if(!view.IsUIReady) return;

            bool handled = view.HandleKeyEvent(new MNKeyEventData(MNKeyEventType.KeyUp, (int)e.KeyData, MNPlatform.Inst.GetNow()));
            if(!handled)
            {
                var button = GetControlButton(form, (int)e.KeyData);
                if(button != null)
                {
                    form.OnButtonClicked(button);
                    handled = true;
                }
                // A key bound to both a button and the scan shortcut triggers both.
                if (IsStartScanButton((int)e.KeyData))
                {
                    StartDeviceScan();
                }
            }
            if(handled)
            {
                e.Handled = true;
            }
            else if(!IsTextBoxInFocus(form))
            {
                e.Handled = true;
            }
        }

        private static void StartDeviceScan()
        {
            if (BarcodeManager.IsDeviceSpecificMode)
                BarcodeManager.DeviceReaderInstance.StartDeviceScan();
        }

        private static void OnKeyPressed(object sender, KeyPressEventArgs e)
        {
            Trace.LogDebug("ModalDialogHandler::OnKeyPressed " + e.KeyChar);

            var form = (ModalDialogForm)sender;
            var view = GetViewFromForm(form);
            var handled = view.HandleKeyEvent(new MNKeyEventData(MNKeyEventType.KeyPress, e.KeyChar, MNPlatform.Inst.GetNow()));
            if(handled)
            {
                e.Handled = true;
            }
            else
            {
                // KeyPress only swallows button and scan keys; the action itself fires on KeyUp,
                // so the key is not handled twice. The character is upper-cased before the lookup.
                var button = GetControlButton(form, char.ToUpper(e.KeyChar));
                if (button != null || IsStartScanButton(e.KeyChar))
                {
                    e.Handled = true;
                    return;
                }

                if(!IsTextBoxInFocus(form))
                    e.Handled = true;
            }
        }

        /// <summary>
        /// This depends on the form's layout: the view must be the first child of the form's first
        /// control.
        /// </summary>
        private static IViewBase GetViewFromForm(Form form)
        {
            return (IViewBase)form.Controls[0].Controls[0];
        }

        /// <summary>
        /// Returns false when there is no session yet or the key has no global shortcut.
        /// </summary>
        private static bool IsStartScanButton(int key)
        {
            GlobalShortcut? shortcut = null;
            if (AldeLin.SessionManager.Instance != null)
                shortcut = AldeLin.SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);
            if (shortcut == null)
                return false;
            return shortcut.Value == GlobalShortcut.StartScan;
        }

        /// <summary>
        /// OK and Cancel shortcuts each match several button types; the first matching button in the
        /// list wins.
        /// </summary>
        private static ModalDialogButton GetControlButton(ModalDialogForm form, int key)
        {
            if (form.Buttons == null)
                return null;
            GlobalShortcut? shortcut = null;
            if (AldeLin.SessionManager.Instance != null)
                shortcut = AldeLin.SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);
            if (shortcut == null)
                return null;
            if (shortcut.Value == GlobalShortcut.Ok)
            {
                return form.Buttons.FirstOrDefault(b => b.Type == ModalDialogButtonType.OK || b.Type == ModalDialogButtonType.Yes);
            }
            if (shortcut.Value == GlobalShortcut.Cancel)
            {
                return form.Buttons.FirstOrDefault(b => b.Type == ModalDialogButtonType.Cancel || b.Type == ModalDialogButtonType.Close || b.Type == ModalDialogButtonType.No);
            }
            return null;
        }

        /// <summary>
        /// Whenever any form is activated, the newest dialog is brought in front of it, unless it
        /// is already the form being activated.
        /// </summary>
        private void OnActivated(object sender, EventArgs e)
        {
            if(_Dialogs.Count == 0)
                return;

            if(_Dialogs.Last().OtherInfo == null)
                return;

            var form = (Form)_Dialogs.Last().OtherInfo;

            if(form != sender)
                form.BeginInvoke(new Action<Form>(BringFormToFront), form);
        }

        private void BringFormToFront(Form form)
        {
            try
            {
                form.BringToFront();
            }
            catch(Exception ex)
            {
                Trace.LogError(ex);
            }
        }
    }
}
