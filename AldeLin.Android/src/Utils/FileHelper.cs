/*
 * Builds the relative paths the app uses for its files: a shared Temp folder, a
 * "LoginConfigurations" folder with one subfolder per login configuration, and name patterns for
 * images, templates, scripts, schema and settings files. Most getters resolve against the folder
 * of the configuration held in _LoginConfig, so their results follow any reassignment of that
 * field. Init creates the LoginConfigurations folder and then runs two migrations in order.
 * MoveLoginConfigFilesToOwnDirectory gathers Config, offline and backup data into a current-config
 * folder under LoginConfigurations. CollectLoginConfigurationsFilesToOwnDirectory then picks or
 * creates the selected configuration, moves files named per login into per-configuration folders,
 * and renames the current-config folder to the selected configuration's folder. File system access
 * goes through the injected ISystemFileHelper, except two checks in
 * GetFavoritesFilePathesInConfigDir that use MNPlatform.Inst.SystemFileHelper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AldeLin.Database;
using AldeLin.Login;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using Page = AldeLin.Model.Configuration.Page;

namespace AldeLin.Utils
{
    public class FileHelper : IFileHelper
    {
        private const string TEMP_FOLDER = "Temp";
        private const string CONFIG_FOLDER = "Config";
        /// <summary>
        /// Two names exist for the current-config folder: this one at the root, used while
        /// migrating, and the next one inside LoginConfigurations, which is kept until
        /// RenameCurrentConfigDir gives it the selected configuration's folder name.
        /// </summary>
        private const string CURRENT_CONFIG_FOLDER_IN_ROOT = "CurrentLoginConfiguration";
        private const string CURRENT_CONFIG_FOLDER_IN_LOGIN_CONFIGS = "__CurrentLoginConfiguration__";
        /// <summary>
        /// Prefixes start versioned file names joined by '_', e.g. page "Items" at version 3 gives
        /// "PageImage_Items_3.png", and page "Sales", field "Post", version 4 gives
        /// "FunctionImage_Sales_Post_4.png".
        /// </summary>
        private const string PAGE_IMAGE_FILE_NAME_PREFIX = "PageImage";
        private const string FUNCTION_IMAGE_FILE_NAME_PREFIX = "FunctionImage";
        private const string LOGO_IMAGE_FILE_NAME_PREFIX = "LogoImage";
        private const string PRINTING_TEMPLATE_FILE_NAME_PREFIX = "PrintingTemplate";
        private const string SCRIPT_TEMPLATE_FILE_NAME_PREFIX = "ScriptTemplate";
        private const string GLOBAL_SCRIPT_TEMPLATE_FILE_NAME = "GlobalScriptTemplate";
        private const string GLOBAL_SCRIPT_TEMPLATE_WITHOUT_DOWORK_FILE_NAME = "GlobalScriptTemplateWithoutDoWork";
        private const string GLOBAL_SCRIPT_TEMPLATE_DOWORK_FILE_NAME = "GlobalScriptTemplateDoWork";
        public const string ICONS_FOLDER = "Icons";

        private ISystemFileHelper _SystemFileHelper;
        /// <summary>
        /// The configuration that GetCurrentLoginConfigDir and the parameterless path getters
        /// resolve against; CollectLoginConfigurationsFilesToOwnDirectory replaces it with the
        /// selected configuration.
        /// </summary>
        private LoginConfiguration _LoginConfig;
        private string _DbFileExtension;
        /// <summary>
        /// Name of the settings database inside a configuration folder, e.g. with extension "db" it
        /// is "_MN_AppSettings.db".
        /// </summary>
        private string _LoginSettingDbFileName;

        /// <summary>
        /// Only Temp is created here, so the temp path getters work right after construction; the
        /// LoginConfigurations folder is created later in Init.
        /// </summary>
        public FileHelper(ISystemFileHelper systemFileHelper, LoginConfiguration loginConfig, string dbFileExtension)
        {
            _SystemFileHelper = systemFileHelper;
            _DbFileExtension = dbFileExtension;
            _LoginConfig = loginConfig;
            _LoginSettingDbFileName = "_MN_AppSettings." + _DbFileExtension;
            if (!_SystemFileHelper.IsDirecoryExists(TEMP_FOLDER))
            {
                _SystemFileHelper.CreateDirectory(TEMP_FOLDER);
            }
        }

        /// <summary>
        /// Order matters: LoginConfigurations must exist before the first migration lists its
        /// subfolders, and the first migration must put the current-config folder in place before
        /// the second one renames it.
        /// </summary>
        public void Init()
        {
            if (!_SystemFileHelper.IsDirecoryExists("LoginConfigurations"))
            {
                _SystemFileHelper.CreateDirectory("LoginConfigurations");
            }
            MoveLoginConfigFilesToOwnDirectory();
            CollectLoginConfigurationsFilesToOwnDirectory();
        }

        public string GetCurrentConfigDirectoryInRoot()
        {
            return
                CURRENT_CONFIG_FOLDER_IN_ROOT;
        }

        public string GetCurrentConfigDirectory()
        {
            return _SystemFileHelper.CombinePath("LoginConfigurations", CURRENT_CONFIG_FOLDER_IN_LOGIN_CONFIGS);
        }

        public string GetConfigDirectory()
        {
            return CONFIG_FOLDER;
        }

        public string GetTempDirectory()
        {
            return TEMP_FOLDER;
        }

        /// <summary>
        /// Icons live inside the current configuration's folder, so the path changes when
        /// _LoginConfig changes.
        /// </summary>
        public string GetIconsDirectory()
        {
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), ICONS_FOLDER);
        }

        /// <summary>
        /// Virtual so a derived class can report more temp folders; here the list holds Temp only.
        /// </summary>
        public virtual string[] GetTempDirectories()
        {
            return new string[] { this.GetTempDirectory() };
        }

        /// <summary>
        /// The field's MenuPictureVersion picks the version part of the name, so a new version
        /// yields a new file name and does not overwrite the old file.
        /// </summary>
        public string GetFieldImagePath(Page page, Field field)
        {
            return GetFieldImagePath(page.Name, field.Name, field.MenuPictureVersion);
        }

        public string GetPageImagePath(Page page)
        {
            return GetPageImagePath(page.Name, page.MenuPictureVersion);
        }

        /// <summary>
        /// Example: name "Items", version 3 gives "PageImage_Items_3.png" inside the current
        /// configuration folder.
        /// </summary>
        public string GetPageImagePath(string name, int version)
        {
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), string.Format("{0}_{1}_{2}.png", PAGE_IMAGE_FILE_NAME_PREFIX, name, version));
        }

        public string GetFieldImagePath(string pageName, string fieldName, int version)
        {
            return GetFieldFilePath(pageName, fieldName, version, FUNCTION_IMAGE_FILE_NAME_PREFIX, "png");
        }

        /// <summary>
        /// Lists every version on disk for the page by using a wildcard in place of the version,
        /// then prefixes each entry returned by GetFiles with the directory via AddDirToPathes.
        /// </summary>
        public List<string> GetPageImages(Page page)
        {
            return AddDirToPathes(_SystemFileHelper.GetFiles(GetCurrentLoginConfigDir(), string.Format("{0}_{1}_*.png", PAGE_IMAGE_FILE_NAME_PREFIX, page.Name)), GetCurrentLoginConfigDir());
        }

        /// <summary>
        /// Filters a list the caller already holds, with no disk access; a path matches if it
        /// contains "PageImage_{page}_" anywhere, and the extension is not checked.
        /// </summary>
        public List<string> GetPageImages(Page page, List<string> imagePathes)
        {
            return imagePathes.Where(path => path.Contains(string.Format("{0}_{1}_", PAGE_IMAGE_FILE_NAME_PREFIX, page.Name))).ToList();
        }

        public List<string> GetPageImages()
        {
            return AddDirToPathes(_SystemFileHelper.GetFiles(GetCurrentLoginConfigDir(), string.Format("{0}_*.png", PAGE_IMAGE_FILE_NAME_PREFIX)), GetCurrentLoginConfigDir());
        }

        public List<string> GetFieldImages(Page page, Field field)
        {
            return GetFieldFiles(page, field, FUNCTION_IMAGE_FILE_NAME_PREFIX, "png");
        }

        public List<string> GetFieldImages(Page page, Field field, List<string> imagePathes)
        {
            return GetFieldFiles(page, field, imagePathes, FUNCTION_IMAGE_FILE_NAME_PREFIX, "png");
        }

        public List<string> GetFieldImages()
        {
            return GetFieldFiles(FUNCTION_IMAGE_FILE_NAME_PREFIX, "png");
        }

        /// <summary>
        /// Joins each entry with dir through CombinePath and returns a new list, leaving the input
        /// unchanged.
        /// </summary>
        private List<string> AddDirToPathes(IList<string> pathes, string dir)
        {
            return pathes.Select(p => _SystemFileHelper.CombinePath(dir, p)).ToList();
        }

        /// <summary>
        /// The migration block runs only when neither current-config folder exists and
        /// LoginConfigurations has no subfolders, so once any configuration folder is present it is
        /// skipped.
        /// </summary>
        public void MoveLoginConfigFilesToOwnDirectory()
        {
            string currConfigDir0 = GetCurrentConfigDirectoryInRoot();
            string currConfigDir1 = GetCurrentConfigDirectory();
            string configDir = GetConfigDirectory();

            if (!_SystemFileHelper.IsDirecoryExists(currConfigDir0)
                && !_SystemFileHelper.IsDirecoryExists(currConfigDir1)
                && _SystemFileHelper.GetDirectories("LoginConfigurations", "*").Count == 0)
            {
                _SystemFileHelper.CreateDirectory(currConfigDir0);

                // Favorites files leave Config for the root before Config is moved as a whole,
                // because the later per-configuration step looks for them by their root-level
                // names.
                foreach (string favsPath in GetFavoritesFilePathesInConfigDir())
                {
                    // The target is the bare file name, which places the file at the root.
                    _SystemFileHelper.MoveFile(favsPath, _SystemFileHelper.GetFileName(favsPath));
                }
                if (_SystemFileHelper.IsDirecoryExists(configDir))
                {
                    _SystemFileHelper.MoveDirectory(configDir, currConfigDir0);
                }
                if (_SystemFileHelper.IsDirecoryExists(OfflineFileHelper.GetOldDirectoryPath()))
                {
                    _SystemFileHelper.MoveDirectory(OfflineFileHelper.GetOldDirectoryPath(), currConfigDir0);
                }
                // The target joins the root current-config folder with the backup's own relative
                // path.
                foreach (string backupFile in DatabaseBackupHandlerFile.GetFilesInOldPlace())
                {
                    _SystemFileHelper.MoveFile(backupFile, _SystemFileHelper.CombinePath(currConfigDir0, backupFile));
                }
            }

            // This runs even when the block above is skipped, so a root-level current-config
            // folder that already exists is still moved into LoginConfigurations.
            MoveLoginConfigDirectoryToLoginConfigsDirectory();
        }

        private void MoveLoginConfigDirectoryToLoginConfigsDirectory()
        {
            string currConfigDir0 = GetCurrentConfigDirectoryInRoot();
            string currConfigDir1 = GetCurrentConfigDirectory();

            // Nothing to move when the root-level folder is absent.
            if (!_SystemFileHelper.IsDirecoryExists(currConfigDir0)) { return; }

            _SystemFileHelper.MoveDirectory(currConfigDir0, currConfigDir1);
        }

        /// <summary>
        /// The current configuration's files go into the current-config folder, which
        /// RenameCurrentConfigDir later turns into its own folder; every other configuration from
        /// GetSortedNames gets its own folder, skipping the one equal to currentConfig so it is not
        /// handled twice.
        /// </summary>
        public void MoveLoginConfigDependantFilesToLoginConfigDirectory(LoginConfiguration currentConfig)
        {
            MoveLoginConfigDependantFilesToLoginConfigDirectory(true, currentConfig);
            foreach (string configName in LoginConfigurationManager.Instance.GetSortedNames())
            {
                LoginConfiguration config = LoginConfigurationManager.Instance.Get(configName);
                if (config.Equals(currentConfig)) { continue; }
                MoveLoginConfigDependantFilesToLoginConfigDirectory(false, config);
            }
        }

        /// <summary>
        /// For each file kind it looks at the root for the name built with the tenant id first,
        /// then the name without it, and moves the first one found; shortcut and settings database
        /// files are looked up with the tenant form only.
        /// </summary>
        private void MoveLoginConfigDependantFilesToLoginConfigDirectory(bool toCurrent, LoginConfiguration config)
        {
            // The folder is created only for other configurations; for the current one the target
            // is the current-config folder, which this method does not create.
            if (!toCurrent)
            {
                string configDir = GetLoginConfigDir(config);
                if (!_SystemFileHelper.IsDirecoryExists(configDir))
                {
                    _SystemFileHelper.CreateDirectory(configDir);
                }
            }

            // Example: root "FavoritesConfiguredBy_{id}.xml" becomes "_MN_Favorites.xml" in the
            // target folder, because the folder already identifies the configuration.
            string oldFile = GetFavoritesFilePathInRoot(config, true);
            if (!_SystemFileHelper.IsFileExists(oldFile)) { oldFile = GetFavoritesFilePathInRoot(config, false); }
            // null marks that neither variant exists, so nothing is moved for this kind.
            if (!_SystemFileHelper.IsFileExists(oldFile)) { oldFile = null; }
            if (oldFile != null)
            {
                _SystemFileHelper.MoveFile(oldFile, toCurrent ? GetFavoritesFilePathInCurrentConfigDir() : GetFavoritesFilePathInLoginConfigDir(config));
            }
            oldFile = GetNavPanelFilePathInRoot(config, true);
            if (!_SystemFileHelper.IsFileExists(oldFile)) { oldFile = GetNavPanelFilePathInRoot(config, false); }
            if (!_SystemFileHelper.IsFileExists(oldFile)) { oldFile = null; }
            if (oldFile != null)
            {
                _SystemFileHelper.MoveFile(oldFile, toCurrent ? GetNavPanelFilePathInCurrentConfigDir() : GetNavPanelFilePathInLoginConfigDir(config));
            }

            oldFile = GetSavedFiltersFilePathInRoot(config, true);
            if (!_SystemFileHelper.IsFileExists(oldFile)) { oldFile = GetSavedFiltersFilePathInRoot(config, false); }
            if (!_SystemFileHelper.IsFileExists(oldFile)) { oldFile = null; }
            if (oldFile != null)
            {
                _SystemFileHelper.MoveFile(oldFile, toCurrent ? GetSavedFiltersFilePathInCurrentConfigDir() : GetSavedFiltersFilePathInLoginConfigDir(config));
            }

            oldFile = GetLastUsedFilterFilePathInRoot(config, true);
            if (!_SystemFileHelper.IsFileExists(oldFile)) { oldFile = GetLastUsedFilterFilePathInRoot(config, false); }
            if (!_SystemFileHelper.IsFileExists(oldFile)) { oldFile = null; }
            if (oldFile != null)
            {
                _SystemFileHelper.MoveFile(oldFile, toCurrent ? GetLastUsedFilterFilePathInCurrentConfigDir() : GetLastUsedFilterFilePathInLoginConfigDir(config));
            }

            oldFile = GetShortcutSettingsFilePathInRoot(config);
            if (_SystemFileHelper.IsFileExists(oldFile))
            {
                _SystemFileHelper.MoveFile(oldFile, toCurrent ? GetShortcutSettingsFilePathInCurrentConfigDir() : GetShortcutSettingsFilePathInLoginConfigDir(config));
            }

            oldFile = GetLoginSettingDbFilePathInRoot(config);
            // The target is chosen before the existence check, but a move happens only when the
            // root file exists.
            string newFile = toCurrent ? GetLoginSettingDbFilePathInCurrentConfigDir() : GetLoginSettingDbFilePathInLoginConfigDir(config);
            if (_SystemFileHelper.IsFileExists(oldFile))
            {
                _SystemFileHelper.MoveFile(oldFile, newFile);
            }
        }

        /// <summary>
        /// Two paths. When a selected configuration name is stored, it only switches _LoginConfig
        /// and renames the folder. Otherwise it builds a configuration from the individual settings
        /// keys with fallback defaults, finds or adds a matching configuration, moves the per-login
        /// files and stores the selected name, so the next run takes the first path.
        /// </summary>
        public void CollectLoginConfigurationsFilesToOwnDirectory()
        {
            LoginConfigurationHelper.CreateLoginConfigDirectories();
            // The using block disposes the settings manager on both the early return and the
            // normal end.
            using (ISettingDBManager settingDbManager = MNPlatform.Inst.CreateSettingDBManager())
            {
                string loginConfigSelectedName = settingDbManager.LoadSetting("LoginConfigSelectedName");
                bool loginConfigIsSelected = !string.IsNullOrEmpty(loginConfigSelectedName);
                if (loginConfigIsSelected)
                {
                    LoginConfiguration selectedConfig = LoginConfigurationManager.Instance.Get(loginConfigSelectedName);
                    if (selectedConfig != null)
                    {
                        // Must be assigned before RenameCurrentConfigDir, which derives the target
                        // folder from _LoginConfig.
                        _LoginConfig = selectedConfig;
                        RenameCurrentConfigDir();
                    }
                    else
                    {
                        // The saved name points to a profile that no longer exists. _LoginConfig
                        // keeps its value and the folders are left as they are.
                        Trace.LogInfo("LoginConfiguration probably deleted");
                    }
                    // This branch moves no per-login files; those moves only happen on the path
                    // that first stores the selected name.
                    return;
                }

                // Whether a user name is stored decides the Domain fallback: empty when one is
                // stored, a fixed value when none is.
                bool configIsFromUserOrGroup = settingDbManager.LoadSetting("UserName") != null;
                LoginConfiguration loginConfigFromSettingsDb = new LoginConfiguration
                {
                    Username = settingDbManager.LoadSetting("UserName") ?? LoginConfigurationHelper.GetDefaultUsername(),
                    Domain = settingDbManager.LoadSetting("Domain") ?? (configIsFromUserOrGroup ? string.Empty : "aldelin"),
                    SSL = settingDbManager.LoadSettingBool("UseSSL", false),
                    Instance = settingDbManager.LoadSetting("Instance") ?? "AldeLin49",
                    Company = settingDbManager.LoadSetting("Company") ?? "CRONUS Ltd",
                    Tenant = settingDbManager.LoadSetting("Tenant") ?? "",
                    Server = settingDbManager.LoadSetting("Server") ?? "navdemo.example",
                    Language = settingDbManager.LoadSetting("language") ?? LoginConfigurationHelper.GetCurrentLanguage(),
                    SavePassword = settingDbManager.LoadSettingBool("SavePassword", true)
                };
                // Set after the initializer because it depends on SavePassword; with SavePassword
                // false the password is empty and the stored one is not read.
                loginConfigFromSettingsDb.Password = loginConfigFromSettingsDb.SavePassword ? (settingDbManager.LoadSetting("Password") ?? "<DEMO_PASSWORD>") : "";
                // From here on a second instance, built from the first through the constructor
                // overload, is used.
                LoginConfiguration configFromSettingsDb = new LoginConfiguration(loginConfigFromSettingsDb);
                // For a configuration connected to the demo, the connection fields are replaced
                // with the same fixed values used as fallbacks above, with Domain forced even when
                // a user name was stored.
                if (configFromSettingsDb.IsConnectedToDemo)
                {
                    configFromSettingsDb.Username = LoginConfigurationHelper.GetDefaultUsername();
                    configFromSettingsDb.Domain = "aldelin";
                    configFromSettingsDb.Instance = "AldeLin49";
                    configFromSettingsDb.Company = "CRONUS Ltd";
                    configFromSettingsDb.Tenant = "";
                    configFromSettingsDb.Server = "navdemo.example";
                }
                // An existing configuration that matches is reused; only when none matches is the
                // new one named and added.
                LoginConfiguration configToAdd = LoginConfigurationManager.Instance.Get(configFromSettingsDb);
                if (configToAdd == null)
                {
                    configToAdd = configFromSettingsDb;
                    configToAdd.ConfigurationName = configFromSettingsDb.IsConnectedToDemo 
                        ? LoginConfigurationHelper.DemoServerLoginConfigName 
                        : LoginConfigurationHelper.CreateDefaultName(configFromSettingsDb);
                    LoginConfigurationManager.Instance.AddAndRenameIfNeeded(configToAdd);
                }
                // The demo configuration is added alongside a non-demo selection, so the demo is
                // still available as a choice.
                if (!configToAdd.IsConnectedToDemo)
                {
                    LoginConfigurationManager.Instance.AddAndRenameIfNeeded(LoginConfigurationHelper.GetDemoServerConfig());
                }
                MoveLoginConfigDependantFilesToLoginConfigDirectory(configToAdd);
                // ConfigurationName is read after AddAndRenameIfNeeded, so the name saved here is
                // whatever the configuration holds after that call.
                settingDbManager.SaveSetting("LoginConfigSelectedName", configToAdd.ConfigurationName);
                _LoginConfig = configToAdd;
                RenameCurrentConfigDir();
            }
        }

        /// <summary>
        /// Turns LoginConfigurations/__CurrentLoginConfiguration__ into the selected
        /// configuration's folder. If the target already holds files, an empty current folder is
        /// deleted and a non-empty one is moved onto the target. If the target exists without files
        /// it is deleted, and then the current folder is renamed.
        /// </summary>
        private void RenameCurrentConfigDir()
        {
            string path = GetCurrentConfigDirectory();
            // No current-config folder means nothing to rename, e.g. on a run after the rename
            // already happened.
            if (!_SystemFileHelper.IsDirecoryExists(path)) { return; }

            string newPath = GetCurrentLoginConfigDir();
            if (_SystemFileHelper.IsDirecoryExists(newPath))
            {
                if (_SystemFileHelper.GetFiles(newPath, "*.*").Count > 0)
                {
                    if (_SystemFileHelper.GetFiles(path, "*.*").Count == 0)
                    {
                        _SystemFileHelper.DeleteDirectory(path);
                    }
                    else
                    {
                        _SystemFileHelper.MoveDirectory(path, newPath);
                    }
                    return;
                }
                _SystemFileHelper.DeleteDirectory(newPath);
            }
            // RenameDirectory takes only the last path segment, obtained through GetFileName,
            // because the folder stays under LoginConfigurations.
            _SystemFileHelper.RenameDirectory(path, _SystemFileHelper.GetFileName(newPath));
        }

        public List<string> GetLogoImagePathes()
        {
            return AddDirToPathes(_SystemFileHelper.GetFiles(GetCurrentLoginConfigDir(), string.Format("{0}_*.png", LOGO_IMAGE_FILE_NAME_PREFIX)), GetCurrentLoginConfigDir());
        }

        /// <summary>
        /// Unlike the other list getters, this returns null rather than a list when the
        /// configuration folder is missing; GetAppIconPath checks for that.
        /// </summary>
        public List<string> GetLogoImagePathes(LogoSize size)
        {
            if (!_SystemFileHelper.IsDirecoryExists(GetCurrentLoginConfigDir())) { return null; }
            return AddDirToPathes(_SystemFileHelper.GetFiles(GetCurrentLoginConfigDir(), string.Format("{0}_{1}_*.png", LOGO_IMAGE_FILE_NAME_PREFIX, size)), GetCurrentLoginConfigDir());
        }

        /// <summary>
        /// The enum value's name becomes part of the file name, e.g. LogoSize.Small at version 2
        /// gives "LogoImage_Small_2.png".
        /// </summary>
        public string GetLogoImagePath(LogoSize size, int version)
        {
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), string.Format("{0}_{1}_{2}.png", LOGO_IMAGE_FILE_NAME_PREFIX, size, version));
        }

        /// <summary>
        /// Lists every file with the prefix and extension, across all pages and fields.
        /// </summary>
        private List<string> GetFieldFiles(string prefix, string ext)
        {
            return AddDirToPathes(_SystemFileHelper.GetFiles(GetCurrentLoginConfigDir(), string.Format("{0}_*.{1}", prefix, ext)), GetCurrentLoginConfigDir());
        }

        private List<string> GetFieldFiles(Page page, Field field, string prefix, string ext)
        {
            return AddDirToPathes(_SystemFileHelper.GetFiles(GetCurrentLoginConfigDir(), string.Format("{0}_{1}_{2}_*.{3}", prefix, page.Name, field.Name, ext)), GetCurrentLoginConfigDir());
        }

        /// <summary>
        /// Filters in memory, with no disk access: a path must contain "{prefix}_{page}_{field}_"
        /// and end with the extension.
        /// </summary>
        private List<string> GetFieldFiles(Page page, Field field, List<string> filePathes, string prefix, string ext)
        {
            return filePathes.Where(path => path.Contains(string.Format("{0}_{1}_{2}_", prefix, page.Name, field.Name)) && path.EndsWith("." + ext)).ToList();
        }

        /// <summary>
        /// Example: prefix "FunctionImage", page "Sales", field "Post", version 4, ext "png" gives
        /// "FunctionImage_Sales_Post_4.png".
        /// </summary>
        private string GetFieldFilePath(string pageName, string fieldName, int version, string prefix, string ext)
        {
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), string.Format("{0}_{1}_{2}_{3}.{4}", prefix, pageName, fieldName, version, ext));
        }

        /// <summary>
        /// HTML templates come first in the result, then text ones.
        /// </summary>
        public List<string> GetPrintingTemplates()
        {
            List<String> noBarcodeTemplates = new List<string>();
            noBarcodeTemplates.AddRange(GetFieldFiles(PRINTING_TEMPLATE_FILE_NAME_PREFIX, "html"));
            noBarcodeTemplates.AddRange(GetFieldFiles(PRINTING_TEMPLATE_FILE_NAME_PREFIX, "txt"));
            return noBarcodeTemplates;
        }

        public List<string> GetPrintingTemplates(Page page, Field field)
        {
            List<String> ret = new List<string>();
            ret.AddRange(GetFieldFiles(page, field, PRINTING_TEMPLATE_FILE_NAME_PREFIX, "html"));
            ret.AddRange(GetFieldFiles(page, field, PRINTING_TEMPLATE_FILE_NAME_PREFIX, "txt"));
            return ret;
        }

        public List<string> GetPrintingTemplates(Page page, Field field, List<string> templatePathes)
        {
            List<String> ret = new List<string>();
            ret.AddRange(GetFieldFiles(page, field, templatePathes, PRINTING_TEMPLATE_FILE_NAME_PREFIX, "html"));
            ret.AddRange(GetFieldFiles(page, field, templatePathes, PRINTING_TEMPLATE_FILE_NAME_PREFIX, "txt"));
            return ret;
        }

        /// <summary>
        /// ZPL templates are stored as .txt and all others as .html; the version comes from
        /// MenuPictureVersion, as for field images.
        /// </summary>
        public string GetPrintingTemplatePath(Page page, Field field)
        {
            String templatePath;
            if (field.MobileType == MobileType.ZplTemplate)
            {
                templatePath = GetFieldFilePath(page.Name, field.Name, field.MenuPictureVersion, PRINTING_TEMPLATE_FILE_NAME_PREFIX, "txt");
            }
            else
            {
                templatePath = GetFieldFilePath(page.Name, field.Name, field.MenuPictureVersion, PRINTING_TEMPLATE_FILE_NAME_PREFIX, "html");
            }
            return templatePath;
        }

        /// <summary>
        /// A fixed name in Temp, so every call returns the same path and each new printout
        /// overwrites the previous file.
        /// </summary>
        public string GetPrintingTemplateTempPath()
        {
            return _SystemFileHelper.CombinePath(GetTempDirectory(), "OfflinePrinting.html");
        }

        public string GetScriptTemplatePath(Page page)
        {
            return GetScriptTemplatePath(page.Name, page.TemplateVersion);
        }

        /// <summary>
        /// Example: name "Orders", version 5 gives "ScriptTemplate_Orders_5.js" in the current
        /// configuration folder.
        /// </summary>
        public string GetScriptTemplatePath(string name, int version)
        {
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), string.Format("{0}_{1}_{2}.js", SCRIPT_TEMPLATE_FILE_NAME_PREFIX, name, version));
        }

        public List<string> GetScriptTemplates(Page page)
        {
            return AddDirToPathes(_SystemFileHelper.GetFiles(GetCurrentLoginConfigDir(), string.Format("{0}_{1}_*.js", SCRIPT_TEMPLATE_FILE_NAME_PREFIX, page.Name)), GetCurrentLoginConfigDir());
        }

        public List<string> GetScriptTemplates(Page page, List<string> templatePathes)
        {
            return templatePathes.Where(path => path.Contains(string.Format("{0}_{1}_", SCRIPT_TEMPLATE_FILE_NAME_PREFIX, page.Name))).ToList();
        }

        public List<string> GetScriptTemplates()
        {
            return AddDirToPathes(_SystemFileHelper.GetFiles(GetCurrentLoginConfigDir(), string.Format("{0}_*.js", SCRIPT_TEMPLATE_FILE_NAME_PREFIX)), GetCurrentLoginConfigDir());
        }

        public string GetGlobalScriptTemplatePath()
        {
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), string.Format("{0}.js", GLOBAL_SCRIPT_TEMPLATE_FILE_NAME));
        }

        public string GetGlobalScriptTemplateWithoutDoWorkFilePath()
        {
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), string.Format("{0}.js", GLOBAL_SCRIPT_TEMPLATE_WITHOUT_DOWORK_FILE_NAME));
        }

        public string GetGlobalScriptTemplateDoWorkFilePath()
        {
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), string.Format("{0}.js", GLOBAL_SCRIPT_TEMPLATE_DOWORK_FILE_NAME));
        }

        /// <summary>
        /// The enum value's name plus ".xml", so each SchemaFileType maps to one file per
        /// configuration.
        /// </summary>
        private static string GetSchemaFileName(SchemaFileType type)
        {
            return type.ToString() + ".xml";
        }

        public string GetSchemaFilePath(SchemaFileType type)
        {
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), GetSchemaFileName(type));
        }

        /// <summary>
        /// Only tagName has invalid file-name characters replaced with '_'; page.Name and fieldName
        /// are inserted as given. The file goes to Temp, not to the configuration folder.
        /// </summary>
        public string GetSignaturePath(string tagName, Page page, string fieldName)
        {
            char[] invalidChars = _SystemFileHelper.GetInvalidFileNameChars();
            return _SystemFileHelper.CombinePath(GetTempDirectory(), StringHelper.ReplaceCharacters(tagName, invalidChars, '_') + "_" + page.Name + "_" + fieldName + ".jpg");
        }

        public string GetTempFilePath()
        {
            return GetTempFilePathWithExt(null);
        }

        /// <summary>
        /// A new Guid per call gives a unique name; a null ext gives a name with no extension and
        /// no dot.
        /// </summary>
        public string GetTempFilePathWithExt(string ext)
        {
            return _SystemFileHelper.CombinePath(GetTempDirectory(), Guid.NewGuid() + (ext == null ? string.Empty : "." + ext));
        }

        public string GetTempFilePathWithFileName(string name)
        {
            return _SystemFileHelper.CombinePath(GetTempDirectory(), name);
        }

        /// <summary>
        /// Creates the folder before returning, so the caller gets a directory that exists under
        /// Temp.
        /// </summary>
        public string CreateTempDir()
        {
            string path = _SystemFileHelper.CombinePath(GetTempDirectory(), Guid.NewGuid().ToString());
            _SystemFileHelper.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Root-level names embed the configuration id, with or without tenant, while the
        /// per-configuration copies use fixed "_MN_" names.
        /// </summary>
        private string GetNavPanelFilePathInRoot(LoginConfiguration loginConfig, bool withTenant)
        {
            return "NavPanelVisibilityBy" + "_" + loginConfig.GetId(withTenant) + ".txt"; 
        }

        private string GetNavPanelFilePathInLoginConfigDir(LoginConfiguration loginConfig)
        {
            return _SystemFileHelper.CombinePath(GetLoginConfigDir(loginConfig), "_MN_NavPanelVisibility.txt");
        }

        private string GetNavPanelFilePathInCurrentConfigDir()
        {
            return _SystemFileHelper.CombinePath(GetCurrentConfigDirectory(), "_MN_NavPanelVisibility.txt");
        }

        /// <summary>
        /// Parameterless public versions like this one resolve against _LoginConfig.
        /// </summary>
        public string GetNavPanelFilePathInLoginConfigDir()
        {
            return GetNavPanelFilePathInLoginConfigDir(_LoginConfig);
        }

        private string GetFavoritesFilePathInRoot(LoginConfiguration loginConfig, bool withTenant)
        {
            return "FavoritesConfiguredBy" + "_" + loginConfig.GetId(withTenant) + ".xml";
        }

        private string GetFavoritesFilePathInLoginConfigDir(LoginConfiguration loginConfig)
        {
            return _SystemFileHelper.CombinePath(GetLoginConfigDir(loginConfig), "_MN_Favorites.xml");
        }

        private string GetFavoritesFilePathInCurrentConfigDir()
        {
            return _SystemFileHelper.CombinePath(GetCurrentConfigDirectory(), "_MN_Favorites.xml");
        }

        public string GetFavoritesFilePathInLoginConfigDir()
        {
            return GetFavoritesFilePathInLoginConfigDir(_LoginConfig);
        }

        /// <summary>
        /// Returns Config-relative paths of the root-named favorites files, or an empty list when
        /// Config is missing, so the migration loop can run unconditionally.
        /// </summary>
        private List<string> GetFavoritesFilePathesInConfigDir()
        {
            if (!MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(GetConfigDirectory()))
            {
                return new List<string>();
            }
            return MNPlatform.Inst.SystemFileHelper.GetFiles(GetConfigDirectory(), "FavoritesConfiguredBy*.xml").Select(name => _SystemFileHelper.CombinePath(GetConfigDirectory(), name)).ToList();
        }

        private string GetSavedFiltersFilePathInRoot(LoginConfiguration loginConfig, bool withTenant)
        {
            return "SavedFiltersConfiguredBy" + "_" + loginConfig.GetId(withTenant) + ".xml";
        }

        private string GetSavedFiltersFilePathInLoginConfigDir(LoginConfiguration loginConfig)
        {
            return _SystemFileHelper.CombinePath(GetLoginConfigDir(loginConfig), "_MN_SavedFilters.xml");
        }

        private string GetSavedFiltersFilePathInCurrentConfigDir()
        {
            return _SystemFileHelper.CombinePath(GetCurrentConfigDirectory(), "_MN_SavedFilters.xml");
        }

        public string GetSavedFiltersFilePathInLoginConfigDir()
        {
            return GetSavedFiltersFilePathInLoginConfigDir(_LoginConfig);
        }

        private string GetLastUsedFilterFilePathInRoot(LoginConfiguration loginConfig, bool withTenant)
        {
            return "LastUsedFilterOptionConfiguredBy" + "_" + loginConfig.GetId(withTenant) + ".xml";
        }

        private string GetLastUsedFilterFilePathInLoginConfigDir(LoginConfiguration loginConfig)
        {
            return _SystemFileHelper.CombinePath(GetLoginConfigDir(loginConfig), "_MN_LastUsedFilterOption.xml");
        }

        private string GetLastUsedFilterFilePathInCurrentConfigDir()
        {
            return _SystemFileHelper.CombinePath(GetCurrentConfigDirectory(), "_MN_LastUsedFilterOption.xml");
        }

        public string GetLastUsedFilterFilePathInLoginConfigDir()
        {
            return GetLastUsedFilterFilePathInLoginConfigDir(_LoginConfig);
        }

        private string GetShortcutSettingsFilePathInRoot(LoginConfiguration loginConfig)
        {
            return "ShortcutsConfiguredBy" + "_" + loginConfig.GetId(true) + ".xml";
        }

        private string GetShortcutSettingsFilePathInLoginConfigDir(LoginConfiguration loginConfig)
        {
            return _SystemFileHelper.CombinePath(GetLoginConfigDir(loginConfig), "_MN_Shortcuts.xml");
        }

        private string GetShortcutSettingsFilePathInCurrentConfigDir()
        {
            return _SystemFileHelper.CombinePath(GetCurrentConfigDirectory(), "_MN_Shortcuts.xml");
        }

        public string GetShortcutSettingsFilePathInLoginConfigDir()
        {
            return GetShortcutSettingsFilePathInLoginConfigDir(_LoginConfig);
        }

        /// <summary>
        /// Public root-level name of a configuration's settings database, always with the
        /// tenant-form id, e.g. "appsettings_{id}.db" for extension "db".
        /// </summary>
        public string GetLoginSettingDbFilePathInRoot(LoginConfiguration loginConfig)
        {
            return string.Format("appsettings_{0}." + _DbFileExtension, loginConfig.GetId(true));
        }

        private string GetLoginSettingDbFilePathInLoginConfigDir(LoginConfiguration loginConfig)
        {
            return _SystemFileHelper.CombinePath(GetLoginConfigDir(loginConfig), _LoginSettingDbFileName);
        }

        private string GetLoginSettingDbFilePathInCurrentConfigDir()
        {
            return _SystemFileHelper.CombinePath(GetCurrentConfigDirectory(), _LoginSettingDbFileName);
        }

        public string GetLoginSettingDbFilePathInLoginConfigDir()
        {
            return GetLoginSettingDbFilePathInLoginConfigDir(_LoginConfig);
        }

        public string GetActiveLiveDbIdPath()
        {
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), "ActiveLiveDb.txt");
        }

        public string GetDbFilePath(string fileName)
        {
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), fileName);
        }

        /// <summary>
        /// Before CollectLoginConfigurationsFilesToOwnDirectory runs, this uses the configuration
        /// passed to the constructor.
        /// </summary>
        public string GetCurrentLoginConfigDir()
        {
            return GetLoginConfigDir(_LoginConfig);
        }

        public string GetLoginConfigDir(LoginConfiguration config)
        {
            return GetLoginConfigDir(config.ConfigurationName);
        }

        /// <summary>
        /// LoginConfigurationManager.GetDirectoryName turns the configuration name into the folder
        /// name; GetExportConfigDir uses the same mapping under Temp/Export.
        /// </summary>
        public string GetLoginConfigDir(string configName)
        {
            return _SystemFileHelper.CombinePath("LoginConfigurations", LoginConfigurationManager.GetDirectoryName(configName));
        }

        public string GetPathInCurrentLoginConfigDir(string fileName)
        {
            return _SystemFileHelper.CombinePath(GetLoginConfigDir(_LoginConfig), fileName);
        }

        public string GetOfflineDir()
        {
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), "Offline");
        }

        public string GetExportDir()
        {
            return _SystemFileHelper.CombinePath(GetTempDirectory(), "Export");
        }

        public string GetExportConfigDir()
        {
            return _SystemFileHelper.CombinePath(GetExportDir(), LoginConfigurationManager.GetDirectoryName(_LoginConfig.ConfigurationName));
        }

        public string GetCardImagesDir()
        {
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), "CardImages");
        }

        /// <summary>
        /// Uses the first small logo listed if that file exists, otherwise falls back to
        /// "icon.png"; the null from GetLogoImagePathes when the folder is missing also leads to
        /// the fallback.
        /// </summary>
        public string GetAppIconPath()
        {
            List<string> paths = GetLogoImagePathes(LogoSize.Small);
            if (paths != null && paths.Count > 0 && _SystemFileHelper.IsFileExists(paths[0]))
            {
                return paths[0];
            }
            return "icon.png";
        }
    }
}
