/*
 * Saves the app's pages, session, open modal dialogs and message box as XML, and later rebuilds
 * the session from that data when the process starts again. A single instance made by Create holds
 * the restore flag, the registered pages controller and the last loaded AppState. The storage
 * backend is a static, replaceable handler that is file based by default. Saving builds an
 * AppState from the pages controller and the session singletons, serializes it and writes the
 * bytes; loading does the reverse and throws away data it cannot read. RestoreSession and Restore
 * read AppState.Session, so LoadAppState must have returned true before either is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using AldeLin.Database;
using AldeLin.Login;
using AldeLin.Pages;
using AldeLin.Utils;
using AldeLin.Utils.Modal;

namespace AldeLin.State
{
    public class StateRestoreHelper
    {
        #region MEMBERS

        /// <summary>
        /// Key passed to the load/save handler for saving, loading, checking and deleting, so all
        /// of these act on the same stored entry.
        /// </summary>
        private const string APP_STATE_FILE_PATH = "AppState.xml";

        /// <summary>
        /// Set by RegisterPagesController. While it is null, SaveAppState deletes any saved state
        /// instead of writing a new one.
        /// </summary>
        private PagesController _PagesController;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Assigned only by LoadAppState. It is null when nothing was saved or when the saved data
        /// could not be read.
        /// </summary>
        public AppState AppState { get; private set; }
        public bool RestoreNeeded { get; private set; }

        #endregion

        #region CREATION

        /// <summary>
        /// Both handlers are public and settable, so another singleton holder or storage backend
        /// can replace the defaults. Instance reads whatever Create last stored through
        /// InstanceHandler.
        /// </summary>
        public static ISingletonInstance<StateRestoreHelper> InstanceHandler { set; get; }
        public static ILoadSaveHandler LoadSaveHandler { set; get; }
        public static StateRestoreHelper Instance { get { return InstanceHandler.Instance; } }

        protected StateRestoreHelper(bool restoreNeeded)
        {
            RestoreNeeded = restoreNeeded;
        }

        /// <summary>
        /// Sets up the default handlers before any static member is first used.
        /// </summary>
        static StateRestoreHelper()
        {
            InstanceHandler = new SimpleSingletonInstance<StateRestoreHelper>();
            LoadSaveHandler = new FileLoadSaveHandler();
        }

        public static void Create(bool restoreNeeded)
        {
            InstanceHandler.Instance = new StateRestoreHelper(restoreNeeded);
        }

        #endregion

        #region CONTROLLERS

        public void RegisterPagesController(PagesController controller)
        {
            _PagesController = controller;
        }

        public void UnregisterPagesController()
        {
            _PagesController = null;
        }

        #endregion

        #region APP STATE

        public void SaveAppState()
        {
            SaveAppState(null, null);
        }

        /// <summary>
        /// Either argument may be null, and that part of the state is then skipped. The
        /// parameterless overload passes null for both, so it saves only pages and session.
        /// </summary>
        public void SaveAppState(ModalDialogHandlerBase modalDialogHandler, IMessageBoxHelper messageBoxHelper)
        {
            // Delete app state if no pages controller
            if (_PagesController == null)
            {
                DeleteSavedAppState();
                return;
            }

            // Create app state
            AppState appState = CreateAppState(modalDialogHandler, messageBoxHelper);

            // Serialize
            using (MemoryStream ms = new MemoryStream())
            {
                // The extra types tell XmlSerializer about ListState, CardState and
                // ModalDialogState, so it can handle them where they occur. Loading uses the same
                // list, which keeps the written and read formats matched.
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(AppState), GetAllTypes());
                XmlWriterSettings settings = new XmlWriterSettings();
                // Turning off character checking lets text with characters that are invalid in XML
                // be written without an exception. The reader also turns it off, so such data can
                // be read back.
                settings.CheckCharacters = false;
                xmlSerializer.Serialize(XmlWriter.Create(ms, settings), appState);
                LoadSaveHandler.Save(APP_STATE_FILE_PATH, ms.ToArray());
            }
        }

        /// <summary>
        /// Calls _PagesController.GetState and reads SessionManager.Instance, so it needs a
        /// registered controller and a live session. The login configuration stored here is a copy
        /// of the current one, except that the value passed between SSL and SavePassword is an
        /// empty string.
        /// </summary>
        public AppState CreateAppState(ModalDialogHandlerBase modalDialogHandler, IMessageBoxHelper messageBoxHelper)
        {
            // Create app state
            AppState appState = new AppState();
            // Set to true on every state built here.
            appState.LoggedIn = true;
            appState.Pages = _PagesController.GetState();

            // Session
            appState.Session = new SessionState();
            appState.Session.CurrentConnectionMode = ConnectionStateManager.Inst.CurrentConnectionMode;

            // User infos are copied entry by entry into the new session state instead of the
            // session's own collection being stored.
            foreach (KeyValuePair<string, string> kvp in SessionManager.Instance.UserInfos)
            {
                appState.Session.UserInfos.Add(kvp.Key, kvp.Value);
            }
            appState.Session.GeneralSetting = SessionManager.Instance.GeneralSetting;

            // Login configuration
            appState.Session.LoginConfiguration = new LoginConfiguration(
                                                    SessionManager.Instance.LoginConfiguration.ConfigurationName,
                                                    SessionManager.Instance.LoginConfiguration.Username,
                                                    SessionManager.Instance.LoginConfiguration.Language,
                                                    SessionManager.Instance.LoginConfiguration.Server,
                                                    SessionManager.Instance.LoginConfiguration.Domain,
                                                    SessionManager.Instance.LoginConfiguration.Company,
                                                    SessionManager.Instance.LoginConfiguration.Tenant,
                                                    SessionManager.Instance.LoginConfiguration.Instance,
                                                    SessionManager.Instance.LoginConfiguration.SSL,
                                                    string.Empty,
                                                    SessionManager.Instance.LoginConfiguration.SavePassword,
                                                    SessionManager.Instance.LoginConfiguration.IsO365Auth,
                                                    SessionManager.Instance.LoginConfiguration.O365TenantID,
                                                    SessionManager.Instance.LoginConfiguration.O365AppID,
                                                    SessionManager.Instance.LoginConfiguration.O365RedirectUri,
                                                    SessionManager.Instance.LoginConfiguration.O365AppIDUri,
                                                    SessionManager.Instance.LoginConfiguration.O365PIN,
                                                    SessionManager.Instance.LoginConfiguration.O365UserID,
                                                    SessionManager.Instance.LoginConfiguration.O365User);

            // Modal dialogs
            if (modalDialogHandler != null)
            {
                // Dialog states are stored by their integer key through the indexer, so a repeated
                // key overwrites the earlier entry instead of throwing.
                foreach (KeyValuePair<int, ModalDialogState> kvp in modalDialogHandler.GetState())
                {
                    appState.ModalDialogs[kvp.Key] = kvp.Value;
                }
            }

            // MessageBox
            if (messageBoxHelper != null)
            {
                appState.MessageBox = messageBoxHelper.GetState();
            }

            return appState;
        }

        /// <summary>
        /// Returns true only when a saved state existed and was read into AppState. A failed load
        /// leaves AppState null.
        /// </summary>
        public bool LoadAppState()
        {
            AppState = LoadAppState(LoadSaveHandler);

            if (AppState == null)
            {
                return false;
            }

            return true;
        }

        private static Type[] GetAllTypes()
        {
            List<Type> allTypes = new List<Type>();
            allTypes.Add(typeof (ListState));
            allTypes.Add(typeof (CardState));
            allTypes.Add(typeof (ModalDialogState));
            return allTypes.ToArray();
        }

        /// <summary>
        /// Returns null when nothing is saved. On any read or deserialize error, it logs the error,
        /// shows it, tries to delete the saved entry so the next launch does not fail the same way,
        /// and returns null.
        /// </summary>
        private static AppState LoadAppState(ILoadSaveHandler loadSaveHandler)
        {
            if (!loadSaveHandler.IsSaved(APP_STATE_FILE_PATH))
            {
                return null;
            }

            try
            {
                byte[] content = loadSaveHandler.Load(APP_STATE_FILE_PATH);

                using (MemoryStream ms = new MemoryStream(content))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof (AppState), GetAllTypes());
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.CheckCharacters = false;
                    return (AppState) xmlSerializer.Deserialize(XmlReader.Create(ms, settings));
                }
            }
            catch (System.Exception e)
            {
                Trace.LogError(e);
                ErrorHelper.ShowError(e);

                // This delete has its own try so that a failure while cleaning up is only logged
                // and cannot escape the outer catch.
                try
                {
                    loadSaveHandler.DeleteSaved(APP_STATE_FILE_PATH);
                }
                catch (System.Exception inner)
                {
                    Trace.LogError(inner);
                }

                return null;
            }
        }

        #endregion

        #region SESSION

        /// <summary>
        /// The login configuration comes from the one selected in the settings database, not from
        /// the copy in AppState. AppState supplies the user infos, general setting and connection
        /// mode.
        /// </summary>
        public void RestoreSession()
        {
            // Login configuration
            LoginConfiguration loginConfiguration;
            using (ISettingDBManager db = MNPlatform.Inst.CreateSettingDBManager())
            {
                var selectedConfigName = db.LoadSetting("LoginConfigSelectedName");
                loginConfiguration = new LoginConfiguration(LoginConfigurationHelper.GetConfiguration(selectedConfigName));

                // When the password is not meant to be kept, the rebuilt configuration has an
                // empty password.
                if (!loginConfiguration.SavePassword)
                {
                    loginConfiguration.Password = string.Empty;
                }
            }

            //Get o365 token
            string o365Token;
            // The token is read from the database tied to this login configuration, which is why
            // the configuration is resolved first.
            using (ILoginSettingDatabaseManager db = MNPlatform.Inst.CreateLoginSettingDBManager(loginConfiguration))
            {
                o365Token = db.LoadSetting("O365Token");
            }

            //Restore Session Manager
            O365AuthResult authResult = new O365AuthResult(o365Token, LoginConfigurationHelper.GetO365User(loginConfiguration, null));
            // SessionManager.Create must run before the lines below, since they write to
            // SessionManager.Instance. Initialized is set last, after the configuration for the
            // saved connection mode has been loaded.
            SessionManager.Create(loginConfiguration, new DatabaseManagerUtils(loginConfiguration).GetActiveLiveDbType(), authResult);
            SessionManager.Instance.UserInfos = AppState.Session.UserInfos;
            SessionManager.Instance.GeneralSetting = AppState.Session.GeneralSetting;
            SessionManager.Instance.InitWithConfiguration(new Configuration(new SchemaHandler(loginConfiguration).Load(AppState.Session.CurrentConnectionMode)));
            SessionManager.Instance.Initialized = true;
        }

        #endregion
        #region STATE

        public bool IsAppStateSaved()
        {
            return LoadSaveHandler.IsSaved(APP_STATE_FILE_PATH);
        }

        public void DeleteSavedAppState()
        {
            LoadSaveHandler.DeleteSaved(APP_STATE_FILE_PATH);
        }

        /// <summary>
        /// Returns false when nothing is loaded or the saved session has no login configuration.
        /// Otherwise it returns the result of Equals against the current session's configuration,
        /// with true as the second argument.
        /// </summary>
        public bool CompareLoginConfiguration()
        {
            if (AppState == null || AppState.Session.LoginConfiguration == null)
            {
                return false;
            }

            if (!AppState.Session.LoginConfiguration.Equals(SessionManager.Instance.LoginConfiguration, true))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// RestoreSession must run first, because GPS tracking and the JavaScript engine both use
        /// SessionManager.Instance and its Configuration.
        /// </summary>
        public void Restore()
        {
            RestoreSession();
            if (MNPlatform.Inst.PlatformBehavior.IsGPSSupported)
            {
                SessionManager.Instance.GPSTrackingManager.Start(true);
            }
            if (MNPlatform.Inst.PlatformBehavior.IsJSSupported)
            {
                SessionManager.Instance.JavaScriptExecutor.InitEngine(SessionManager.Instance.Configuration.Pages, AppState.Session.CurrentConnectionMode);
            }
            SuspendHandler.StartServices();
            // Created last, with the saved connection mode and the current online status of the
            // connection monitor.
            ConnectionStateManager.Create(AppState.Session.CurrentConnectionMode, AldeLin.WebService.ConnectionStateMonitor.Instance.IsOnline);
        }

        #endregion
    }
}
