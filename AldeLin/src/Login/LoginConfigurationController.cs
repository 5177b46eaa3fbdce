/*
 * Drives the modal editor for one login configuration: it loads the configuration into the view
 * and, on Save, reads back the edited values. It validates the name and fields, then checks the
 * server connection on a background thread before storing. The stored result depends on whether
 * the configuration is new, whether only its name changed, or whether its login parameters
 * changed. _OriConfig holds the baseline that these decisions are measured against. CurrentConfig
 * holds the working copy, which each step replaces or mutates. The same controller also handles
 * copy, delete, QR sharing, device settings import and export, and the static server check that
 * tells OData from the other protocol.
 */
using AldeLin.Database;
using AldeLin.PushNotification;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using AldeLin.WebService;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Exceptions;
using System;
using System.Collections.Generic;

namespace AldeLin.Login
{
    public class LoginConfigurationController : ControllerBase
    {
        /// <summary>
        /// Menu item ids passed to MNMenuItem and compared by string in HandleActionClicked, so
        /// each id must be unique among these five.
        /// </summary>
        private const string MENU_ID_IMPORT = "MENU_ID_IMPORT";
        private const string MENU_ID_EXPORT = "MENU_ID_EXPORT";
        private const string MENU_ID_COPY = "MENU_ID_COPY";
        private const string MENU_ID_DELETE = "MENU_ID_DELETE";
        private const string MENU_ID_SHARE_QR = "MENU_ID_SHARE_QR";

        private ILoginConfigurationView _View;
        /// <summary>
        /// Baseline copy used by IsNew, by the rename and changed-parameter comparison in
        /// FinishSaving, by the check and by delete, export and import.
        /// </summary>
        private LoginConfiguration _OriConfig;
        /// <summary>
        /// When set, device settings from this XML are imported into the saved configuration in
        /// CloseViaSave before the dialog hides.
        /// </summary>
        private DeviceSettingsXML _DeviceSettingsXML;

        /// <summary>
        /// Working configuration; it is replaced by the view's values on Save and on Copy, and is
        /// set to null after a delete.
        /// </summary>
        public LoginConfiguration CurrentConfig { get; private set; }

        /// <summary>
        /// An empty baseline name marks a configuration that has never been stored, so Save adds it
        /// instead of updating or renaming it.
        /// </summary>
        private bool IsNew { get { return string.IsNullOrEmpty(_OriConfig.ConfigurationName); } }

        /// <summary>
        /// Tells how the editor ended, Save or Delete; it is set just before the dialog is hidden.
        /// </summary>
        public LoginConfigurationEditorClosedType ClosedType { get; private set; }

        /// <summary>
        /// Set once Copy has turned this editor into a new unsaved copy.
        /// </summary>
        public bool Copied { get; private set; }

        public LoginConfigurationController(ILoginConfigurationView view, LoginConfiguration config, bool isFromImport, DeviceSettingsXML deviceSettingsXML)
            : base(view)
        {
            _View = view;
            SetConfiguration(config, isFromImport);

            _View.Init(OnActionsClicked, OnHelpClicked);

            // The view gets a separate configuration built from CurrentConfig, with its Password
            // cleared when SavePassword is off, so a password that is not meant to be kept is not
            // shown.
            LoginConfiguration configNoPassword = new LoginConfiguration(CurrentConfig);
            if (!configNoPassword.SavePassword)
            {
                configNoPassword.Password = string.Empty;
            }
            // New configurations get the Copy label because OnActionsClicked copies directly
            // instead of opening the action menu when IsNew.
            _View.SetConfiguration(configNoPassword, IsNew ? Strings.COPY_BUTTON_TEXT : Strings.SETTINGS_ACTIONS);

            _DeviceSettingsXML = deviceSettingsXML;
        }

        private void SetConfiguration(LoginConfiguration config, bool isFromImport)
        {
            CurrentConfig = config;
            // On import the baseline is a default-constructed configuration rather than the
            // imported one, so later comparisons and IsNew are made against that default.
            _OriConfig = new LoginConfiguration(isFromImport ? new LoginConfiguration() : config);
        }

