/*
 * Keeps the stack of open modal dialogs and opens, closes and queries those dialogs on behalf of a
 * platform subclass. The ShowModalDialog overloads fill in defaults and end in the full overload.
 * That overload refuses duplicates and dialogs opened while a message box is up, routes barcode
 * input to the new controller, and wraps the caller's close callback. It then pushes a DialogInfo
 * onto _Dialogs and lets the subclass present it. _Dialogs is ordered oldest first, so its last
 * entry is the top-most dialog, which the close and reset helpers check. When a dialog closes, the
 * wrapped callback restores barcode input and DestroyDialog removes the entry. _Owners is a
 * separate owner list that subclasses fill through SetIsModalDialogShowing and
 * ResetIsModalDialogShowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Pages;
using AldeLin.State;
using AldeLin.ViewModelController;

namespace AldeLin.Utils.Modal
{
    public abstract class ModalDialogHandlerBase
    {
        /// <summary>
        /// Set through the write-only property; it receives barcode input when the last dialog
        /// closes and its owner is not a listener.
        /// </summary>
        private PagesController _PagesController;

        /// <summary>
        /// Owners counted as showing a dialog; a null owner is stored as _NullOwner, so no entry is
        /// null.
        /// </summary>
        private List<object> _Owners = new List<object>();
        /// <summary>
        /// Sentinel for a null owner, so IsAlreadyShowing can call Equals on every entry without a
        /// null check.
        /// </summary>
        private object _NullOwner = new object();

        /// <summary>
        /// Ordered by opening time, so index Count - 1 is the top-most dialog.
        /// </summary>
        protected List<DialogInfo> _Dialogs = new List<DialogInfo>();

        private object _Lock = new object();

        /// <summary>
        /// The subclass draws the dialog; the handle it returns is what ShowModalDialog returns to
        /// callers.
        /// </summary>
        protected abstract ICloseableDialog PresentModalDialog(DialogInfo dialogInfo, ModalDialogSize modalDialogSize,
            ModalDialogStyle modalDialogStyle, bool isMessageBox,
            AldeLin.Style.FontStyle titleFontStyle);

        public abstract void ShowHideGroupView(bool show);

        public abstract void ReShow();

        public abstract void Resize();

        public PagesController PagesController
        {
            set { _PagesController = value; }
        }

        /// <summary>
        /// A page opens full screen with the basic style and no title, buttons or callback; isPage
        /// keeps its controller alive when it closes (see DestroyDialog).
        /// </summary>
        public void ShowPage(object owner, AldeLin.ViewModelController.ControllerBase controller)
        {
            ShowModalDialog(owner, null, controller, null, ModalDialogSize.FullScreen, ModalDialogStyle.Basic, null, false,
                true, false);
        }

        /// <summary>
        /// The shorter forms open a normal-sized, blue dialog with no owner and no close callback
        /// unless given.
        /// </summary>
        public ICloseableDialog ShowModalDialog(string title, ControllerBase controller, List<ModalDialogButton> buttons)
        {
            return ShowModalDialog(title, controller, buttons, ModalDialogSize.Normal);
        }

        public ICloseableDialog ShowModalDialog(string title, ControllerBase controller, List<ModalDialogButton> buttons, ModalDialogSize modalDialogSize)
        {
            return ShowModalDialog(null, title, controller, buttons, modalDialogSize);
        }

        public ICloseableDialog ShowModalDialog(object owner, string title, ControllerBase controller, List<ModalDialogButton> buttons, ModalDialogSize modalDialogSize)
        {
            return ShowModalDialog(owner, title, controller, buttons, modalDialogSize, ModalDialogStyle.AldeLinBlue);
        }

        public ICloseableDialog ShowModalDialog(object owner, string title, ControllerBase controller, List<ModalDialogButton> buttons, ModalDialogSize modalDialogSize, ModalDialogStyle modalDialogStyle)
        {
            return ShowModalDialog(owner, title, controller, buttons, modalDialogSize, modalDialogStyle, null);
        }

        public ICloseableDialog ShowModalDialog(object owner, string title, ControllerBase controller, List<ModalDialogButton> buttons, ModalDialogSize modalDialogSize, ModalDialogStyle modalDialogStyle, Action<bool> closedCallback)
        {
            return ShowModalDialog(owner, title, controller, buttons, modalDialogSize, modalDialogStyle, closedCallback, false);
        }

        public ICloseableDialog ShowModalDialog(string title, ControllerBase controller,
            System.Collections.Generic.List<ModalDialogButton> buttons, ModalDialogSize modalDialogSize,
            ModalDialogStyle modalDialogStyle, Action<bool> closedCallback, bool isMessageBox)
        {
            return ShowModalDialog(null, title, controller, buttons, modalDialogSize, modalDialogStyle, closedCallback, isMessageBox);
        }

        /// <summary>
        /// A lock view skips both refusal checks, so it opens even over other dialogs; its empty
        /// button list gives it no accept, cancel or reset button.
        /// </summary>
        public ICloseableDialog ShowLockView(ControllerBase controller, Action<bool> closedCallback)
        {
            return ShowModalDialog(null, "PIN-Password", controller, new List<ModalDialogButton>(), ModalDialogSize.FullScreen, ModalDialogStyle.Basic, closedCallback, false, false, true);
        }

        public ICloseableDialog ShowModalDialog(object owner, string title, ControllerBase controller, List<ModalDialogButton> buttons, ModalDialogSize modalDialogSize, ModalDialogStyle modalDialogStyle, Action<bool> closedCallback, bool isMessageBox )
        {
            return ShowModalDialog(owner, title, controller, buttons, modalDialogSize, modalDialogStyle, closedCallback,
                isMessageBox, false, false);
        }

        public ICloseableDialog ShowModalDialog(object owner, string title,
            AldeLin.ViewModelController.ControllerBase controller,
            System.Collections.Generic.List<ModalDialogButton> buttons, ModalDialogSize modalDialogSize,
            ModalDialogStyle modalDialogStyle, Action<bool> closedCallback, bool isMessageBox, bool isPage, bool isLockView )
        {
            // Message boxes and lock views may stack; any other dialog returns null when its
            // owner, or the null-owner sentinel, is already in _Owners.
            if (!isLockView)
            {
                if (!isMessageBox)
                {
                    if (IsAlreadyShowing(owner))
                    {
                        return null;
                    }
                }
            }

            if (!isLockView)
            {
                if (!isMessageBox)
                {
                    // Also refused while the platform message box is displayed, so callers must
                    // handle a null result.
                    if (MNPlatform.Inst.MessageBoxHelper.IsDisplayed)
                    {
                        return null;
                    }
                }
            }

            // Built once and captured by the callback, so the open and close log lines name the
            // same dialog.
            string dialogInfoText = String.Format("Title = {0}, ({1}, {2})",
                (title == null) ? "" : title,
                controller.GetType().Name,
                (controller.View == null) ? "" : controller.View.GetType().Name);
            Trace.LogInfo("[::] ShowModalDialog: {0}", new[] { dialogInfoText });

            // The new dialog takes over barcode input; a controller that is not a listener clears
            // it, so scans do not reach the screen behind.
            if (controller is AldeLin.Barcode.IBarcodeListener)
            {
                AldeLin.Barcode.BarcodeManager.SetBarcodeListener((AldeLin.Barcode.IBarcodeListener)controller);
            }
            else
            {
                AldeLin.Barcode.BarcodeManager.SetBarcodeListener(null);
            }

            // Runs when this dialog closes. Only when this dialog is on top does it hand barcode
            // input back, before removing the dialog, so _Dialogs still holds this dialog as the
            // last entry. That is why the one below it is at Count - 2.
            Action<bool> callback = (addNewRow) =>
            {
                // An empty list also counts as top-most.
                bool isTopMost = _Dialogs.Count == 0 || _Dialogs[_Dialogs.Count - 1].Controller == controller;
                if (isTopMost)
                {
                    AldeLin.Barcode.BarcodeManager.SetBarcodeListener(null);
                }
                // Example: with [A, B] and B closing, Count is 2, so A at index 0 gets barcode
                // input back if it is a listener; otherwise input stays cleared.
                if (isTopMost && _Dialogs.Count > 1)
                {
                    ControllerBase previousController = _Dialogs[_Dialogs.Count - 2].Controller;
                    if (previousController is AldeLin.Barcode.IBarcodeListener)
                    {
                        AldeLin.Barcode.BarcodeManager.SetBarcodeListener(
                            (AldeLin.Barcode.IBarcodeListener)previousController);
                    }
                }
                else if (isTopMost)
                {
                    // When the last dialog closes, its owner gets the input if it is a listener,
                    // or else the pages controller does if one was set.
                    if (owner is AldeLin.Barcode.IBarcodeListener)
                    {
                        AldeLin.Barcode.BarcodeManager.SetBarcodeListener((AldeLin.Barcode.IBarcodeListener)owner);
                    }
                    else if (_PagesController != null)
                    {
                        AldeLin.Barcode.BarcodeManager.SetBarcodeListener(_PagesController);
                    }
                }

                // The caller's callback runs before DestroyDialog, so the controller has not been
                // destroyed yet while the callback runs.
                if (closedCallback != null)
                {
                    closedCallback(addNewRow);
                }

                Trace.LogInfo("[::] Modal dialog closed: {0}", new[] { dialogInfoText });

                DestroyDialog(controller);
            };

            ModalDialogHandlerBase.DialogInfo dialogInfo =
                new ModalDialogHandlerBase.DialogInfo(owner, controller, title, buttons, isPage, callback);

            // Modal controllers report presses by index into Buttons; the lambda reads
            // dialogInfo.Buttons at press time, so the index must be within that list.
            if (controller is IModalControllerBase)
            {
                ((IModalControllerBase)controller).SetModalButtonPressed(
                    (index, mnrect) => { dialogInfo.ButtonAction(dialogInfo.Buttons[index], mnrect); });
            }

            // Added before presenting, so the subclass and the close callback find it as the last
            // entry.
            _Dialogs.Add(dialogInfo);
            return PresentModalDialog(dialogInfo, modalDialogSize, modalDialogStyle, isMessageBox,
                ThemeManager.Instance.TitleFontStyle);
        }

        public virtual void HideModalDialog(AldeLin.ViewModelController.ControllerBase controller)
        {
            DialogInfo dialogInfo = GetInfo(controller);

            if (dialogInfo != null)
            {
                // The first deny button is pressed first, so the dialog closes through its normal
                // cancel path; the view itself is closed afterwards.
                if (dialogInfo.HasCancelButton)
                {
                    dialogInfo.ButtonAction(dialogInfo.GetCancelButton(), null);
                }

                // OtherInfo holds whatever the subclass stored there; it is closed only when it
                // implements ICloseableDialog.
                if (dialogInfo.OtherInfo != null && dialogInfo.OtherInfo is ICloseableDialog)
                {
                    ((ICloseableDialog)dialogInfo.OtherInfo).CloseDialog();
                }
            }
        }

        /// <summary>
        /// Returns the first match, or null when that controller is not in _Dialogs.
        /// </summary>
        private DialogInfo GetInfo(ControllerBase controller)
        {
            return _Dialogs.FirstOrDefault((di) => di.Controller == controller);
        }

        /// <summary>
        /// True only while the null-owner sentinel is in _Owners; entries added with a real owner
        /// do not count.
        /// </summary>
        public bool IsModalDialogShowing
        {
            get
            {
                lock (_Lock)
                {
                    return _Owners.Contains(_NullOwner);
                }
            }
        }

        /// <summary>
        /// Returns a new list in stack order, oldest first; changing it leaves _Dialogs untouched.
        /// </summary>
        public List<ControllerBase> GetShownControllers()
        {
            List<ControllerBase> ret = new List<ControllerBase>();
            for (int i = 0; i < _Dialogs.Count; i++)
            {
                ret.Add(_Dialogs[i].Controller);
            }

            return ret;
        }

        /// <summary>
        /// A null owner is looked up as the sentinel; Equals lets owners with their own equality
        /// match.
        /// </summary>
        public bool IsAlreadyShowing(object owner)
        {
            owner = GetOwner(owner);
            lock (_Lock)
            {
                return _Owners.Any((eachOwner) =>
                {
                    return eachOwner.Equals(owner);
                });
            }
        }

        /// <summary>
        /// Compares exact types, so a subclass of controllerType does not match.
        /// </summary>
        public bool IsAlreadyShowing(Type controllerType)
        {
            lock (_Lock)
            {
                return _Dialogs.Any((di) => di.Controller.GetType() == controllerType);
            }
        }

        /// <summary>
        /// Each call adds one entry and each reset removes one, so duplicates are allowed and the
        /// calls must be paired.
        /// </summary>
        protected void SetIsModalDialogShowing(object owner)
        {
            lock (_Lock)
            {
                _Owners.Add(GetOwner(owner));
            }
        }

        protected void ResetIsModalDialogShowing(object owner)
        {
            lock (_Lock)
            {
                _Owners.Remove(GetOwner(owner));
            }
        }

        private object GetOwner(object owner)
        {
            return (owner == null) ? _NullOwner : owner;
        }

        public void OnOrientationChanged(MNOrientation orientation)
        {
            // Only controllers deriving from PageControllerBase are told about the change.
            foreach (DialogInfo dialogInfo in _Dialogs)
            {
                if (dialogInfo.Controller is PageControllerBase)
                {
                    ((PageControllerBase)dialogInfo.Controller).OnOrientationChanged(orientation);
                }
            }
        }

        /// <summary>
        /// Keys are 1-based stack positions. Dialogs whose controller type has no case here get no
        /// entry, so [List, Other, Filter] gives keys 1 and 3.
        /// </summary>
        public IDictionary<int, ModalDialogState> GetState()
        {
            var ret = new Dictionary<int, ModalDialogState>();
            for (int i = 0; i < _Dialogs.Count; i++)
            {
                var controller = _Dialogs[i].Controller;
                var fc = controller as AldeLin.List.Filter.FilterController;
                if (fc != null)
                {
                    ret[i + 1] = fc.GetState();
                }
                else if (controller is AldeLin.List.Sort.SortController)
                {
                    ret[i + 1] = new SortDialogState();
                }
                else if (controller is AldeLin.List.ListController)
                {
                    AldeLin.List.ListController listController = (AldeLin.List.ListController)controller;
                    ret[i + 1] = new LookupListDialogState()
                    {
                        ListState = listController.GetState(),
                        FieldName = listController.LookupParentInfo.FieldName,
                        RelationNo = listController.LookupParentInfo.RelationNo
                    };
                }
            }

            return ret;
        }

        /// <summary>
        /// A page keeps its controller, since Destroy gets false, while other dialogs destroy
        /// theirs; First throws when the controller is not in _Dialogs.
        /// </summary>
        protected void DestroyDialog(ControllerBase controller)
        {
            DialogInfo dialogInfo = _Dialogs.First((d) => d.Controller == controller);
            dialogInfo.Destroy(!dialogInfo.IsPage);
            _Dialogs.Remove(dialogInfo);
        }

        /// <summary>
        /// Removes one owner entry (or the sentinel) per dialog and destroys every controller,
        /// pages included, without running close callbacks.
        /// </summary>
        public virtual void Destroy()
        {
            foreach (DialogInfo dialog in _Dialogs)
            {
                if (dialog.Owner != null)
                {
                    _Owners.Remove(dialog.Owner);
                }
                else
                {
                    _Owners.Remove(_NullOwner);
                }

                dialog.Destroy(true);
            }

            _Dialogs.Clear();
        }

        /// <summary>
        /// Acts only when controller is the top-most dialog and a ButtonAction is set; it presses
        /// the first accept or deny button and returns false when that button is missing, so the
        /// dialog stays open.
        /// </summary>
        public bool CloseTopMostDialog(ControllerBase controller, bool withAccept)
        {
            if (_Dialogs.Count > 0 && _Dialogs.Last().Controller == controller &&
                _Dialogs.Last().ButtonAction != null)
            {
                if (withAccept)
                {
                    if (_Dialogs.Last().HasAcceptButton)
                    {
                        _Dialogs.Last().ButtonAction(_Dialogs.Last().GetAcceptButton(), null);
                        return true;
                    }
                }
                else
                {
                    if (_Dialogs.Last().HasCancelButton)
                    {
                        _Dialogs.Last().ButtonAction(_Dialogs.Last().GetCancelButton(), null);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Goes from the dialog just below the top down to the bottom and presses each one's deny
        /// button; with three dialogs, indices 1 and then 0 are pressed. If a press removes its
        /// entry, the lower indices still point at the same dialogs.
        /// </summary>
        public void CloseDialogsButTopMost()
        {
            for (int i = _Dialogs.Count - 2; i >= 0; i--)
            {
                var dialog = _Dialogs[i];
                dialog.ButtonAction(dialog.GetCancelButton(), null);
            }
        }

        /// <summary>
        /// Uses the same top-most guard as CloseTopMostDialog; only a button of type Reset is
        /// pressed, never Now.
        /// </summary>
        public bool PressResetButton(AldeLin.ViewModelController.ControllerBase controller)
        {
            if (_Dialogs.Count > 0 && _Dialogs.Last().Controller == controller &&
                _Dialogs.Last().ButtonAction != null)
            {
                if (_Dialogs.Last().HasResetButton)
                {
                    _Dialogs.Last().ButtonAction(_Dialogs.Last().GetResetButton(), null);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Holds what one open dialog needs: its owner, controller, buttons and wrapped close
        /// callback, plus display settings read once when it is built.
        /// </summary>
        public class DialogInfo
        {
            public IList<ModalDialogButton> Buttons { get; private set; }

            public Action<bool> ClosedCallback { get; private set; }

            public ControllerBase Controller { get; private set; }

            public Object Owner { get; private set; }

            public String Title { get; private set; }

            /// <summary>
            /// Assigned outside this class; HideModalDialog closes it when it is an
            /// ICloseableDialog.
            /// </summary>
            public object OtherInfo { get; set; }

            /// <summary>
            /// Assigned outside this class; presses from the controller, HideModalDialog and the
            /// close and reset helpers all go through it.
            /// </summary>
            public Action<ModalDialogButton, MNRect> ButtonAction { get; set; }

            public bool IsCloseCalled { get; set; }

            public bool IsPage { get; private set; }

            public bool IsTitleBarVisible { get; private set; }

            public bool IsButtonBarVisible { get; private set; }

            public MNColor BackgroundColor { get; private set; }

            public string TitleIconPath { get; private set; }


            /// <summary>
            /// Display settings come from the controller when it implements IModalControllerBase;
            /// otherwise both bars are shown.
            /// </summary>
            public DialogInfo(object owner, ControllerBase controller, string title,
                IList<ModalDialogButton> buttons, bool isPage, Action<bool> closedCallback)
            {
                Owner = owner;
                Controller = controller;
                Title = title;
                Buttons = buttons;
                IsPage = isPage;
                ClosedCallback = closedCallback;
                if (controller is IModalControllerBase)
                {
                    IModalControllerBase mcontroller = (IModalControllerBase)controller;
                    IsTitleBarVisible = mcontroller.IsTitleBarVisible;
                    IsButtonBarVisible = mcontroller.IsButtonBarVisible;
                    BackgroundColor = mcontroller.BackgroundColor;
                    TitleIconPath = mcontroller.TitleIconPath;
                }
                else
                {
                    IsTitleBarVisible = true;
                    IsButtonBarVisible = true;
                    // Without an owner the background is a fixed color; with an owner it is
                    // transparent.
                    BackgroundColor = owner == null ? new MNColor(0, 0, 0, 127) : new MNColor(MNColorType.Transparent);
                }
            }

            /// <summary>
            /// Drops every reference so the closed dialog holds nothing; the controller is
            /// destroyed only when asked.
            /// </summary>
            public void Destroy(bool destroyController)
            {
                if (destroyController)
                {
                    Controller.Destroy();
                }

                Controller = null;
                if (Buttons != null)
                {
                    foreach (ModalDialogButton button in Buttons)
                    {
                        button.Destroy();
                    }

                    // Buttons is the same list object the caller passed in, so that list is
                    // emptied too.
                    Buttons.Clear();
                    Buttons = null;
                }

                ClosedCallback = null;
                OtherInfo = null;
                ButtonAction = null;
            }

            /// <summary>
            /// Each Has property searches Buttons again; after Destroy, Buttons is null, the helper
            /// returns null and all of them are false.
            /// </summary>
            public bool HasAcceptButton
            {
                get { return GetAcceptButton() != null; }
            }

            public ModalDialogButton GetAcceptButton()
            {
                return ModalDialogButtonListHelper.GetAcceptButton(Buttons);
            }

            public bool HasCancelButton
            {
                get { return GetCancelButton() != null; }
            }

            public ModalDialogButton GetCancelButton()
            {
                return ModalDialogButtonListHelper.GetDenyButton(Buttons);
            }

            public bool HasResetButton
            {
                get { return GetResetButton() != null; }
            }

            public ModalDialogButton GetResetButton()
            {
                return ModalDialogButtonListHelper.GetResetButton(Buttons);
            }
        }
    }
}
