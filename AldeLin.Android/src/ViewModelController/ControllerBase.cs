/*
 * Base for screen controllers. It binds itself to a view's key events, routes them through barcode
 * handling and global shortcuts, and builds the shared menu and the modal dialogs for help, about,
 * settings, shortcuts and demo notices. Subclasses override the virtual key hooks, HasTextInput
 * and GetFavoriteMenuItem, and set _HelpType to shape the menu. Several helpers read
 * SessionManager.Instance and the platform singletons, so they expect a logged-in session.
 */
using System;
using System.Collections.Generic;
using AldeLin.About;
using AldeLin.Common.ViewModelController;
using AldeLin.Utils;
using AldeLin.Resources.Strings;
using AldeLin.Utils.Modal;
using AldeLin.Settings;
using AldeLin.Model.Configuration;
using AldeLin.Shortcut;
using AldeLin.Help;
using AldeLin.Barcode;
using AldeLin.Information;

namespace AldeLin.ViewModelController
{
    public abstract class ControllerBase
    {
        public IViewBase View { get; private set; }
        /// <summary>
        /// None hides the help entries and the logout entry. Sync also hides About this page and
        /// Synchronization.
        /// </summary>
        protected HelpType _HelpType = HelpType.None;
        /// <summary>
        /// When true, key events the barcode reader took are left unconsumed instead of being
        /// swallowed; see OnKeyEventOccured.
        /// </summary>
        public virtual bool HasTextInput { get { return false; } }

        /// <summary>
        /// Returns false when there is no session, rather than throwing.
        /// </summary>
        protected bool IsShortcutEnabled
        {
            get { return SessionManager.Instance == null ? false : SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled; }
        }

        protected bool IsCloseWindowOnEnterEscEnabled
        {
            get { return SessionManager.Instance == null ? false : SessionManager.Instance.ShortcutSettingsManager.CloseWindowOnEnterEscEnabled; }
        }

        /// <summary>
        /// Registers the virtual handler, so subclass overrides receive the view's key events from
        /// construction on.
        /// </summary>
        public ControllerBase(IViewBase view)
        {
            this.View = view;
            view.SetOnKeyEventOccured(OnKeyEventOccured);
        }

