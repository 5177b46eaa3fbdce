/*
 * Saves the app's pages, session, open dialogs and message box as XML bytes through a replaceable
 * load/save handler. On start-up it reads that state back, rebuilds the session and services from
 * it, and hands it to a view factory. The single helper lives in a replaceable singleton handler
 * that Create fills. Saving writes something only when a PagesController is registered and the
 * session is initialized. Loading deletes a found file whether or not it parsed, and Restore
 * depends on AppState having been loaded first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using AldeLin.Database;
using AldeLin.List;
using AldeLin.Login;
using AldeLin.Pages;
using AldeLin.Utils;
using AldeLin.Utils.Modal;

namespace AldeLin.State
{
  public class StateRestoreHelper
  {
    /// <summary>
    /// This is the only key used with LoadSaveHandler, so there is a single saved-state slot.
    /// </summary>
    private const string APP_STATE_FILE_PATH = "AppState.xml";

    private PagesController _PagesController;
    public AppState AppState { get; private set; }
    /// <summary>
    /// Set only from Create's argument; nothing in this class reads it.
    /// </summary>
    public bool RestoreNeeded { get; private set; }

    /// <summary>
    /// Both are settable, so the singleton storage and the storage backend can be replaced after
    /// the static constructor installs the defaults.
    /// </summary>
    public static ISingletonInstance<StateRestoreHelper> InstanceHandler { get; set; }
    public static ILoadSaveHandler LoadSaveHandler { get; set; }

    public static StateRestoreHelper Instance
    {
      get
      {
        // This getter creates nothing; it returns whatever the handler holds, which Create sets.
        return InstanceHandler.Instance;
      }
    }

    /// <summary>
    /// Protected, so instances come from Create or from a subclass.
    /// </summary>
    protected StateRestoreHelper(bool restoreNeeded)
    {
      RestoreNeeded = restoreNeeded;
    }

    static StateRestoreHelper()
    {
      InstanceHandler = new SimpleSingletonInstance<StateRestoreHelper>();
      LoadSaveHandler = new FileLoadSaveHandler();
    }

    public static void Create(bool restoreNeeded)
    {
      // Replaces any earlier helper, together with its registered controller and loaded AppState.
      InstanceHandler.Instance = new StateRestoreHelper(restoreNeeded);
    }

    public void RegisterPagesController(PagesController controller)
    {
      _PagesController = controller;
    }

    public void UnregisterPagesController()
    {
      _PagesController = null;
    }

    #region States

    public void SaveAppState()
    {
      SaveAppState(null, null);
    }

    public void SaveAppState(ModalDialogHandlerBase modalDialogHandler, IMessageBoxHelper messageBoxHelper)
    {
      // With no pages controller there is nothing to save, so any earlier saved state is removed
      // instead.
      if (_PagesController == null)
      {
        DeleteSavedAppState();
        return;
      }

      // CreateAppState reads SessionManager.Instance throughout, so with an uninitialized session
      // the existing file is left untouched and only an error is logged.
      if (!SessionManager.Instance.Initialized)
      {
        Trace.LogError("StateRestoreHelper:: Session manager is not initialized!");
        return;
      }

      AppState appState = CreateAppState(modalDialogHandler, messageBoxHelper);
      if (appState == null)
      {
        return;
      }

      using (MemoryStream stream = new MemoryStream())
      {
        // Saving and loading both pass GetAllTypes, so the two serializers know the same extra
        // types.
        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(AppState), GetAllTypes());
        XmlWriterSettings settings = new XmlWriterSettings();
        // With CheckCharacters off, the writer does not throw on characters outside the XML
        // character range, and the reader uses the same setting to read them back.
        settings.CheckCharacters = false;
        serializer.Serialize(XmlWriter.Create(stream, settings), appState);

        // The whole document is handed over as one byte array; how and where it is stored is up to
        // LoadSaveHandler.
        LoadSaveHandler.Save(APP_STATE_FILE_PATH, stream.ToArray());
      }
    }

    /// <summary>
    /// Builds the snapshot from the registered controller and the current SessionManager, so
    /// RegisterPagesController must have run first. Either handler argument may be null, in which
    /// case that part is left out.
    /// </summary>
    public AppState CreateAppState(ModalDialogHandlerBase modalDialogHandler, IMessageBoxHelper messageBoxHelper)
    {
      AppState appState = new AppState();

      appState.Version = 6;
      appState.LoggedIn = true;
      appState.Pages = _PagesController.GetState();
      appState.Session = new SessionState();
      // The query id is read from the backup database's settings, not from the session.
      appState.Session.QueryId = SessionManager.Instance.BackupDatabaseManager.LoadSetting(MNPlatform.Inst.PlatformBehavior.SETTINGS_QUERY_ID);
      appState.Session.CurrentConnectionMode = ConnectionStateManager.Inst.CurrentConnectionMode;
      // On a new SessionState, UserInfos starts as an empty dictionary on first access, and each
      // entry is added to it.
      foreach (KeyValuePair<string, string> userInfo in SessionManager.Instance.UserInfos)
      {
        appState.Session.UserInfos.Add(userInfo.Key, userInfo.Value);
      }

      appState.Session.GeneralSetting = SessionManager.Instance.GeneralSetting;

      // The login configuration is rebuilt field by field. Two positional arguments are passed
      // String.Empty instead of being copied from the session, so those slots are saved empty.
      appState.Session.LoginConfiguration = new LoginConfiguration(
          SessionManager.Instance.LoginConfiguration.ConfigurationName,
          SessionManager.Instance.LoginConfiguration.Username,
          SessionManager.Instance.LoginConfiguration.Language, SessionManager.Instance.LoginConfiguration.Server,
          SessionManager.Instance.LoginConfiguration.Domain, SessionManager.Instance.LoginConfiguration.Company,
          SessionManager.Instance.LoginConfiguration.CompanyId, SessionManager.Instance.LoginConfiguration.Tenant,
          SessionManager.Instance.LoginConfiguration.Instance, SessionManager.Instance.LoginConfiguration.SSL,
          String.Empty,
          SessionManager.Instance.LoginConfiguration.SavePassword, String.Empty,
          SessionManager.Instance.LoginConfiguration.IsO365Auth,
          SessionManager.Instance.LoginConfiguration.O365TenantID, SessionManager.Instance.LoginConfiguration.O365AppID,
          SessionManager.Instance.LoginConfiguration.O365RedirectUri, SessionManager.Instance.LoginConfiguration.O365AppIDUri,
          SessionManager.Instance.LoginConfiguration.O365PIN, SessionManager.Instance.LoginConfiguration.O365UserID,
          SessionManager.Instance.LoginConfiguration.O365User,
          SessionManager.Instance.LoginConfiguration.IsConnectionReuseDisabled, SessionManager.Instance.LoginConfiguration.IsOData,
          SessionManager.Instance.LoginConfiguration.IsODataChecked, SessionManager.Instance.LoginConfiguration.O365SecretKey
      );

      if (modalDialogHandler != null)
      {
        // The indexer overwrites a repeated dialog key instead of throwing as Add would.
        foreach (KeyValuePair<int, ModalDialogState> state in modalDialogHandler.GetState())
        {
          appState.ModalDialogs[state.Key] = state.Value;
        }
      }

      if (messageBoxHelper != null)
      {
        appState.MessageBox = messageBoxHelper.GetState();
      }

      // ToList takes a copy of the feature sequence as it is at save time.
      appState.Session.Features = SessionManager.Instance.Features.ToList();
      return appState;
    }

    /// <summary>
    /// Returns false when nothing is saved, or when loading fails, in which case it deletes the
    /// saved state. On success it restores the session and services and then passes AppState to
    /// createPagesView.
    /// </summary>
    public bool LoadStateIfAvailable(Action<AppState> createPagesView)
    {
      Trace.LogDebug("StateRestoreHelper::LoadStateIfAvailable: called");
      if (!IsAppStateSaved())
      {
        Trace.LogDebug("StateRestoreHelper::LoadStateIfAvailable: app state not saved");
        return false;
      }

      if (LoadStateAndInitStyle())
      {
        // Restore runs before the callback so the session and connection manager exist by the time
        // createPagesView receives AppState.
        Restore();

        createPagesView.Invoke(AppState);
        return true;
      }

      Trace.LogDebug("StateRestoreHelper::LoadStateIfAvailable: delete app state");
      DeleteSavedAppState();
      return false;
    }

    public bool LoadStateAndInitStyle()
    {
      // The default error reporter queues the error display through MNPlatform.Inst.BeginInvoke
      // rather than showing it during the load.
      return LoadStateAndInitStyle(error => 
      {
        MNPlatform.Inst.BeginInvoke(() => ErrorHelper.ShowError(new Exception(error), null));
      });
    }

    public bool LoadStateAndInitStyle(Action<string> showError)
    {
      // Theme setup reads AppState.Session.LoginConfiguration, which exists only after this load
      // has set AppState.
      if (LoadAndDeleteAppState(showError))
      {
        // The login-settings database is opened only for theme initialization and is disposed
        // before the config styles are applied.
        using (ILoginSettingDatabaseManager db = MNPlatform.Inst.CreateLoginSettingDBManager(AppState.Session.LoginConfiguration))
        {
          ThemeManager.Instance.Initialize(db);
        }
        ThemeManager.Instance.ApplyConfigStyles(AppState.Session.LoginConfiguration.ConfigurationName);

        return true;
      }

      return false;
    }

    public bool LoadAndDeleteAppState(Action<string> showError)
    {
      // AppState is overwritten even with null, so a failed load clears any earlier state.
      AppState = LoadAndDeleteAppState(LoadSaveHandler, showError);
      if (AppState == null)
      {
        return false;
      }

      // Only the config style is initialized here; LoadStateAndInitStyle goes on to the full theme
      // setup.
      ThemeManager.Instance.InitConfigStyle(AppState.Session.LoginConfiguration.ConfigurationName);

      return true;
    }

    /// <summary>
    /// Extra types passed to both serializers. Writing and reading have to use the same list, or
    /// saved files may fail to load.
    /// </summary>
    private static Type[] GetAllTypes()
    {
      List<Type> types = new List<Type>()
        {
          typeof(ListState),
          typeof(CardState),
          typeof(ModalDialogState)
        };
      return types.ToArray();
    }

    /// <summary>
    /// Returns null when nothing is saved or when parsing fails; a parse failure is logged and
    /// reported through showError. Once a file is found, the finally block deletes it whether or
    /// not parsing succeeded. A failing delete is only logged, so the caller still gets the parsed
    /// state.
    /// </summary>
    private static AppState LoadAndDeleteAppState(ILoadSaveHandler loadSaveHandler, Action<string> showError)
    {
      if (!loadSaveHandler.IsSaved(APP_STATE_FILE_PATH))
      {
        return null;
      }

      try
      {
        using (MemoryStream stream = new MemoryStream(loadSaveHandler.Load(APP_STATE_FILE_PATH)))
        {
          System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(AppState), GetAllTypes());
          XmlReaderSettings settings = new XmlReaderSettings();
          settings.CheckCharacters = false;
          return (AppState)serializer.Deserialize(XmlReader.Create(stream, settings));
        }
      }
      catch (Exception e)
      {
        Trace.LogError(e);
        showError.Invoke("App state cannot be restored.");
        return null;
      }
      finally
      {
        try
        {
          loadSaveHandler.DeleteSaved(APP_STATE_FILE_PATH);
        }
        catch (Exception e)
        {
          Trace.LogError(e);
        }
      }
    }

    /// <summary>
    /// Rebuilds SessionManager for a restore. The selected login configuration comes from the app
    /// database, the token and server formats come from its login-settings database, and user
    /// infos, general settings and features come from the loaded AppState, which must already be
    /// set.
    /// </summary>
    public void RestoreSession()
    {
      LoginConfiguration loginConfiguration;
      string token;
      string serverLocaleId;

      using (IAppDBManager appDBManager = MNPlatform.Inst.CreateAppDBManager())
      {
        loginConfiguration = new LoginConfiguration(LoginConfigurationHelper.GetConfiguration(appDBManager.LoadSetting("LoginConfigSelectedName")));
      }

      using (ILoginSettingDatabaseManager loginSettingDBManager = MNPlatform.Inst.CreateLoginSettingDBManager(loginConfiguration))
      {
        token = loginSettingDBManager.LoadSetting("O365Token");
        // These are static fields, so the loaded formats, time zone and timeout apply process-wide
        // rather than to this session object.
        AldeLin.Card.FieldValues.DateTimeFieldValue.UP_FILTER_FORMAT = loginSettingDBManager.LoadSetting("UpDateTimeFormat");
        AldeLin.Card.FieldValues.DateTimeFieldValue.TIME_ZONE = loginSettingDBManager.LoadSetting("ServerTimeZone");
        AldeLin.Card.FieldValues.DateFieldValue.UP_FILTER_FORMAT = loginSettingDBManager.LoadSetting("UpDateFormat");
        AldeLin.Card.FieldValues.DecimalFieldValue.UP_FILTER_SEPARATOR = loginSettingDBManager.LoadSetting("UpDecimalSeparator");
        AldeLin.WebService.ConnectionStateMonitor.Instance.TimeoutSec = AldeLin.WebService.ConnectionStateMonitorHelper.LoadTimeoutFromDb(loginSettingDBManager);
        serverLocaleId = loginSettingDBManager.LoadSetting("ServerLocaleId");
      }

      O365AuthResult authResult = new O365AuthResult(token, LoginConfigurationHelper.GetO365User(loginConfiguration, null, false));
      // Create replaces the session instance, so the saved values below are copied onto the new
      // instance after it.
      SessionManager.Create(loginConfiguration, new DatabaseManagerUtils(loginConfiguration).GetActiveLiveDbType(), authResult, serverLocaleId);
      SessionManager.Instance.UserInfos = AppState.Session.UserInfos;
      SessionManager.Instance.GeneralSetting = AppState.Session.GeneralSetting;

      SchemaHandler schemaHandler = new SchemaHandler(loginConfiguration);
      // The schema is loaded for the saved connection mode, because the connection manager is
      // recreated only at the end of Restore.
      SessionManager.Instance.InitWithConfiguration(new Configuration(schemaHandler.Load(AppState.Session.CurrentConnectionMode, SessionManager.Instance.AddonVersionHelper.Version), schemaHandler.LoadMetadataInfo()));
      SessionManager.Instance.Features = AppState.Session.Features;
      // These flags are set last, once configuration and features are in place.
      SessionManager.Instance.Initialized = true;
      SessionManager.Instance.IsLoggedIn = true;
    }

    public bool IsAppStateSaved()
    {
      return LoadSaveHandler.IsSaved(APP_STATE_FILE_PATH);
    }

    public void DeleteSavedAppState()
    {
      LoadSaveHandler.DeleteSaved(APP_STATE_FILE_PATH);
    }

    /// <summary>
    /// Returns false when no state is loaded, when the saved login configuration is missing, or
    /// when it differs from the live session's. SessionManager.Instance is read only when a saved
    /// configuration is present.
    /// </summary>
    public bool CompareLoginConfiguration()
    {
      if (AppState == null || AppState.Session.LoginConfiguration == null)
      {
        Trace.LogDebug("StateRestoreHelper::CompareLoginConfiguration: null");
        return false;
      }

      if (!AppState.Session.LoginConfiguration.Equals(SessionManager.Instance.LoginConfiguration, true))
      {
        Trace.LogDebug("StateRestoreHelper::CompareLoginConfiguration: mismatched");
        return false;
      }

      return true;
    }

    /// <summary>
    /// Order matters here. The session is rebuilt first; then the JavaScript engine is initialized
    /// from the configured pages where the platform supports it; then services start with the
    /// pending-change flag; and the connection manager is created last from the saved mode.
    /// </summary>
    public void Restore()
    {
      Trace.LogDebug("StateRestoreHelper::Restore: called");
      RestoreSession();
      if (MNPlatform.Inst.PlatformBehavior.IsJSSupported)
      {
        SessionManager.Instance.JavaScriptExecutor.InitEngine(SessionManager.Instance.Configuration.Pages, AppState.Session.CurrentConnectionMode, false);
      }

      bool isPendingChange;
      try
      {
        // Pending changes are assumed whenever Pages carries a SynchronizationState object,
        // whatever its contents. Any exception while reading it is logged and treated as no
        // pending changes.
        isPendingChange = AppState.Pages != null && AppState.Pages.SynchronizationState != null;
      }
      catch (Exception ex)
      {
        Trace.LogError(ex);
        isPendingChange = false;
      }

      SuspendHandler.StartServices(isPendingChange);

      // The saved connection mode is combined with the monitor's current online flag.
      ConnectionStateManager.Create(this.AppState.Session.CurrentConnectionMode, WebService.ConnectionStateMonitor.Instance.IsOnline);
    }

    #endregion
  }
}