        internal List<ModalDialogButton> GetButtons()
        {
            // The Save callback returns false. The dialog is hidden later by CloseViaSave or
            // FinishDeletion, after the asynchronous check and save steps end.
            return new List<ModalDialogButton>()
            {
                new ModalDialogButtonText(Strings.MENU_SAVE, null, delegate(MNRect rect) { Save(); return false; } ),
                new ModalDialogButtonText(ModalDialogButtonType.Cancel)
            };
        }

        private void Save()
        {
            // The wrapper only catches exceptions thrown while this delegate runs; the check's
            // callback runs later, so FinishSaving wraps itself again.
            CallLoginConfigurationManagerFunction(delegate
            {
                CurrentConfig = _View.GetConfiguration();
                // The name is normalised through GetConfigName before the duplicate check, so the
                // stored name and the checked name are the same.
                CurrentConfig.ConfigurationName = LoginConfigurationManager.GetConfigName(CurrentConfig.ConfigurationName);

                // The name check runs only for new or renamed configurations; an unchanged name
                // would otherwise clash with its own stored entry. Its failures reach the user as
                // messages through the wrapper's catch blocks.
                if (IsNew || _OriConfig.ConfigurationName != CurrentConfig.ConfigurationName)
                {
                    LoginConfigurationManager.Instance.CheckName(CurrentConfig.ConfigurationName);
                }

                if (!LoginConfigurationHelper.CheckLoginConfigurationFields(CurrentConfig, false, this))
                {
                    // Invalid fields stop the save before any server call is made.
                    return;
                }

                StartLoginConfigurationChecking(delegate (LoginConfigCheckResult checkResult)
                {
                    FinishSaving(checkResult);
                });
            });
        }

        private void FinishSaving(LoginConfigCheckResult loginConfigCheckResult)
        {
            CallLoginConfigurationManagerFunction(delegate
            {
                // A new configuration that already carries an O365 user id (for example one filled
                // in from an import) asks for confirmation when the server reports a different
                // user id. On yes, the server's user replaces it.
                if (IsNew && !string.IsNullOrEmpty(CurrentConfig.O365UserID) && loginConfigCheckResult != null && loginConfigCheckResult.O365UserId != CurrentConfig.O365UserID)
                {
                    ShowLoginParamaterChanged(delegate 
                    {
                        StoreLoginConfigCheckResultToCurrentConfig(loginConfigCheckResult);
                        LoginConfigurationManager.Instance.Add(CurrentConfig, string.Empty, CurrentConfig.ConfigurationName);
                        CloseViaSave();
                    });
                    return;
                }

                // A null result comes from the save-anyway path after a failed check; the O365 and
                // OData fields are then left as they are.
                if (loginConfigCheckResult != null)
                {
                    StoreLoginConfigCheckResultToCurrentConfig(loginConfigCheckResult);
                }

                if (IsNew)
                {
                    LoginConfigurationManager.Instance.Add(CurrentConfig, string.Empty, CurrentConfig.ConfigurationName);
                    CloseViaSave();
                    return;
                }

                // Equals here ignores the name, because the branch below handles a changed name.
                // When only the name changed, the profile's directory and its push hub
                // registration move to the new name and the stored data is kept.
                if (_OriConfig.Equals(CurrentConfig, false))
                {
                    if (_OriConfig.ConfigurationName != CurrentConfig.ConfigurationName)
                    {
                        LoginConfigurationManager.Instance.RenameDirectory(_OriConfig.ConfigurationName, CurrentConfig.ConfigurationName);
                        // The old entry is removed before the new one is added, so the manager
                        // never holds both names for the same profile.
                        LoginConfigurationManager.Instance.Remove(_OriConfig.ConfigurationName);
                        LoginConfigurationManager.Instance.Add(CurrentConfig, string.Empty, CurrentConfig.ConfigurationName, false);
                        PushNotificationHelper.UpdatePushNotificationHubConfigName(_OriConfig.ConfigurationName, CurrentConfig.ConfigurationName);
                    }
                    else
                    {
                        LoginConfigurationManager.Instance.Update(CurrentConfig, string.Empty, CurrentConfig.ConfigurationName);
                    }

                    // Calendar data is reset for the original name once the permission state is
                    // known; the dialog closes only if that background reset succeeds, otherwise
                    // the error is shown and the editor stays open.
                    if (MNPlatform.Inst.PlatformBehavior.IsCalendarIntegrationSupported)
                    {
                        Calendar.CalendarIntegration.IsEnabled
                        (
                            delegate(bool isPermissionToCalendarGranted)
                            {
                                BackgroundWorkStarter.Start
                                (
                                    _View,
                                    delegate (IProgressView p)
                                    {
                                        p.ProgressMessage = Strings.PLEASE_WAIT;
                                        using (IAppDBManager manager = MNPlatform.Inst.CreateAppDBManager())
                                        {
                                            MNPlatform.Inst.CalendarManager.Reset(_OriConfig.ConfigurationName, manager, isPermissionToCalendarGranted);
                                        }
                                    },
                                    delegate(Exception ex)
                                    {
                                        if (ex != null)
                                        {
                                            MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message, null, this);
                                        }
                                        else
                                        {
                                            CloseViaSave();
                                        }
                                    }
                                );
                            }
                        );
                    }
                    else
                    {
                        CloseViaSave();
                    }
                }
                else 
                {
                    // Changed login parameters discard the profile's stored data, so the user must
                    // confirm first; on no, nothing is saved and the editor stays open.
                    ShowLoginParamaterChanged(delegate 
                    {
                        // Without a check result the old O365 identity can no longer be trusted,
                        // so it is cleared rather than kept.
                        if (CurrentConfig.IsO365Auth && loginConfigCheckResult == null)
                        {
                            CurrentConfig.O365UserID = string.Empty;
                            CurrentConfig.O365User = string.Empty;
                        }

                        // PINs are cleared because they belong to the previous login parameters.
                        CurrentConfig.O365PIN = string.Empty;

                        CurrentConfig.PIN = string.Empty;

                        LoginParamaterChangedSaveAction();
                    });
                }
            });
        }

