/*
 * Shows modal dialogs as popups through PopupHelper and keeps _ModalDialogs as a stack whose last
 * entry is the topmost dialog. PresentModalDialog wires each dialog's button handler and Closed
 * handler. Whichever path closes a dialog, it is popped, the owner's showing flag is reset and the
 * dialog below is marked topmost again. CloseTopMostDialog and HandleKeyEvent act on the last
 * dialog in the stack.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Java.Lang;
using AldeLin.Barcode;
using AldeLin.Common.ViewModelController;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Exception = System.Exception;

namespace AldeLin.And.Native.Utils.Modal
{
    public class ModalDialogHandler : ModalDialogHandlerBase
    {
        public override void ReShow()
        {
        }

        public override void Resize()
        {
        }

        public override void ShowHideGroupView(bool show)
        {
        }

        /// <summary>
        /// Popups in the order they were shown; the last one is topmost and receives key events.
        /// </summary>
        List<ModalDialog> _ModalDialogs = new List<ModalDialog>();

        protected override ICloseableDialog PresentModalDialog(DialogInfo dialogInfo, ModalDialogSize modalDialogSize, ModalDialogStyle modalDialogStyle, bool isMessageBox, AldeLin.Style.FontStyle titleFontStyle)
        {

            // While PopupHelper is reinitialising, no dialog is shown and null is returned.
            if (PopupHelper.Instance.ReIniting)
            {
                return null;
            }


            Trace.LogError($"PresentModalDialog, count:{PopupHelper.Instance.PopupStack.Count}");
            ModalViewModel modalVM = null;

            // closedByDialogButton tells the Closed handler that the button path already popped
            // the stack. buttonPressed blocks a second press while one is still being handled.
            bool closedByDialogButton = false;
            bool buttonPressed = false;
            dialogInfo.ButtonAction = async (button, rect) =>
            {
                if (buttonPressed)
                    return;
                
                Trace.LogInfo("[::] Modal dialog button pressed: \"{0}\"", button.Text ?? button.Type.ToString());
                try
                {
                    buttonPressed = true;
                    if (dialogInfo.IsCloseCalled)
                        return;

                    // While camera barcoding is in progress, every button except the hamburger
                    // round button is ignored.
                    if (!(button is ModalDialogButtonRound round) || (round.Type != ModalDialogButtonType.Hamburger))
                    {
                        if (BarcodeManager.IsCameraBarcodingInProgress)
                            return;
                    }

                    // A NoCloseAction that returns false keeps the dialog open and skips the
                    // button's Action.
                    if (button.NoCloseAction != null && !button.NoCloseAction(rect))
                    {
                        return;
                    }

                    closedByDialogButton = true;
                    dialogInfo.IsCloseCalled = true;
                    ResetIsModalDialogShowing(dialogInfo.Owner);

                    // The pressed dialog is taken to be the topmost one. It is popped, and the one
                    // below regains topmost state before the button action runs and the popup is
                    // hidden.
                    var m = _ModalDialogs.Last();
                    _ModalDialogs.Remove(m);

                    if (_ModalDialogs.Count > 0)
                    {
                        ((ModalViewModel)_ModalDialogs.Last().BindingContext).IsTopMost = true;
                    }

                    button.Action?.Invoke(rect);
                    await HidePopup(m);
                }
                finally
                {
                    buttonPressed = false;
                }
            };

            modalVM = new ModalViewModel(dialogInfo.Owner == null,
                dialogInfo.Title, (MNViewModelBase)dialogInfo.Controller.View, dialogInfo.Buttons,
                (btn) => { dialogInfo.ButtonAction(btn, null); },
                modalDialogSize,
                modalDialogSize == ModalDialogSize.FullScreen ? 20000 : -1,
                modalDialogSize == ModalDialogSize.FullScreen ? 20000 : -1,
                titleFontStyle,
                dialogInfo.IsTitleBarVisible,
                dialogInfo.IsButtonBarVisible,
                dialogInfo.BackgroundColor,
                (dialogInfo.TitleIconPath),
                isMessageBox);

            var popup = new ModalDialog(modalVM);

            Action closedEventHandler = null;
            closedEventHandler = () =>
            {
                // Unsubscribes itself and destroys the view model. The stack cleanup below runs
                // only when the dialog was closed by something other than its buttons, and the
                // callback is told which case happened.
                popup.Closed -= closedEventHandler;
                modalVM.Destroy();
                if (!closedByDialogButton)
                {
                    ResetIsModalDialogShowing(dialogInfo.Owner);
                    _ModalDialogs.Remove(_ModalDialogs.Last());

                    if (_ModalDialogs.Count > 0 && _ModalDialogs.Last().Content != null)
                    {
                        ((ModalViewModel)_ModalDialogs.Last().BindingContext).IsTopMost = true;
                    }
                }
                dialogInfo.ClosedCallback?.Invoke(closedByDialogButton);
            };
            popup.Closed += closedEventHandler;

            ShowPopup(popup);

            // The previous topmost dialog is demoted before the new popup is pushed, so only the
            // new one stays marked topmost.
            if (_ModalDialogs.Count > 0)
            {
                ((ModalViewModel)_ModalDialogs.Last().BindingContext).IsTopMost = false;
            }
            popup.Title = dialogInfo.Title;

            _ModalDialogs.Add(popup);


            SetIsModalDialogShowing(dialogInfo.Owner);
            return popup;

        }


        private void ShowPopup(ModalDialog popup)
        {
            {
                PopupHelper.Instance.Add(popup, true);
                Trace.LogError($"ShowPopup, add new, :{PopupHelper.Instance.PopupStack.Count}");
            }
        }

        private async Task HidePopup(ModalDialog popup)
        {
            // Removal runs on the main thread and is awaited, so the button handler finishes only
            // after the popup is gone.
            await MessageBoxHelper.RunOnMainThreadAsync(async () =>
            {
                await PopupHelper.Instance.Remove(popup);
            });
        }

        public bool CloseTopMostDialog(bool withAccept)
        {
            // A top dialog whose only button is Close, Other or Hamburger is closed by simulating
            // a click on that button, which takes the usual button path. Otherwise the base
            // overload closes it by its controller, and false is returned when no dialog exists.
            if (_Dialogs.Count > 0)
            {
                if (_Dialogs.Last().Buttons.Count == 1)
                {
                    if (_Dialogs.Last().Buttons[0].Type == ModalDialogButtonType.Close ||
                        _Dialogs.Last().Buttons[0].Type == ModalDialogButtonType.Other ||
                        _Dialogs.Last().Buttons[0].Type == ModalDialogButtonType.Hamburger)
                    {
                        _ModalDialogs.Last().ClickOnSingletButton();
                        return true;
                    }
                }
            }

            return (_Dialogs.Count > 0) && CloseTopMostDialog(_Dialogs.Last().Controller, withAccept);
        }


        #region Event Handling
        internal bool HandleKeyEvent(MNKeyEventData data)
        {
            // At least one dialog must be shown, since Last throws on an empty list.
            return _ModalDialogs.Last().HandleKeyEvent(data);
        }




        #endregion

    }
}
