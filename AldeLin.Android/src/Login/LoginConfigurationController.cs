/*
 * Drives an editor dialog for one login configuration. It shows a copy of the configuration in the
 * view. On save it reads the view back, checks the name and fields, tests the server connection in
 * the background, and then adds, updates, renames or recreates the stored entry. _OriConfig is a
 * snapshot of the stored version, and through IsNew it decides whether saving adds an entry or
 * changes one; copying or importing resets it to a blank configuration. The dialog is hidden only
 * by CloseViaSave or Delete, which first set ClosedType for the caller.
 */
using AldeLin.Resources.Strings;
using AldeLin.Upgrade.SpecialLoginConfig;
using AldeLin.Utils;
using System;
using System.Collections.Generic;
using AldeLin.Utils.Modal;
using AldeLin.Utils.ListViewController;
using AldeLin.Upgrade.SpecialLoginConfig.EmbeddedData;
using AldeLin.ViewModelController;
using AldeLin.WebService;
using AldeLin.WebService.Exceptions;

namespace AldeLin.Login
{
    public class LoginConfigurationController : ControllerBase
    {
        /// <summary>
        /// With isFromImport set, the snapshot is blank, so the configuration is treated as new.
        /// deviceSettingsXML, when given, is imported into the configuration after a successful
        /// save.
        /// </summary>
        public LoginConfigurationController(ILoginConfigurationView view, LoginConfiguration config, bool isFromImport, DeviceSettingsXML deviceSettingsXML)
            : base(view)
        {
            _View = view;
            // This must run before the view is filled, because IsNew (used for the button text
            // below) reads the snapshot that SetConfiguration creates.
            SetConfiguration(config, isFromImport);
            _View.Init(OnActionsClicked, OnHelpClicked);

            // The view gets a copy, so blanking the password for configurations that do not keep
            // it leaves CurrentConfig unchanged.
            LoginConfiguration viewLoginConfiguration = new LoginConfiguration(CurrentConfig);
            if (!viewLoginConfiguration.SavePassword)
                viewLoginConfiguration.Password = string.Empty;
            // A new configuration shows the copy text on the actions button, which matches
            // OnActionsClicked copying directly instead of opening the menu.
            _View.SetConfiguration(viewLoginConfiguration, IsNew ? Strings.COPY_BUTTON_TEXT : Strings.SETTINGS_ACTIONS);
            _DeviceSettingsXML = deviceSettingsXML;
        }

        #region ++++++++++++++++ Public static functions ++++++++++++++++

        #endregion

        #region ++++++++++++++++ Private static functions ++++++++++++++++

        #endregion

        #region ++++++++++++++++ Public functions ++++++++++++++++

        #endregion

        #region ++++++++++++++++ Properties ++++++++++++++++

        /// <summary>
        /// The configuration being edited. Save replaces it with the values read from the view, and
        /// Delete sets it to null.
        /// </summary>
        public LoginConfiguration CurrentConfig { get; private set; }

        /// <summary>
        /// True when the snapshot has no name. This holds for imported and copied configurations as
        /// well as for brand-new ones.
        /// </summary>
        private bool IsNew
        {
            get { return string.IsNullOrEmpty(_OriConfig.ConfigurationName); }
        }

        /// <summary>
        /// Set to Save or Delete just before the dialog is hidden, so the caller can tell how the
        /// editor was closed.
        /// </summary>
        public LoginConfigurationEditorClosedType ClosedType { get; private set; }

        public bool Copied { get; private set; }

        #endregion

        #region ++++++++++++++++ Private functions ++++++++++++++++