        /// <summary>
        /// Each dialog helper builds a view from the platform factory, wraps it in a controller,
        /// and shows it full height with a Close button.
        /// </summary>
        protected void ShowAbout()
        {
            IAboutView aboutView = MNPlatform.Inst.ViewFactory.CreateAboutView();
            AboutController aboutContoller = new AboutController(aboutView);
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(Strings.MENU_ABOUT, aboutContoller, ModalDialogButtonListHelper.GetCloseButton(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue);
        }

        /// <summary>
        /// The checkbox starts from the saved DemoAttentionAccepted flag. Closing the dialog stores
        /// the checkbox state, then calls closeCallBack if one was given.
        /// </summary>
        protected void ShowInformation(Action closeCallBack)
        {
            IInformationView informationView = MNPlatform.Inst.ViewFactory.CreateInformationView();
            informationView.Init(SessionManager.Instance.SettingsByLogin.LoadSettingBool("DemoAttentionAccepted"),
                                 OnWebButtonClicked,
                                 OnEmailButtonClicked);
            ControllerWithViewBase informationController = new ControllerWithViewBase(informationView);
            // The argument is ignored, so the setting is saved on every close.
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(Strings.MENU_ATTENTION, informationController, ModalDialogButtonListHelper.GetCloseButton(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, delegate (bool byButton)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("DemoAttentionAccepted", informationView.IsChecked);
                if (closeCallBack != null)
                {
                    closeCallBack();
                }
            });
        }

        protected void ShowHelp(HelpType type)
        {
            IHelpView helpView = MNPlatform.Inst.ViewFactory.CreateHelpView();
            helpView.Init(type);
            ControllerWithViewBase helpController = new ControllerWithViewBase(helpView);
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(Strings.MENU_HELP, helpController, ModalDialogButtonListHelper.GetCloseButton(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue);
        }

        /// <summary>
        /// OK and Cancel both defer to the settings controller. Once the dialog closes,
        /// logoutAction runs if the settings asked for it, so it must not be null in that case.
        /// </summary>
        protected void ShowSetting(Action<Action> closeAction, Action logoutAction)
        {
            ISettingsView settingsView = MNPlatform.Inst.ViewFactory.CreateSettingsView();
            SettingsController settingsController = new SettingsController(settingsView, closeAction);
            List<ModalDialogButton> buttons = new List<ModalDialogButton>();
            buttons.Add(new ModalDialogButtonRound(ModalDialogButtonType.OK, null, rect => settingsController.OnOkClicked()));
            buttons.Add(new ModalDialogButtonRound(ModalDialogButtonType.Cancel, null, rect => settingsController.OnCloseClicked()));
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(Strings.MENU_SETTINGS, settingsController, buttons, ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, delegate (bool b)
            {
                if (settingsController.LogoutNeeded)
                {
                    logoutAction();
                }
            });
        }

        /// <summary>
        /// Compares the configured server with a fixed host name, using exact, case-sensitive
        /// string equality.
        /// </summary>
        protected bool IsConnectedToDemoServer()
        {
            return SessionManager.Instance.LoginConfiguration.Server == "demo-server.example";
        }

        /// <summary>
        /// The id and label both name the opposite of the current state: when offline, the item
        /// reads Go online.
        /// </summary>
        protected MNMenuItem GetGoOfflineMenuItem()
        {
            return new MNMenuItem(ConnectionStateManager.Inst.IsOffline ? "MENU_GO_ONLINE" : "MENU_GO_OFFLINE",
                                  ConnectionStateManager.Inst.IsOffline ? Strings.MENU_GO_ONLINE : Strings.MENU_GO_OFFLINE);
        }

        /// <summary>
        /// Flags a failed background sync by appending (!) to the label; the id stays MENU_SYNC.
        /// </summary>
        protected MNMenuItem GetSynchronizationMenuItem()
        {
            string text = Strings.MENU_SYNC;
            if (ConnectionStateManager.Inst.IsBGSyncError)
            {
                text += " (!)";
            }
            return new MNMenuItem("MENU_SYNC", text);
        }

        protected MNMenuItem GetSettingsMenuItem()
        {
            return new MNMenuItem("SETTINGS", Strings.MENU_SETTINGS);
        }

        protected MNMenuItem GetAboutMenuItem()
        {
            return new MNMenuItem("MENU_ABOUT", Strings.MENU_ABOUT);
        }

        protected MNMenuItem GetAttentionMenuItem()
        {
            return new MNMenuItem("MENU_ATTENTION", Strings.MENU_ATTENTION);
        }

        /// <summary>
        /// Null means no favorite entry. Subclasses return an item to have it shown on platforms
        /// with a full page menu.
        /// </summary>
        protected virtual MNMenuItem GetFavoriteMenuItem()
        {
            return null;
        }

        /// <summary>
        /// Builds the shared menu in a fixed order. Example with _HelpType Sync, not on the demo
        /// server, shortcuts off, OnlineOffline mode and a full page menu: Help, About, Settings,
        /// Go online/offline, Logout, then the favorite item if a subclass supplies one. Needs a
        /// session, since SessionManager.Instance is read without a null check.
        /// </summary>
        protected List<MNMenuItem> GetCommonMenuItems()
        {
            List<MNMenuItem> menu = new List<MNMenuItem>();
            if (_HelpType != HelpType.None)
            {
                menu.Add(new MNMenuItem("MENU_HELP", Strings.MENU_HELP));
                if (_HelpType != Help.HelpType.Sync)
                {
                    menu.Add(new MNMenuItem("MENU_ABOUT_THIS_PAGE", Strings.ABOUT_THIS_PAGE));
                }
            }
            if (IsConnectedToDemoServer())
            {
                menu.Add(GetAttentionMenuItem());
            }
            menu.Add(GetAboutMenuItem());
            menu.Add(GetSettingsMenuItem());
            if (SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled)
            {
                menu.Add(new MNMenuItem("MENU_SHORTCUT", Strings.MENU_SHORTCUT));
            }
            if (_HelpType != Help.HelpType.Sync)
            {
                menu.Add(GetSynchronizationMenuItem());
            }
            if (ConnectionStateManager.Inst.ConnectionMode == ConnectionMode.OnlineOffline)
            {
                menu.Add(GetGoOfflineMenuItem());
            }
            if (MNPlatform.Inst.PlatformBehavior.FullMenuOnPage)
            {
                if (_HelpType != Help.HelpType.None)
                {
                    menu.Add(new MNMenuItem("MENU_LOGOUT", Strings.LOG_OUT_TEXT));
                }
                MNMenuItem favoriteMenuItem = GetFavoriteMenuItem();
                if (favoriteMenuItem != null)
                {
                    menu.Add(favoriteMenuItem);
                }
            }
            return menu;
        }

        public virtual void OnReShow()
        {
        }

        public void OnWebButtonClicked()
        {
            MNPlatform.Inst.ExtraActionHelper.ShowWebSite(Strings.ATTENTION_WEB);
        }

        public void OnEmailButtonClicked()
        {
            MNPlatform.Inst.ExtraActionHelper.SendEmail(Strings.ATTENTION_EMAIL);
        }

        /// <summary>
        /// Done and Cancel work when either shortcuts or close-on-Enter/Esc are enabled; Reset
        /// works only with shortcuts. Done and Cancel first try the top dialog for this controller,
        /// and fall back to a message box only if that returned false.
        /// </summary>
        public virtual bool OnKeyUp(int key)
        {
            if (SessionManager.Instance != null)
            {
                if (SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled || SessionManager.Instance.ShortcutSettingsManager.CloseWindowOnEnterEscEnabled)
                {
                    GlobalShortcut? shortcut = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);
                    if (shortcut != null)
                    {
                        if (shortcut == GlobalShortcut.Done)
                        {
                            return MNPlatform.Inst.ModalDialogHandler.CloseTopMostDialog(this, true) ||
                                   MNPlatform.Inst.MessageBoxHelper.CloseMessageBox(this, true);
                        }
                        else if (shortcut == GlobalShortcut.Cancel)
                        {
                            return MNPlatform.Inst.ModalDialogHandler.CloseTopMostDialog(this, false) ||
                                   MNPlatform.Inst.MessageBoxHelper.CloseMessageBox(this, false);
                        }
                        else if (SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled)
                        {
                            if (shortcut == GlobalShortcut.Reset)
                            {
                                // The modal dialog handler reports whether it acted, and that
                                // result decides whether the key is consumed.
                                return MNPlatform.Inst.ModalDialogHandler.PressResetButton(this);
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The down and press hooks consume nothing unless overridden.
        /// </summary>
        public virtual bool OnKeyDown(int key)
        {
            return false;
        }

        protected virtual bool OnKeyPressed(int key)
        {
            return false;
        }

        /// <summary>
        /// Barcode handling applies only in character mode, with a reader present, and when this
        /// controller implements IBarcodeListener.
        /// </summary>
        protected virtual bool OnKeyEventOccured(MNKeyEventData keyEventData)
        {
            Trace.LogDebug("ControllerBase::OnKeyEventOccured Type: " + keyEventData.EventType + ", KeyCode = " + keyEventData.KeyCode);
            bool isBarcodeHandled = BarcodeManager.IsCharacterMode && BarcodeManager.Reader != null && this is IBarcodeListener && BarcodeManager.KeyboardReaderInstance.HandleKeyEvent(keyEventData);

            // if HandleKeyEvent returned true, ignore OnKeyUp/Down/Pressed
            // if the current controller has a text input (eg. in case of Search control) we want the KeyUp/Down/Pressed events to be forwarded 
            // as well, and rely on the EditText's logic to handle the text first
            if (isBarcodeHandled && !(this.HasTextInput))
            {
                return isBarcodeHandled;
            }

            // If the reader took the event but HasTextInput is true, this block is skipped and
            // false is returned, leaving the event unconsumed.
            if (!isBarcodeHandled)
            {
                if (keyEventData.EventType == MNKeyEventType.KeyUp)
                {
                    return OnKeyUp(keyEventData.KeyCode);
                }
                else if (keyEventData.EventType == MNKeyEventType.KeyDown)
                {
                    return OnKeyDown(keyEventData.KeyCode);
                }
                else if (keyEventData.EventType == MNKeyEventType.KeyPress)
                {
                    return OnKeyPressed(keyEventData.KeyCode);
                }
            }

            // Other event types fall through unhandled.
            return false;
        }

        /// <summary>
        /// cardPage and the page type are passed to the shortcut controller's Init before the
        /// dialog opens.
        /// </summary>
        protected void ShowShortcut(ShortcutPageType type, Page cardPage)
        {
            IShortcutView shortcutView = MNPlatform.Inst.ViewFactory.CreateShortcutView();
            ShortcutController shortcutController = new ShortcutController(shortcutView);
            shortcutController.Init(type, cardPage);
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(Strings.MENU_SHORTCUT, shortcutController, ModalDialogButtonListHelper.GetCloseButton(),
                                                               ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue);
        }

        protected void ShowAboutThisPage(Page page)
        {
            IAboutThisPageView aboutView = MNPlatform.Inst.ViewFactory.CreateAboutThisPageView();
            AboutThisPageController aboutContoller = new AboutThisPageController(aboutView, page);
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(Strings.ABOUT_THIS_PAGE, aboutContoller, ModalDialogButtonListHelper.GetCloseButton(),
                                                               ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue);
        }

        /// <summary>
        /// No-op by default. Overrides such as ButtonPressController call it first and then drop
        /// their own references.
        /// </summary>
        public virtual void Destroy()
        {
        }
    }
}