        private void StoreLoginConfigCheckResultToCurrentConfig(LoginConfigCheckResult loginConfigCheckResult)
        {
            // Copies the server's answer into CurrentConfig and marks OData as checked, so the
            // protocol choice is stored with the configuration.
            CurrentConfig.O365UserID = loginConfigCheckResult.O365UserId;
            CurrentConfig.O365User = loginConfigCheckResult.O365UserEmail;
            CurrentConfig.IsOData = loginConfigCheckResult.IsOData;
            CurrentConfig.IsODataChecked = true;
        }

        private void LoginParamaterChangedSaveAction()
        {
            BackgroundWorkStarter.Start
            (
                _View,
                delegate (IProgressView p)
                {
                    p.ProgressMessage = Strings.PLEASE_WAIT;
                    // Unlike a rename, this deletes the old profile directory, so data stored
                    // under the old name is not carried over.
                    LoginConfigurationManager.Instance.DeleteDirectory(_OriConfig.ConfigurationName);
                    LoginConfigurationManager.Instance.Remove(_OriConfig.ConfigurationName);
                    LoginConfigurationManager.Instance.Add(CurrentConfig, string.Empty, CurrentConfig.ConfigurationName);

                    if (MNPlatform.Inst.PlatformBehavior.IsCalendarIntegrationSupported)
                    {
                        // This runs inside the background work, so the bool return value of
                        // IsEnabled is used here instead of a callback.
                        bool isPermissionToCalendarGranted = Calendar.CalendarIntegration.IsEnabled(null);
                        using (IAppDBManager manager = MNPlatform.Inst.CreateAppDBManager())
                        {
                            MNPlatform.Inst.CalendarManager.Reset(_OriConfig.ConfigurationName, manager, isPermissionToCalendarGranted);
                        }
                    }
                },
                delegate(Exception ex)
                {
                    if (ex != null)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message, null, this);
                    }
                    else
                    {
                        CloseViaSave();
                    }
                }
            );
        }

        private void ShowLoginParamaterChanged(Action action)
        {
            // Runs the action only on yes; on no the question just closes.
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.LOGIN_PARAMETERS_CHANGED,
                delegate(bool yes)
                {
                    if (!yes)
                    {
                        return;
                    }

                    action();
                }, this);
        }

        private void CloseViaSave()
        {
            // ClosedType is set first so it already reads Save when the dialog is hidden, whether
            // directly or after the import.
            ClosedType = LoginConfigurationEditorClosedType.Save;
            if (_DeviceSettingsXML != null)
            {
                // With device settings pending, the dialog is hidden only from the import's
                // completion callback.
                new DeviceSettingsHelper().Import(this, CurrentConfig, _DeviceSettingsXML, false,
                    delegate
                    {
                        MNPlatform.Inst.ModalDialogHandler.HideModalDialog(this);
                    }, false, false);

            }
            else
            {
                MNPlatform.Inst.ModalDialogHandler.HideModalDialog(this);
            }
        }

        /// <summary>
        /// Turns name errors from the configuration manager into specific messages; any other
        /// exception goes to ErrorHelper, so none escapes to the caller.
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
            catch (Exception e)
            {
                ErrorHelper.ShowError(e, null, this);
            }
        }

        private void Delete()
        {
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.DELETE_QUESTION
            , delegate (bool yes)
                {
                    if (!yes)
                    {
                        return;
                    }

                    // A new configuration has nothing stored, so deleting it only closes the
                    // editor with ClosedType Delete.
                    if (!IsNew)
                    {
                        LoginConfigurationManager.Instance.DeleteDirectory(_OriConfig.ConfigurationName);
                        LoginConfigurationManager.Instance.Remove(_OriConfig.ConfigurationName);

                        using (IAppDBManager db = MNPlatform.Inst.CreateAppDBManager())
                        {
                            // The notification hub entry for the old name is deleted together with
                            // the profile's directory and manager entry.
                            db.DeleteNotificationHub(_OriConfig.ConfigurationName);

                            if (MNPlatform.Inst.PlatformBehavior.IsCalendarIntegrationSupported)
                            {
                                Calendar.CalendarIntegration.IsEnabled(
                                    delegate(bool isPermissionToCalendarGranted)
                                    {
                                        MNPlatform.Inst.CalendarManager.Reset(_OriConfig.ConfigurationName, db, isPermissionToCalendarGranted);
                                        FinishDeletion();
                                    }
                                    );
                            }
                            else
                            {
                                FinishDeletion();
                            }
                        }
                    }
                    else
                    {
                        FinishDeletion();
                    }

                }, this);
        }

        private void FinishDeletion()
        {
            // CurrentConfig becomes null, so code that reads it after a delete must allow for
            // null.
            CurrentConfig = null;
            ClosedType = LoginConfigurationEditorClosedType.Delete;
            MNPlatform.Inst.ModalDialogHandler.HideModalDialog(this);
        }

        private void OnActionsClicked(MNRect rect)
        {
            // New configurations have no action menu; the button copies at once.
            if (IsNew)
            {
                OnCopyClicked();
                return;
            }

            List<MNMenuItem> items = CollectActionMenuItems();
            MNPlatform.Inst.ModalMenuHandler.Show(items, (string s) => HandleActionClicked(rect, s), null, rect);
        }

        private void HandleActionClicked(MNRect rect, string s)
        {
            // Ids that match none of the menu constants are ignored.
            if (s == MENU_ID_SHARE_QR)
            {
                OnQRShowClicked();
                return;
            }

            if (s == MENU_ID_COPY)
            {
                OnCopyClicked();
                return;
            }

            if (s == MENU_ID_DELETE)
            {
                Delete();
                return;
            }

            if (s == MENU_ID_IMPORT)
            {
                OnImportSettingsButtonClicked(rect);
                return;
            }

            if (s == MENU_ID_EXPORT)
            {
                OnExportSettingsButtonClicked(rect);
                return;
            }
        }

        private List<MNMenuItem> CollectActionMenuItems()
        {
            List<MNMenuItem> items = new List<MNMenuItem>();
            // Copy is always offered and QR sharing depends on the platform. Delete, import and
            // export need a stored configuration, and import and export also need file browsing.
            items.Add(new MNMenuItem(MENU_ID_COPY, Strings.COPY_BUTTON_TEXT));
            if (MNPlatform.Inst.PlatformBehavior.IsLoginConfigFromQRCodeSupported)
            {
                items.Add(new MNMenuItem(MENU_ID_SHARE_QR, Strings.SHARE_QR_CODE));
            }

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

        private void OnExportSettingsButtonClicked(MNRect buttonRect)
        {
            // Export and import work on the stored baseline, not on unsaved edits in the view.
            new DeviceSettingsHelper().StartExport(this, _OriConfig, buttonRect, false, null);
        }

        private void OnImportSettingsButtonClicked(MNRect buttonRect)
        {
            new DeviceSettingsHelper().StartImport(this, _OriConfig, true, false, buttonRect);
        }

        private void OnQRShowClicked()
        {
            BackgroundWorkStarter.StartWithRet
            (
                _View, 
                 delegate (IProgressView p)
                 {
                     p.ProgressMessage = Strings.PLEASE_WAIT;
                     // Unlike export, the QR code is built from the view's current, possibly
                     // unsaved, values; the background result is a path that is then shown as a
                     // picture.
                     return QRCodeGeneratorCaller.GetQRCode(_View.GetConfiguration());
                 }, 
                 delegate (Exception ex, string path)
                 {
                     if (ex != null)
                     {
                         ErrorHelper.ShowError(ex, null);
                     }
                     else
                     {
                         MNPlatform.Inst.ExtraActionHelper.DisplayPicture(null, path, false, false, null, null);
                     }
                 }
            );
        }

        private void OnCopyClicked()
        {
            // Turns the editor into a new unsaved copy: settings come from the view, while
            // identity, credentials, PINs, OData state and company id are cleared so the copy must
            // log in and be checked on its own.
            Copied = true;
            LoginConfiguration config = _View.GetConfiguration();
            CurrentConfig = new LoginConfiguration(config);
            CurrentConfig.ConfigurationName = string.Empty;
            CurrentConfig.Username = string.Empty;
            CurrentConfig.Password = string.Empty;
            CurrentConfig.O365PIN = string.Empty;
            CurrentConfig.O365UserID = string.Empty;
            CurrentConfig.O365User = string.Empty;
            CurrentConfig.PIN = string.Empty;
            CurrentConfig.IsOData = false;
            CurrentConfig.IsODataChecked = false;
            CurrentConfig.CompanyId = null;

            // A default baseline makes the later Save go down the new-configuration path, so the
            // copy is added and the original is left untouched.
            _OriConfig = new LoginConfiguration();
            _View.SetConfiguration(CurrentConfig, Strings.COPY_BUTTON_TEXT);
        }

        private void OnHelpClicked()
        {
            // Help opens as a nested full-height modal dialog owned by this controller.
            ControllerWithViewBase controller = new ControllerWithViewBase(MNPlatform.Inst.ViewFactory.CreateLoginHelpView());
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog
            (
                this, Strings.MENU_HELP, controller, ModalDialogButtonListHelper.GetCloseButton(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, null, false
            );
        }

        private void StartLoginConfigurationChecking(Action<LoginConfigCheckResult> sucessfullyFinishedAction)
        {
            // The check runs on a background thread; the second delegate receives either an
            // exception or the result.
            BackgroundWorkStarter.StartWithRet
            (
                _View,
                
                delegate (IProgressView p)
                {
                    return CheckLoginConfiguration(p);
                },
                
                delegate (Exception ex, LoginConfigCheckResult checkResult)
                {
                    if (ex == null)
                    {
                        sucessfullyFinishedAction(checkResult);
                        return;
                    }

                    // Any failure marks OData as unchecked, so a later save does not rely on the
                    // protocol found earlier.
                    CurrentConfig.IsODataChecked = false;

                    // An existing O365 configuration whose PIN changed and whose check returned no
                    // user id only gets the error shown, without the save-anyway option, so the
                    // edit cannot be stored unverified.
                    if (CurrentConfig.IsO365Auth &&
                        (checkResult == null || string.IsNullOrEmpty(checkResult.O365UserId)) &&
                        !IsNew && CurrentConfig.O365PIN != _OriConfig.O365PIN)
                    {
                        if (ex is HtmlException)
                        {
                            ErrorHelper.ShowHtmlException(((HtmlException)ex), null, this);
                        }
                        else
                        {
                            MNPlatform.Inst.MessageBoxHelper.ShowError(GetErrorMessage(ex), null, this);
                        }
                    }
                    else if (ex is HtmlException)
                    {
                            // HTML errors are shown first; the save-anyway question follows when
                            // that message is dismissed, with no extra text because the HTML
                            // already showed it.
                            ErrorHelper.ShowHtmlException
                            (
                                ((HtmlException)ex),
                                delegate ()
                                {
                                    ShowSaveAnywayQuestion(string.Empty, sucessfullyFinishedAction, checkResult);
                                },
                                this
                            );
                    }
                    else
                    {
                        // Other errors are put in front of the save-failed text in one question;
                        // the newline separates the two.
                        ShowSaveAnywayQuestion(GetErrorMessage(ex) + "\n ", sucessfullyFinishedAction, checkResult);
                    }
                }
            );
        }

        private string GetErrorMessage(Exception ex)
        {
            // A message that contains a SOAP faultstring element is passed through FaultParser;
            // any other message is returned as it is.
            string originalMessage = ErrorHelper.GetErrorMessage(ex).ToString();
            if (originalMessage.Contains("faultstring"))
            {
                return WebService.Parser.FaultParser.Parse(originalMessage);
            }
            return originalMessage;
        }

        private void ShowSaveAnywayQuestion(string errorMessage, Action<LoginConfigCheckResult> sucessfullyFinishedAction, LoginConfigCheckResult checkResult)
        {
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.WARNING_TITLE, 
                errorMessage + Strings.LOGIN_CONFIG_SAVE_FAILED,
                delegate(bool yes) 
                {
                    if (yes)
                    {
                        // When saving anyway without a password for non-O365 login, the PIN is
                        // cleared along with it.
                        if (!CurrentConfig.IsO365Auth && string.IsNullOrEmpty(CurrentConfig.Password))
                        {
                            CurrentConfig.PIN = string.Empty;
                        }

                        // Continuing passes on the failed check's result, which FinishSaving
                        // treats as "no result" when it is null.
                        sucessfullyFinishedAction(checkResult);
                    }
                }, 
                this);  
        }

        private LoginConfigCheckResult CheckLoginConfiguration(IProgressView progressView)
        {
            progressView.ProgressMessage = Strings.PLEASE_WAIT;
            // Uses the instance state (baseline, working copy and IsNew) for the static check
            // below.
            return CheckLoginConfiguration(_OriConfig, CurrentConfig, IsNew);
        }

        public static LoginConfigCheckResult CheckLoginConfiguration(LoginConfiguration oriConfig, LoginConfiguration newConfig, bool isNew)
        {
            O365AuthResult o365AuthResult = null;

            if (newConfig.IsO365Auth)
            {
                // O365 configurations get a token first; the user passed in comes from
                // LoginConfigurationHelper.GetO365User, which is given both the new and the
                // baseline configuration.
                o365AuthResult = MNPlatform.Inst.CreateADAuthenticatorFunc(newConfig).GetToken(LoginConfigurationHelper.GetO365User(newConfig, oriConfig, isNew));
            }

            // These set global monitor state, which stays in effect after the check. The defaults
            // are 5 s timeout and 10 s interval, replaced by the values stored for existing
            // configurations.
            ConnectionStateMonitor.Instance.TimeoutSec = 5;
            ConnectionStateMonitor.Instance.IntervalSec = 10;

            if(!isNew)
            {
                try
                {
                    using (ILoginSettingDatabaseManager dbManager = MNPlatform.Inst.CreateLoginSettingDBManager(newConfig))
                    {
                        ConnectionStateMonitor.Instance.TimeoutSec = ConnectionStateMonitorHelper.LoadTimeoutFromDb(dbManager);
                        ConnectionStateMonitor.Instance.IntervalSec = ConnectionStateMonitorHelper.LoadIntervalFromDb(dbManager);
                    }
                } 
                catch (Exception e)
                {
                    // If the stored values cannot be read, the error is logged and the 5 s and 10
                    // s defaults stay.
                    Trace.LogError(e);
                }
            }

            CheckODataResult checkODataResult = CheckOData(newConfig, o365AuthResult);

            if (!newConfig.IsO365Auth)
            {
                // Non-O365 logins need no version or user check, so the user fields stay null.
                return new LoginConfigCheckResult(null, null, checkODataResult.IsOData);
            }

            // O365 needs a schema of at least 4.9. A SchemaId of "4.8" is below it and throws;
            // "4.10" has minor 10 > 9 and passes. A SchemaId that Version cannot parse throws from
            // the Version constructor.
            Version minNavVersionForO365 = new Version("4.9");
            if (minNavVersionForO365 > new Version(checkODataResult.SchemaId))
            {
                throw new Exception(Strings.O365_DOES_NOT_ALLOWED);
            }

            // The user id is fetched with the caller that just succeeded, so it uses the protocol
            // found by CheckOData.
            string o365UserId = checkODataResult.ServerCaller.GetUserId();
            return new LoginConfigCheckResult(o365AuthResult.User, o365UserId, checkODataResult.IsOData);
        }

        /// <summary>
        /// Tries the non-OData protocol first and, on failure, retries once with OData. The result
        /// records which protocol answered, together with its schema id and caller.
        /// </summary>
        public static CheckODataResult CheckOData(LoginConfiguration newConfig, O365AuthResult o365AuthResult)
        {
            bool isOData = false;

            ServerCaller serverCaller = CreateServerCaller(newConfig, o365AuthResult, isOData);

            string schemaId;
            try
            {
                schemaId = GetSchemaId(serverCaller);
            }
            catch (InvalidCredentialsException)
            {
                // Bad credentials are rethrown at once; trying the other protocol would not help.
                throw;
            }
            catch (Exception e)
            {
                Trace.LogError(e);
                NAVProtocolMismatchException protocolMismatchException = e as NAVProtocolMismatchException;

                isOData = !isOData;
                serverCaller = CreateServerCaller(newConfig, o365AuthResult, isOData);
                try
                {
                    schemaId = GetSchemaId(serverCaller);
                }
                catch(Exception)
                {
                    // If both attempts fail, a protocol mismatch from the first attempt is
                    // preferred over the second error because it explains the failure better.
                    if (protocolMismatchException != null)
                    {
                        throw protocolMismatchException;
                    }
                    throw;
                }
            }
            return new CheckODataResult() { IsOData = isOData, SchemaId = schemaId, ServerCaller = serverCaller };
        }

        /// <summary>
        /// Without OData there is no company id, and null is returned. With OData the company name
        /// must be a key in the server's map, otherwise an exception is thrown.
        /// </summary>
        private static string GetCompanyId(bool isOData, string company, ServerCaller serverCaller)
        {
            if (!isOData)
            {
                return null;
            }

            string value;
            if (!serverCaller.GetCompanyIds(isOData).TryGetValue(company, out value))
            {
                throw new Exception("Company id could not found");
            }
            return value;
        }

        private static ServerCaller CreateServerCaller(LoginConfiguration config, O365AuthResult o365AuthResult, bool isOData)
        {
            // Only the configuration, the token and the protocol flag are passed; the other
            // ServerCaller arguments stay null.
            return new ServerCaller(config, null, null, o365AuthResult, isOData, null);
        }

        private static string GetSchemaId(ServerCaller serverCaller)
        {
            try { 
                // O365 authentication failures become InvalidCredentialsException, so CheckOData
                // rethrows them instead of trying the other protocol.
                return serverCaller.GetSchemaId(false, false);
            }
            catch (O365AuthenticationFailedException ex)
            {
                Trace.LogError(ex);
                throw new InvalidCredentialsException();
            }
        }
    }

    /// <summary>
    /// Server answer copied into the configuration on save; the user fields are null for non-O365
    /// logins.
    /// </summary>
    public class LoginConfigCheckResult
    {
        public string O365UserEmail { get; private set; }

        public string O365UserId { get; private set; }

        public bool IsOData { get; private set; }
        
        public LoginConfigCheckResult(string o365UserEmail, string o365UserId, bool isOData) 
        {
            O365UserEmail = o365UserEmail;
            O365UserId = o365UserId;
            IsOData = isOData;
        }
    }

    /// <summary>
    /// Carries the caller that succeeded, so CheckLoginConfiguration can reuse it for the O365 user
    /// id.
    /// </summary>
    public class CheckODataResult
    {
        public bool IsOData { get; set; }
        public string SchemaId { get; set; }
        public ServerCaller ServerCaller { get; set; }
    }
}