        /// <summary>
        /// The Save handler returns false; closing is left to CloseViaSave, which runs only after
        /// the background check and the store step succeed.
        /// </summary>
        internal List<ModalDialogButton> GetButtons()
        {
            var buttons = new List<ModalDialogButton>();
            buttons.Add(new ModalDialogButtonText(Strings.MENU_SAVE, null, x =>
            {
                Save();
                return false;
            }));
            buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.Cancel));
            return buttons;
        }

        private void SetConfiguration(LoginConfiguration config, bool isFromImport)
        {
            CurrentConfig = config;
            // The snapshot is an independent copy. For imports it is an empty configuration, which
            // makes IsNew true, so saving adds rather than replaces.
            _OriConfig = new LoginConfiguration(isFromImport ? new LoginConfiguration() : config);
        }

        /// <summary>
        /// Runs inside CallLoginConfigurationManagerFunction, so name errors from GetConfigName or
        /// CheckName become dialog messages.
        /// </summary>
        void Save()
        {
            CallLoginConfigurationManagerFunction(() =>
            {
                CurrentConfig = _View.GetConfiguration();
                CurrentConfig.ConfigurationName = LoginConfigurationManager.GetConfigName(CurrentConfig.ConfigurationName);
                // The name is checked for use only when it is new or changed; otherwise an
                // existing configuration saved under its own name would clash with itself.
                if (IsNew || _OriConfig.ConfigurationName != CurrentConfig.ConfigurationName)
                {
                    LoginConfigurationManager.Instance.CheckName(CurrentConfig.ConfigurationName);
                }

                // The helper shows field errors itself, and returning here stops before any server
                // call.
                if (!LoginConfigurationHelper.CheckLoginConfigurationFields(CurrentConfig, true, this))
                {
                    return;
                }

                StartLoginConfigurationChecking(FinishSaving);
            });
        }

        /// <summary>
        /// The result is null for configurations without O365 authentication, or when the user
        /// chose to save despite a failed check.
        /// </summary>
        private void FinishSaving(O365LoginConfigCheckResult o365LoginConfigCheckResult)
        {
            CallLoginConfigurationManagerFunction(delegate()
            {
                // For a new configuration that already carries an O365 user id, a different id
                // returned by the server needs confirmation before it is stored.
                if (IsNew && !String.IsNullOrEmpty(CurrentConfig.O365UserID) && o365LoginConfigCheckResult != null && o365LoginConfigCheckResult.O365UserId != CurrentConfig.O365UserID)
                {
                    ShowLoginParamaterChanged(() =>
                    {
                        CurrentConfig.O365UserID = o365LoginConfigCheckResult.O365UserId;
                        CurrentConfig.O365User = o365LoginConfigCheckResult.O365UserEmail;
                        LoginConfigurationManager.Instance.Add(CurrentConfig, String.Empty, CurrentConfig.ConfigurationName);
                        CloseViaSave();
                    });
                }
                else
                {
                    // Otherwise, the user reported by the server, if any, overwrites the O365
                    // fields.
                    if (o365LoginConfigCheckResult != null)
                    {
                        CurrentConfig.O365UserID = o365LoginConfigCheckResult.O365UserId;
                        CurrentConfig.O365User = o365LoginConfigCheckResult.O365UserEmail;
                    }
                    if (IsNew)
                    {
                        LoginConfigurationManager.Instance.Add(CurrentConfig, String.Empty, CurrentConfig.ConfigurationName);
                        CloseViaSave();
                    }
                    else if (_OriConfig.Equals(CurrentConfig))
                    {
                        if (_OriConfig.ConfigurationName != CurrentConfig.ConfigurationName)
                        {
                            LoginConfigurationManager.Instance.RenameDirectory(_OriConfig.ConfigurationName, CurrentConfig.ConfigurationName);
                            LoginConfigurationManager.Instance.Remove(_OriConfig.ConfigurationName);
                            LoginConfigurationManager.Instance.Add(CurrentConfig, string.Empty, CurrentConfig.ConfigurationName, false);
                        }
                        else
                        {
                            //Only changes occured that we can handle only in the database.
                            LoginConfigurationManager.Instance.Update(CurrentConfig, string.Empty, CurrentConfig.ConfigurationName);
                        }
                        CloseViaSave();
                    }
                    else
                    {
                        // Any other change to an existing configuration, once the user agrees,
                        // discards the old entry's data through LoginParamaterChangedSaveAction.
                        ShowLoginParamaterChanged(LoginParamaterChangedSaveAction);
                    }
                }
            });
        }

        /// <summary>
        /// The old directory and entry are removed before the new one is added. The dialog closes
        /// only if the background work reports no exception; otherwise the error is shown and the
        /// editor stays open.
        /// </summary>
        private void LoginParamaterChangedSaveAction()
        {
            BackgroundWorkHelper.BackgroundWorkStarter.Start(_View, delegate(IProgressView p)
            {
                p.ProgressMessage = Strings.PLEASE_WAIT;
                LoginConfigurationManager.Instance.DeleteDirectory(_OriConfig.ConfigurationName); //old configurationName used for delete all of the user's data
                LoginConfigurationManager.Instance.Remove(_OriConfig.ConfigurationName);
                LoginConfigurationManager.Instance.Add(CurrentConfig, String.Empty, CurrentConfig.ConfigurationName);
            }, delegate(Exception ex)
            {
                if (ex != null)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message, null, this);
                }
                else
                {
                    CloseViaSave();
                }
            });
        }

        /// <summary>
        /// The action runs only on a yes answer; a no leaves the editor open with nothing saved.
        /// </summary>
        private void ShowLoginParamaterChanged(Action action)
        {
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.LOGIN_PARAMETERS_CHANGED, yes =>
            {
                if (!yes)
                    return;
                action();
            }, this);
        }

        #region Closing window

        private void CloseViaSave()
        {
            // ClosedType is set before any device settings import, so it already reads Save when
            // the import's callback hides the dialog.
            ClosedType = LoginConfigurationEditorClosedType.Save;

            // Pending device settings are imported into the saved configuration first, and the
            // dialog is hidden from the import's completion callback rather than right away.
            if (_DeviceSettingsXML != null)
            {
                new DeviceSettingsHelper().Import(this, CurrentConfig, _DeviceSettingsXML, false, () => MNPlatform.Inst.ModalDialogHandler.HideModalDialog(this));
                return;
            }
            MNPlatform.Inst.ModalDialogHandler.HideModalDialog(this);
        }

        #endregion

        /// <summary>
        /// Maps the three name-related exceptions to specific messages and sends any other
        /// exception to ErrorHelper, so errors thrown directly inside the action are shown rather
        /// than passed to the caller.
        /// </summary>
        private void CallLoginConfigurationManagerFunction(Action action)
        {
            try
            {
                action();
            }
            catch (EmptyConfigurationNameException)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_NEW_LOGIN_CONFIG_EMPTY_NAME, null, this);
            }
            catch (AlreadyExistsException)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_NEW_LOGIN_CONFIG_ALREADY_EXISTS, null, this);
            }
            catch (InvalidStringException)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_INVALID_LOGIN_CONFIG_NAME, null, this);
            }
            catch (Exception ex)
            {
                ErrorHelper.ShowError(ex, null, this);
            }
        }

        private void Delete()
        {
            // After confirmation, a saved configuration loses its directory and its stored entry,
            // while an unsaved one only closes with ClosedType Delete.
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.DELETE_QUESTION, delegate(bool yes)
            {
                if (!yes) return;

                if (!IsNew) //we didn't save it yet. So we don't need to remove it
                {
                    // The removal runs while a settings database manager is open; the manager is
                    // disposed afterwards.
                    using (MNPlatform.Inst.CreateSettingDBManager())
                    {
                        LoginConfigurationManager.Instance.DeleteDirectory(_OriConfig.ConfigurationName);
                        LoginConfigurationManager.Instance.Remove(_OriConfig.ConfigurationName);
                    }
                }

                CurrentConfig = null;

                ClosedType = LoginConfigurationEditorClosedType.Delete;
                MNPlatform.Inst.ModalDialogHandler.HideModalDialog(this);
            }, this);
        }

        #region Actions

        /// <summary>
        /// Menu item ids matched in HandleActionClicked; any other id is ignored there.
        /// </summary>
        const string MENU_ID_IMPORT = "MENU_ID_IMPORT";
        const string MENU_ID_EXPORT = "MENU_ID_EXPORT";
        const string MENU_ID_COPY = "MENU_ID_COPY";
        const string MENU_ID_DELETE = "MENU_ID_DELETE";

        private void OnActionsClicked(MNRect rect)
        {
            // A new configuration has nothing to delete, import into or export, so the button
            // copies straight away.
            if (IsNew)
            {
                OnCopyClicked();
                return;
            }

            var items = CollectActionMenuItems();
            MNPlatform.Inst.ModalMenuHandler.Show(items, s => HandleActionClicked(rect, s), null, rect);
        }

        private void HandleActionClicked(MNRect rect, string s)
        {
            switch (s)
            {
                case MENU_ID_COPY:
                    OnCopyClicked();
                    break;
                case MENU_ID_DELETE:
                    Delete();
                    break;
                case MENU_ID_IMPORT:
                    OnImportSettingsButtonClicked(rect);
                    break;
                case MENU_ID_EXPORT:
                    OnExportSettingsButtonClicked(rect);
                    break;
            }
        }

        private List<MNMenuItem> CollectActionMenuItems()
        {
            var items = new List<MNMenuItem>();
            items.Add(new MNMenuItem(MENU_ID_COPY, Strings.COPY_BUTTON_TEXT));
            // Delete, import and export need a stored configuration. Import and export also need a
            // platform that can browse custom files.
            if (!IsNew)
            {
                items.Add(new MNMenuItem(MENU_ID_DELETE, Strings.MENU_BLOB_DELETE));
                if (MNPlatform.Inst.PlatformBehavior.CanBrowseCustomFiles)
                {
                    items.Add(new MNMenuItem(MENU_ID_IMPORT, Strings.DEVICE_SETTINGS_IMPORT));
                    items.Add(new MNMenuItem(MENU_ID_EXPORT, Strings.DEVICE_SETTINGS_EXPORT));
                }
            }
            return items;
        }

        /// <summary>
        /// Export and import act on the stored snapshot, not on unsaved edits in the view.
        /// </summary>
        private void OnExportSettingsButtonClicked(MNRect buttonRect)
        {
            new DeviceSettingsHelper().StartExport(this, _OriConfig, buttonRect);
        }

        private void OnImportSettingsButtonClicked(MNRect buttonRect)
        {
            new DeviceSettingsHelper().StartImport(this, _OriConfig, true, false, buttonRect);
        }

        /// <summary>
        /// Copies what is in the view, including unsaved edits. It clears the name, credentials and
        /// O365 identity and blanks the snapshot, so the copy is saved as a new entry.
        /// </summary>
        private void OnCopyClicked()
        {
            Copied = true;
            LoginConfiguration orig = _View.GetConfiguration();
            CurrentConfig = new LoginConfiguration(orig); //Clone
            CurrentConfig.ConfigurationName = string.Empty;
            CurrentConfig.Username = string.Empty;
            CurrentConfig.Password = string.Empty;
            CurrentConfig.O365PIN = string.Empty;
            CurrentConfig.O365UserID = string.Empty;
            CurrentConfig.O365User = string.Empty;
            _OriConfig = new LoginConfiguration(); //No origin to delete its data after saving
            _View.SetConfiguration(CurrentConfig, Strings.COPY_BUTTON_TEXT);
        }

        #endregion

        private void OnHelpClicked()
        {
            ILoginHelp view = MNPlatform.Inst.ViewFactory.CreateLoginHelpView();
            var controller = new ControllerWithViewBase(view);
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(this, Strings.MENU_HELP, controller, ModalDialogButtonListHelper.GetCloseButton(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue);
        }

        #region LoginConfiguration

        /// <summary>
        /// Holds the O365 user email taken from the token and the user id returned by the server.
        /// </summary>
        class O365LoginConfigCheckResult
        {
            public string O365UserEmail { get; private set; }
            public string O365UserId { get; private set; }

            public O365LoginConfigCheckResult(string o365UserEmail, string o365UserId)
            {
                O365UserEmail = o365UserEmail;
                O365UserId = o365UserId;
            }
        }

        /// <summary>
        /// Runs CheckLoginConfiguration in the background and passes its result on success. On
        /// failure, the user may be asked whether to save anyway.
        /// </summary>
        void StartLoginConfigurationChecking(Action<O365LoginConfigCheckResult> sucessfullyFinishedAction)
        {
            BackgroundWorkHelper.BackgroundWorkStarter.StartWithRet(_View, delegate(IProgressView p)
            {
                return CheckLoginConfiguration(p);
            }, delegate(Exception ex, O365LoginConfigCheckResult o365result)
            {
                if (ex == null)
                {
                    sucessfullyFinishedAction(o365result);
                }
                else
                {
                    // For an existing O365 configuration whose PIN changed, a failure without a
                    // user id only shows the error and offers no save.
                    if (CurrentConfig.IsO365Auth)
                    {
                        //If the O365 user could not be retrieved and the PIN of an existing configuration changed, only the error is shown
                        if ((o365result == null || String.IsNullOrEmpty(o365result.O365UserId)) && !IsNew && CurrentConfig.O365PIN != _OriConfig.O365PIN)
                        {
                            if (ex is HtmlException) ErrorHelper.ShowHtmlException((HtmlException)ex, null, this);
                            else MNPlatform.Inst.MessageBoxHelper.ShowError(ErrorHelper.GetErrorMessage(ex).ToString(), null, this);
                            return;
                        }
                    }
                    // An HtmlException is shown first and is then followed by the save question
                    // with no extra text. Other errors are put in front of the question text.
                    if (ex is HtmlException)
                    {
                        ErrorHelper.ShowHtmlException((HtmlException)ex, () => ShowSaveAnywayQuestion(String.Empty, sucessfullyFinishedAction, o365result), this);
                    }
                    else
                    {
                        ShowSaveAnywayQuestion(ErrorHelper.GetErrorMessage(ex) + "\n ", sucessfullyFinishedAction, o365result);
                    }
                }
            });
        }

        /// <summary>
        /// o365UserId holds the whole check result and may be null. Answering no leaves the editor
        /// open.
        /// </summary>
        private void ShowSaveAnywayQuestion(string errorMessage, Action<O365LoginConfigCheckResult> sucessfullyFinishedAction, O365LoginConfigCheckResult o365UserId)
        {
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.WARNING_TITLE, errorMessage + Strings.LOGIN_CONFIG_SAVE_FAILED, yes =>
            {
                if (yes)
                {
                    sucessfullyFinishedAction(o365UserId);
                }
            }
            , this);
        }

        /// <summary>
        /// Connects with the edited configuration to read the schema id, which is the whole check
        /// when O365 is not used. With O365 it first gets a token and afterwards fetches the user
        /// id.
        /// </summary>
        private O365LoginConfigCheckResult CheckLoginConfiguration(IProgressView progressView)
        {
            progressView.ProgressMessage = Strings.PLEASE_WAIT;
            O365AuthResult o365AuthResult = null;
            if (CurrentConfig.IsO365Auth)
            {
                var authenticator = MNPlatform.Inst.CreateADAuthenticatorFunc(CurrentConfig);
                // The user passed to GetToken comes from the edited configuration or, for an
                // existing one, from its stored setting.
                o365AuthResult = authenticator.GetToken(LoginConfigurationHelper.GetO365User(CurrentConfig, _OriConfig, IsNew));
            }
            
            var serverCaller = new ServerCaller(CurrentConfig, null, null, o365AuthResult);
            string schemaId;
            try
            {
                schemaId = serverCaller.GetSchemaId(5, false, false);
            }
            catch (O365AuthenticationFailedException ex)
            {
                // An O365 authentication failure is logged and reported as an
                // InvalidCredentialsException.
                Trace.LogError(ex);
                throw new InvalidCredentialsException();
            }

            // Without O365 the result is null. With O365 the schema id must be at least 4.9,
            // compared per component by Version, so "4.10" passes and "4.8" throws.
            if (!CurrentConfig.IsO365Auth) return null;

            //Allowed only from 4.9
            if (new Version("4.9") > new Version(schemaId)) throw new Exception(Strings.O365_DOES_NOT_ALLOWED);
            
            // The result pairs the token's user with the user id returned by the server.
            string user_id = serverCaller.GetUserId();
            return new O365LoginConfigCheckResult(o365AuthResult.User, user_id);
        }

        #endregion

        #endregion

        #region +++++++++++++++ Private properties +++++++++++++++

        #endregion

        #region +++++++++++++++ Private variables +++++++++++++++

        ILoginConfigurationView _View;

        /// <summary>
        /// Snapshot of the stored configuration taken at start; it is blank for new, imported or
        /// copied configurations.
        /// </summary>
        LoginConfiguration _OriConfig;
        /// <summary>
        /// Device settings imported after saving; null when none were supplied.
        /// </summary>
        DeviceSettingsXML _DeviceSettingsXML;
        #endregion
    }
}
