/*
 * Supplies the shared behaviour of screen controllers. The constructor binds the view and
 * registers OnKeyEventOccured as its key handler, so key events pass through barcode keyboard
 * capture first and then go to OnKeyUp, OnKeyDown or OnKeyPressed, which subclasses may override.
 * GetCommonMenuItems decides which shared menu entries appear, based on lock, platform,
 * connection, barcode emulation, help type and server state. Other helpers open the about,
 * information, help, settings, shortcut and about-this-page screens as full-height modal dialogs,
 * each wrapping a fresh view in a controller. The protected _HelpType field stays None unless a
 * subclass changes it, and it steers both the sync entry and the help entries.
 */
using System;
using System.Collections.Generic;
using AldeLin.About;
using AldeLin.Barcode;
using AldeLin.Common;
using AldeLin.Common.ViewModelController;
using AldeLin.Help;
using AldeLin.Information;
using AldeLin.Lock;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.RFID;
using AldeLin.Settings;
using AldeLin.Shortcut;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.Utils.UI;
using Strings=AldeLin.Resources.Strings.Strings;

// ReSharper disable CheckNamespace
namespace AldeLin.ViewModelController
// ReSharper restore CheckNamespace
{
  /// <summary>
  /// Abstract, so every screen needs a concrete subclass. ControllerWithViewBase is the minimal
  /// one, and the dialog helpers below use it where the view needs no logic of its own.
  /// </summary>
  public abstract class ControllerBase
  {
    /// <summary>
    /// Assigned once in the constructor, and the private setter keeps it fixed for the controller's
    /// life.
    /// </summary>
    public IViewBase View { get;private set;}

    /// <summary>
    /// Overriding this to true changes OnKeyEventOccured's result for keys the barcode keyboard
    /// reader consumed: it returns false instead of true.
    /// </summary>
    public virtual bool HasTextInput
    {
      get{return false;}
    }

    /// <summary>
    /// GetCommonMenuItems reads this field. None hides both help entries. Sync hides the
    /// synchronization item and the about-this-page entry but keeps Help.
    /// </summary>
    protected HelpType _HelpType = HelpType.None;
    /// <summary>
    /// The view is dereferenced at once, so it must not be null. Registering the handler here gives
    /// every subclass key routing without extra setup.
    /// </summary>
    public ControllerBase(IViewBase view)
    {
      View = view;
      view.SetOnKeyEventOccured(OnKeyEventOccured);
    }

    /// <summary>
    /// Convenience overload that opens the about dialog with no owner.
    /// </summary>
    protected void OnShowAboutClicked()
    {
      OnShowAboutClicked(null);
    }

    /// <summary>
    /// Builds an AboutController on a new about view and shows it full-height with only a close
    /// button and no close callback. The owner goes straight through to the dialog handler.
    /// </summary>
    protected void OnShowAboutClicked(object owner)
    {
      AboutController ac = new AboutController(MNPlatform.Inst.ViewFactory.CreateAboutView());

      MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(owner,Strings.MENU_ABOUT, ac, ModalDialogButtonListHelper.GetCloseButton(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, null, false);
    }

    /// <summary>
    /// Pre-checks the information view's box from the per-login DemoAttentionAccepted setting, and
    /// wires its web and email buttons to OnWebButtonClicked and OnEmailButtonClicked.
    /// </summary>
    protected void ShowInformation(Action closeCallBack)
    {
      IInformationView informationView=MNPlatform.Inst.ViewFactory.CreateInformationView();
      informationView.Init(SessionManager.Instance.SettingsByLogin.LoadSettingBool("DemoAttentionAccepted"), OnWebButtonClicked, OnEmailButtonClicked);
      ControllerWithViewBase controller = new ControllerWithViewBase(informationView);
      // The close callback ignores byButton. Any close writes the checkbox state back before
      // closeCallBack runs, so the next showing reflects the user's choice. A null callback is
      // skipped.
      MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(Strings.MENU_ATTENTION, controller, ModalDialogButtonListHelper.GetCloseButton(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, delegate(bool byButton)
      {
        SessionManager.Instance.SettingsByLogin.SaveSetting("DemoAttentionAccepted", informationView.IsChecked);
        if(closeCallBack!=null)
        {
          closeCallBack();
        }
      }, false);
    }


    /// <summary>
    /// Card-specific toolbar items and their title go to the help view unchanged, alongside the
    /// shared icon paths built below.
    /// </summary>
    protected void ShowHelp(HelpType type, string cardSpecificToolbarItemsTitle, IEnumerable<HelpToolbarItem> cardSpecificToolbarItems)
    {
      IHelpView helpView = MNPlatform.Inst.ViewFactory.CreateHelpView();
      // Resolves each icon the help view may illustrate. Some images are reused: Sort and
      // FlowFilter both use the sort icon, and ListRefresh uses the search icon. Edit, Popup,
      // Selected and the sync status icons take the page-content variant, while ea_pdf and
      // ea_excel are resolved twice, once as extra action and once as toolbar.
      HelpImagePathes helpImagePathes = new HelpImagePathes
                                          {
                                            Barcode =               IconFactory.Instance.GetAppImagePath(AppImageType.barcode,IconViewType.Toolbar),
                                            Add =                   IconFactory.Instance.GetAppImagePath(AppImageType.add,IconViewType.Toolbar),
                                            OwnFilterOn =           IconFactory.Instance.GetAppImagePath(AppImageType.salesperson_on,IconViewType.Toolbar),
                                            OwnFilterOff =          IconFactory.Instance.GetAppImagePath(AppImageType.salesperson_off,IconViewType.Toolbar),
                                            Sort =                  IconFactory.Instance.GetAppImagePath(AppImageType.sort ,IconViewType.Toolbar),
                                            Filter =                IconFactory.Instance.GetAppImagePath(AppImageType.filter,IconViewType.Toolbar),
                                            FilterEmpty =           IconFactory.Instance.GetAppImagePath(AppImageType.filter_empty,IconViewType.Toolbar),
                                            ListRefresh =           IconFactory.Instance.GetAppImagePath(AppImageType.search ,IconViewType.Toolbar),
                                                              
                                            QuickAction =   IconFactory.Instance.GetAppImagePath(AppImageType.quick_action,IconViewType.Toolbar),
                                            Edit =                  IconFactory.Instance.GetAppImagePath(AppImageType.edit,IconViewType.PageContent),
                                            Delete =                IconFactory.Instance.GetAppImagePath(AppImageType.delete,IconViewType.Toolbar),
                                                                  
                                            EAMap =                 IconFactory.Instance.GetAppImagePath(AppImageType.ea_map,IconViewType.ExtraAction),
                                            EAMail =                IconFactory.Instance.GetAppImagePath(AppImageType.ea_mail ,IconViewType.ExtraAction),
                                            EAHyperLink =           IconFactory.Instance.GetAppImagePath(AppImageType.ea_hyperlink,IconViewType.ExtraAction),
                                            EACall =                IconFactory.Instance.GetAppImagePath(AppImageType.ea_call,IconViewType.ExtraAction),
                                            EAGallery =             IconFactory.Instance.GetAppImagePath(AppImageType.ea_gallery ,IconViewType.ExtraAction),
                                            EAPdf =                 IconFactory.Instance.GetAppImagePath(AppImageType.ea_pdf ,IconViewType.ExtraAction),
                                            EAExcel =               IconFactory.Instance.GetAppImagePath(AppImageType.ea_excel,IconViewType.ExtraAction),
                                            EADrillDown =           IconFactory.Instance.GetAppImagePath(AppImageType.ea_drilldown ,IconViewType.ExtraAction),
                                            CardRefresh =           IconFactory.Instance.GetAppImagePath(AppImageType.refresh,IconViewType.Toolbar),
                                            FlowFilter =            IconFactory.Instance.GetAppImagePath(AppImageType.sort ,IconViewType.Toolbar),
                                            ExportImport =          IconFactory.Instance.GetAppImagePath(AppImageType.export_import,IconViewType.Toolbar),
                                                                  
                                            PdfToolbar =            IconFactory.Instance.GetAppImagePath(AppImageType.ea_pdf,IconViewType.Toolbar),
                                            ExcelToolbar =          IconFactory.Instance.GetAppImagePath(AppImageType.ea_excel,IconViewType.Toolbar),
                                            FunctionCall =          IconFactory.Instance.GetAppImagePath(AppImageType.function_call,IconViewType.Toolbar),
                                            Signature =             IconFactory.Instance.GetAppImagePath(AppImageType.signature,IconViewType.Toolbar),
                                                                  
                                            Increase =              IconFactory.Instance.GetAppImagePath(AppImageType.increase,IconViewType.ExtraAction),
                                            Decrease =              IconFactory.Instance.GetAppImagePath(AppImageType.decrease,IconViewType.ExtraAction),
                                                                  
                                            NavFirst =              IconFactory.Instance.GetAppImagePath(AppImageType.nav_panel_first,IconViewType.Toolbar),
                                            NavPrev =               IconFactory.Instance.GetAppImagePath(AppImageType.nav_panel_prev,IconViewType.Toolbar),
                                            NavAdd =                IconFactory.Instance.GetAppImagePath(AppImageType.nav_panel_add,IconViewType.Toolbar),
                                            NavNext =               IconFactory.Instance.GetAppImagePath(AppImageType.nav_panel_next,IconViewType.Toolbar),
                                            NavLast =               IconFactory.Instance.GetAppImagePath(AppImageType.nav_panel_last,IconViewType.Toolbar),
                                            Popup =                 IconFactory.Instance.GetAppImagePath(AppImageType.pop_up,IconViewType.PageContent),
                                            SyncPendingOnlyOn =     IconFactory.Instance.GetAppImagePath(AppImageType.pending_only_on,IconViewType.Toolbar),
                                            SyncPendingOnlyOff =    IconFactory.Instance.GetAppImagePath(AppImageType.pending_only_off,IconViewType.Toolbar),
                                            SyncStart =             IconFactory.Instance.GetAppImagePath(AppImageType.start_sync,IconViewType.Toolbar),
                                            SyncRevertAll =         IconFactory.Instance.GetAppImagePath(AppImageType.revert_all,IconViewType.Toolbar),
                                            SyncStatusSync =        IconFactory.Instance.GetAppImagePath(AppImageType.status_sync ,IconViewType.Toolbar),
                                            SyncUpload =            IconFactory.Instance.GetAppImagePath(AppImageType.start_sync_svr,IconViewType.Toolbar),
                                            SyncStatNotSynched =    IconFactory.Instance.GetAppImagePath(AppImageType.syn_notsynch,IconViewType.PageContent),
                                            SyncStatOk =                IconFactory.Instance.GetAppImagePath(AppImageType.syn_ok,IconViewType.PageContent),
                                            SyncStatWarning =           IconFactory.Instance.GetAppImagePath(AppImageType.syn_warning ,IconViewType.PageContent),
                                            SyncStatError =             IconFactory.Instance.GetAppImagePath(AppImageType.syn_error ,IconViewType.PageContent),
                                            SyncStatReverted =          IconFactory.Instance.GetAppImagePath(AppImageType.syn_dismissed ,IconViewType.PageContent),
                                            ShowHideFields =            IconFactory.Instance.GetAppImagePath(AppImageType.show_hide_fields ,IconViewType.Toolbar),
                                            NavPanel =                  IconFactory.Instance.GetAppImagePath(AppImageType.nav_panel ,IconViewType.Toolbar),
                                            Selected =                  IconFactory.Instance.GetAppImagePath(AppImageType.selected ,IconViewType.PageContent)
                                          };


      // The view is initialised with type, paths and card items, then wrapped in a plain
      // ControllerWithViewBase and shown with only a close button.
      helpView.Init(type, helpImagePathes, cardSpecificToolbarItemsTitle, cardSpecificToolbarItems);
      ControllerWithViewBase controller = new ControllerWithViewBase(helpView);
      MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(Strings.MENU_HELP, controller, ModalDialogButtonListHelper.GetCloseButton(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, null, false);
    }


    /// <summary>
    /// OK and Cancel forward to the SettingsController's own handlers. closeAction and
    /// isSynchronizationPageOpen are handed to that controller, not used here.
    /// </summary>
    protected void ShowSetting(Action<Action> closeAction, Action logoutAction, bool isSynchronizationPageOpen)
    {
      ISettingsView settingsView = MNPlatform.Inst.ViewFactory.CreateSettingsView();
      SettingsController controller = new SettingsController(settingsView, closeAction, isSynchronizationPageOpen);
      List<ModalDialogButton> buttons = new List<ModalDialogButton>
                                          {
                                            new ModalDialogButtonRound(ModalDialogButtonType.OK, null, rect => controller.OnOkClicked()),
                                            new ModalDialogButtonRound(ModalDialogButtonType.Cancel, null, rect => controller.OnCloseClicked())
                                          };
      // After closing, a needed logout wins: logoutAction runs and change handling is skipped.
      // Otherwise a non-null ChangedSettings goes to HandleSettingsChange.
      MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(Strings.MENU_SETTINGS, controller, buttons, ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, delegate(bool b)
      {
        if (controller.LogoutNeeded)
        {
          logoutAction();
          return;
        }
        if (controller.ChangedSettings != null)
        {
          HandleSettingsChange(controller.ChangedSettings);
        }

      }, false);
    }

    /// <summary>
    /// Hook for subclasses to react to changed settings; it does nothing here.
    /// </summary>
    protected virtual void HandleSettingsChange(ChangedSettings changedSettings)
    {
      
    }

    /// <summary>
    /// Exact, case-sensitive string comparison of the login's server with one fixed host name. A
    /// true result adds the attention entry to the information menu.
    /// </summary>
    protected bool IsConnectedToDemoServer()
    {      
      return SessionManager.Instance.LoginConfiguration.Server == "demo-server.example";
    }

    /// <summary>
    /// The id and caption flip together: while offline the item offers going online, otherwise
    /// going offline.
    /// </summary>
    protected MNMenuItem GetGoOfflineMenuItem()
    {
      return new MNMenuItem(ConnectionStateManager.Inst.IsOffline ? "MENU_GO_ONLINE" : "MENU_GO_OFFLINE", ConnectionStateManager.Inst.IsOffline ? Strings.MENU_GO_ONLINE : Strings.MENU_GO_OFFLINE);
    }
    
    /// <summary>
    /// Appends " (!)" to the caption when background sync has reported an error. The id stays
    /// MENU_SYNC in both cases.
    /// </summary>
    protected MNMenuItem GetSynchronizationMenuItem()
    {
      string title = Strings.MENU_SYNC;
      if (ConnectionStateManager.Inst.IsBGSyncError)
      {
        title += " (!)";
      }
      return new MNMenuItem("MENU_SYNC", title);
    }

    /// <summary>
    /// Always holds the app settings item, plus the shortcut item when shortcuts are enabled, so
    /// the group has one or two items unless a subclass adds more.
    /// </summary>
    protected virtual MNSettingMenuItemGroup GetSettingsGroupMenuItem()
    {
      MNSettingMenuItemGroup itemGroup = new MNSettingMenuItemGroup(Strings.MENU_SETTINGS);
      itemGroup.Items.Add(GetSettingsMenuItem());
      if (ShortcutHelper.IsShortcutEnabled)
      {
        itemGroup.Items.Add(new MNMenuItem("MENU_SHORTCUT", Strings.MENU_SHORTCUT));
      }
      return itemGroup;
    }

    protected MNMenuItem GetSettingsMenuItem()
    {
      return new MNMenuItem("SETTINGS", Strings.MENU_APP_SETTINGS);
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
    /// Returns null by default, which GetCommonMenuItems treats as no favorite entry.
    /// </summary>
    protected virtual MNMenuItem GetFavoriteMenuItem()
    {
      return null;
    }

    protected MNMenuItem GetLockMenuItem()
    {
      return new MNMenuItem("MENU_LOCK", Strings.LOCK);
    }
    
    /// <summary>
    /// Returns an empty group titled with the attention caption; GetCommonMenuItems fills it.
    /// </summary>
    protected MNMenuItemGroup GetInformationMenuItem()
    {
      return new MNMenuItemGroup(Strings.MENU_ATTENTION);
    }

    /// <summary>
    /// Builds the shared menu in a fixed order: lock, logout, sync, go offline/online, favorite,
    /// barcode and RFID emulation menus, settings, then information. Single-item groups are
    /// flattened, so settings without shortcuts appears as a plain SETTINGS entry.
    /// </summary>
    protected List<MNMenuItem> GetCommonMenuItems()
    {
      List<MNMenuItem> result = new List<MNMenuItem>();
      
      if (LockManager.Instance.IsEnabled())
      {
        result.Add(GetLockMenuItem());
      }

      // Logout appears when the platform shows the full menu on the page or the modern design is
      // active.
      if(MNPlatform.Inst.PlatformBehavior.FullMenuOnPage||ThemeManager.Instance.IsModernDesign)
      {
        result.Add(GetLogoutMenuItem());
      }

      if(_HelpType!=HelpType.Sync)
      {
        result.Add(GetSynchronizationMenuItem());
      }
      // The offline toggle exists only in the mixed online/offline connection mode.
      if(ConnectionStateManager.Inst.ConnectionMode== ConnectionMode.OnlineOffline)
      {
        result.Add(GetGoOfflineMenuItem());
      }
      // The favorite entry is considered only on full-page-menu platforms, and a null from
      // GetFavoriteMenuItem adds nothing.
      if (MNPlatform.Inst.PlatformBehavior.FullMenuOnPage)
      {
        MNMenuItem favoritemenu = GetFavoriteMenuItem();
        if(favoritemenu!=null)
        {
          result.Add(favoritemenu);
        }
      }
      // In emulation mode the reader handler is cast to the emulation type to obtain its menu. A
      // null menu adds nothing, and the RFID block below works the same way.
      if (BarcodeManager.IsEmulationMode)
      {
        MNMenuItem barcodeEmulationMenu = ((BarcodeReaderHandlerEmulation)BarcodeManager.ReaderHandler).GetMenu();
        if (barcodeEmulationMenu != null)
        {
          result.Add(barcodeEmulationMenu);
        }
      }
      if (BarcodeManager.IsRFIDEmulationMode)
      {
        MNMenuItem rfidEmulationMenu = ((RFIDReaderHandlerEmulation)BarcodeManager.RFIDReaderHandler).GetMenu();
        if (rfidEmulationMenu != null)
        {
          result.Add(rfidEmulationMenu);
        }
      }

      MNSettingMenuItemGroup settings = GetSettingsGroupMenuItem();
      // With exactly one item, that item is added alone instead of a one-entry submenu.
      if(settings.Items.Count==1)
      {
        result.Add(settings.Items[0]);
      }
      else
      {
        result.Add(settings);
      }

      // About is always added. About-this-page is added unless the help type is Sync, Help
      // whenever it is not None, and Attention for the fixed server. Example: with _HelpType None
      // and another server, only About remains, so it is added directly rather than as a group.
      MNMenuItemGroup info = GetInformationMenuItem();
      info.Items.Add(GetAboutMenuItem());
      if (_HelpType != HelpType.None)
      {
        if(_HelpType!=HelpType.Sync)
        {
          info.Items.Add(new MNMenuItem("MENU_ABOUT_THIS_PAGE", Strings.ABOUT_THIS_PAGE));
        }
        info.Items.Add(new MNMenuItem("MENU_HELP", Strings.MENU_HELP));
      }
      if(IsConnectedToDemoServer())
      {
        info.Items.Add(GetAttentionMenuItem());
      }
      if(info.Items.Count>0)
      {
        if(info.Items.Count==1)
        {
          result.Add(info.Items[0]);
        }
        else
        {
          result.Add(info);
        }
      }

      return result;
    }

    /// <summary>
    /// Static because it uses no instance state.
    /// </summary>
    protected static MNMenuItem GetLogoutMenuItem()
    {
      return new MNMenuItem("MENU_LOGOUT", Strings.LOG_OUT_TEXT);
    }

    /// <summary>
    /// Hook for when the screen is shown again; empty here.
    /// </summary>
    public virtual void OnReShow()
    {
    }

    /// <summary>
    /// Opens the web address held in the ATTENTION_WEB resource string.
    /// </summary>
    public void OnWebButtonClicked()
    {
      MNPlatform.Inst.ExtraActionHelper.ShowWebSite(Strings.ATTENTION_WEB);
    }
    /// <summary>
    /// Starts an email to the address held in the ATTENTION_EMAIL resource string.
    /// </summary>
    public void OnEmailButtonClicked()
    {
      MNPlatform.Inst.ExtraActionHelper.SendEmail(Strings.ATTENTION_EMAIL);
    }

    /// <summary>
    /// Acts only when any shortcut is enabled. The lock shortcut is checked first. Then OK or
    /// Cancel closes the topmost dialog, and Reset presses the dialog's reset button only when the
    /// general shortcut flag is also on; otherwise it falls through to false.
    /// </summary>
    public virtual bool OnKeyUp(int key)
    {
      if (ShortcutHelper.IsAnyShortcutEnabled)
      {
        if(ShortcutHelper.HandleLockShortcut(this,key))
        {
          return true;
        }
        DialogCloseShortcutType dialogCloseShortcutType = ShortcutHelper.GetDialogCloseShortcut(key);
        switch (dialogCloseShortcutType)
        {
          case DialogCloseShortcutType.OK:
            // The || short-circuits: the message box is tried only when CloseTopMostDialog returns
            // false. The bool argument tells OK from Cancel.
            return MNPlatform.Inst.ModalDialogHandler.CloseTopMostDialog(this, true) || MNPlatform.Inst.MessageBoxHelper.CloseMessageBox(this, true);
          case DialogCloseShortcutType.Cancel:
            return MNPlatform.Inst.ModalDialogHandler.CloseTopMostDialog(this, false) || MNPlatform.Inst.MessageBoxHelper.CloseMessageBox(this, false);
          case DialogCloseShortcutType.Reset:
            if(ShortcutHelper.IsShortcutEnabled)
            {
              return MNPlatform.Inst.ModalDialogHandler.PressResetButton(this);
            }
            break;
        }

      }
      return false;
    }
   

    /// <summary>
    /// Reports the OK shortcut's key-down as handled, while the closing itself happens on key-up in
    /// OnKeyUp. Other keys return false.
    /// </summary>
    public virtual bool OnKeyDown(int key)
    {
      if (ShortcutHelper.IsAnyShortcutEnabled)
      {
        DialogCloseShortcutType dialogCloseShortcutType = ShortcutHelper.GetDialogCloseShortcut(key);
        if (dialogCloseShortcutType == DialogCloseShortcutType.OK)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Key-press hook; it returns false by default.
    /// </summary>
    protected virtual bool OnKeyPressed(int key)
    {
      return false;
    }
    /// <summary>
    /// When the reader is in character mode, a reader exists and this controller is an
    /// IBarcodeListener, the keyboard reader sees the event first. If the reader consumed it, the
    /// result is true without text input and false with it, and in both cases the key handlers are
    /// skipped. Otherwise the event type picks OnKeyUp, OnKeyDown or OnKeyPressed, and any other
    /// type yields false.
    /// </summary>
    protected virtual bool OnKeyEventOccured(MNKeyEventData keyEventData)
    {
      bool handled = false;
      if (BarcodeManager.IsCharacterMode && BarcodeManager.Reader != null && (this is IBarcodeListener))
      {
        handled = BarcodeManager.KeyboardReaderInstance.HandleKeyEvent(keyEventData);
        if(handled && !HasTextInput)
        {
          return handled;
        }
      }
      if(!handled)
      {
        if (keyEventData.EventType == MNKeyEventType.KeyUp)
        {
          return OnKeyUp(keyEventData.KeyCode);
        }
        if (keyEventData.EventType == MNKeyEventType.KeyDown)
        {
          return OnKeyDown(keyEventData.KeyCode);
        }
        if (keyEventData.EventType == MNKeyEventType.KeyPress)
        {
          return OnKeyPressed(keyEventData.KeyCode);
        }
      }
      return false;
    }


    /// <summary>
    /// The shortcut controller is initialised with the page type and card page before its dialog
    /// opens.
    /// </summary>
    protected void ShowShortcut(ShortcutPageType type, Page cardPage)
    {
      ShortcutController controller = new ShortcutController(MNPlatform.Inst.ViewFactory.CreateShortcutView());
      controller.Init(type, cardPage);
      MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(Strings.MENU_SHORTCUT, controller, ModalDialogButtonListHelper.GetCloseButton(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, null, false);
    }

    /// <summary>
    /// Shows details for the given page in a full-height dialog with only a close button.
    /// </summary>
    protected void ShowAboutThisPage(Page page)
    {
      AboutThisPageController controller = new AboutThisPageController(MNPlatform.Inst.ViewFactory.CreateAboutThisPageView(), page);
      MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(Strings.ABOUT_THIS_PAGE, controller, ModalDialogButtonListHelper.GetCloseButton(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, null, false);
    }
    
    /// <summary>
    /// Teardown hook for subclasses; nothing to release here.
    /// </summary>
    public virtual void Destroy()
    {
    }
  }
}
