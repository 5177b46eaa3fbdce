/*
 * Builds the relative paths where the app keeps files for each login configuration, such as
 * images, templates, scripts, filter and favorites files and settings databases, and moves older
 * file layouts into that structure. Almost every path is built under
 * LoginConfigurations/<directory of _LoginConfig>, so whichever configuration _LoginConfig holds
 * decides where reads and writes land. Temp holds scratch files and does not depend on the
 * configuration. Init must run before the current-configuration paths are used: it creates
 * LoginConfigurations, moves legacy root-level data into __CurrentLoginConfiguration__, picks or
 * builds the selected configuration from stored settings, and renames that folder to the
 * configuration's own directory. File system calls go through the injected ISystemFileHelper,
 * except that the favorites listing uses the platform's instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AldeLin.Model.Configuration;
using AldeLin.Login;
using AldeLin.Database;
using AldeLin.Offline;

namespace AldeLin.Utils
{
    /// <summary>
    /// Its only changing state is _LoginConfig, which Init may replace, so a path taken from this
    /// helper before Init can differ from the same call made after it.
    /// </summary>
    public class FileHelper : IFileHelper
    {
        /// <summary>
        /// Scratch folder relative to the working directory; the constructor creates it, and
        /// GetTempDirectories reports it as the folder to clear.
        /// </summary>
        private const string TEMP_FOLDER = "Temp";
        private const string CONFIG_FOLDER = "Config";
        /// <summary>
        /// The root folder is only a staging area during migration:
        /// MoveLoginConfigDirectoryToLoginConfigsDirectory moves it to
        /// LoginConfigurations/__CurrentLoginConfiguration__, and RenameCurrentConfigDir later
        /// gives that folder the selected configuration's directory name.
        /// </summary>
        private const string CURRENT_CONFIG_FOLDER_IN_ROOT = "CurrentLoginConfiguration";
        private const string CURRENT_CONFIG_FOLDER_IN_LOGIN_CONFIGS = "__CurrentLoginConfiguration__";

        /// <summary>
        /// The name builders below write these prefixes, and the listing methods search for
        /// '&lt;prefix&gt;_', so the names that are built and the search patterns must keep the
        /// same shape.
        /// </summary>
        private const string PAGE_IMAGE_FILE_NAME_PREFIX = "PageImage";
        private const string FUNCTION_IMAGE_FILE_NAME_PREFIX = "FunctionImage";
        private const string LOGO_IMAGE_FILE_NAME_PREFIX = "LogoImage";
        private const string PRINTING_TEMPLATE_FILE_NAME_PREFIX = "PrintingTemplate";
        private const string SCRIPT_TEMPLATE_FILE_NAME_PREFIX = "ScriptTemplate";

        private const string GLOBAL_SCRIPT_TEMPLATE_FILE_NAME = "GlobalScriptTemplate";
        private const string GLOBAL_SCRIPT_TEMPLATE_WITHOUT_DOWORK_FILE_NAME = "GlobalScriptTemplateWithoutDoWork";
        private const string GLOBAL_SCRIPT_TEMPLATE_DOWORK_FILE_NAME = "GlobalScriptTemplateDoWork";

        /// <summary>
        /// Public so other code can name the icon subfolder; GetIconsDirectory places it inside the
        /// current login configuration directory.
        /// </summary>
        public const string ICONS_FOLDER = "Icons";

        private ISystemFileHelper _SystemFileHelper;

        /// <summary>
        /// Selected login configuration. Every path named 'current' or 'InLoginConfigDir' without
        /// an argument comes from its ConfigurationName, and
        /// CollectLoginConfigurationsFilesToOwnDirectory may swap it for the stored one.
        /// </summary>
        private LoginConfiguration _LoginConfig;

		private string _DbFileExtension;
		/// <summary>
		/// File name of the per-configuration settings database; with dbFileExtension "db" it is
		/// "_MN_AppSettings.db".
		/// </summary>
		private string _LoginSettingDbFileName;

		public FileHelper(ISystemFileHelper systemFileHelper, LoginConfiguration loginConfig, string dbFileExtension)
        {
            _SystemFileHelper = systemFileHelper;
			_DbFileExtension = dbFileExtension;
            _LoginConfig = loginConfig;

			_LoginSettingDbFileName = "_MN_AppSettings." + _DbFileExtension;

            // Temp is created here rather than in Init, so temp paths can be used as soon as the
            // helper exists.
            if (!_SystemFileHelper.IsDirecoryExists(TEMP_FOLDER))
            {
                _SystemFileHelper.CreateDirectory(TEMP_FOLDER);
            }            
        }

        public void Init()
        {
            // LoginConfigurations must exist before the migration, because
            // MoveLoginConfigFilesToOwnDirectory lists its subdirectories.
            if (!_SystemFileHelper.IsDirecoryExists("LoginConfigurations"))
            {
                _SystemFileHelper.CreateDirectory("LoginConfigurations");
            }

            // The order matters: the first call moves the legacy layout into
            // __CurrentLoginConfiguration__, and the second decides which configuration owns that
            // folder and renames it.
            MoveLoginConfigFilesToOwnDirectory();
            CollectLoginConfigurationsFilesToOwnDirectory();
        }

        public string GetCurrentConfigDirectoryInRoot()
        {
            return CURRENT_CONFIG_FOLDER_IN_ROOT;
        }

        public string GetCurrentConfigDirectory()
        {
            // Staging folder that holds the current configuration's files until
            // RenameCurrentConfigDir gives it the configuration's directory name.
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

        public string GetIconsDirectory()
        {
            // Resolves to LoginConfigurations/<config directory>/Icons, so icons are kept
            // separately for each login configuration.
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), ICONS_FOLDER);
        }

        public string GetAppImagePath(string name, int size, byte r, byte g, byte b, bool isSvg)
        {
            return _SystemFileHelper.CombinePath(GetIconsDirectory(),
                GetAppImageName(name, size, r, g, b, isSvg));
        }

        /// <summary>
        /// The size and colour are encoded in the name, so each variant is a separate file. For
        /// example ("home", 32, 255, 0, 0, false) gives "home#32#255#0#0.png", and a null size
        /// gives "home.png". The public caller always passes a size.
        /// </summary>
        private string GetAppImageName(string name, int? size, byte r, byte g, byte b, bool isSvg)
        {
            string extension = GetImageExtension(isSvg);
            if (size != null)
            {
                return string.Format("{0}#{1}#{2}#{3}#{4}.{5}", name, size.Value, r, g, b, extension);
            }
            else
            {
                return string.Format("{0}.{1}", name, extension);
            }
        }

        /** <summary> external objects that should be removed at free temp space </summary>
         *
         */
        public virtual string[] GetTempDirectories()
        {
            // Only Temp is listed here; the method is virtual so an override can return more
            // folders to clear.
            return new string[] { GetTempDirectory() };
        }

        public string GetFieldImagePath(Page page, Field field)
        {
            return GetFieldImagePath(page.Name, field.Name, field.MenuPictureVersion);
        }

        public string GetFieldImagePath(Page page, Field field, bool isSvg)
        {
            return GetFieldImagePath(page.Name, field.Name, field.MenuPictureVersion, isSvg);
        }

        public string GetPageImagePath(Page page)
        {
            return GetPageImagePath(page.Name, page.MenuPictureVersion);
        }

        public string GetPageImagePath(Page page, bool isSvg)
        {
            return GetPageImagePath(page.Name, page.MenuPictureVersion, isSvg);
        }

        public string GetPageImagePath(string name, int version)
        {
			// With no isSvg argument, the PNG variant is assumed.
			return GetPageImagePath(name, version, false);
        }

		public string GetPageImagePath(string name, int version, bool isSvg)
		{
			// A null size selects the plain name without size or colour parts.
			return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(),
				GetPageImageName(name, version, null, 0, 0, 0, isSvg));
		}

		public string GetPageImagePath(string name, int version, int size, byte r, byte g, byte b)
		{
			return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(),
				GetPageImageName(name, version, size, r, g, b, false));
		}

		/// <summary>
		/// For example ("Items", 4, null, ..., false) gives "PageImage_Items_4.png", and size 48
		/// with r 0, g 128, b 255 gives "PageImage_Items_4#48#0#128#255.png".
		/// </summary>
		public string GetPageImageName(string name, int version, int? size, byte r, byte g, byte b, bool isSvg)
		{
			string extension = GetImageExtension(isSvg);
            if (size != null)
            {
				return string.Format(PAGE_IMAGE_FILE_NAME_PREFIX + "_{0}_{1}#{2}#{3}#{4}#{5}.{6}",
					name, version, size.Value, r, g, b, extension);
            }
            else
            {
				return string.Format(PAGE_IMAGE_FILE_NAME_PREFIX + "_{0}_{1}.{2}",
					name, version, extension);
            }
        }
		
        /// <summary>
        /// Images are either SVG or PNG; every image name builder here takes its extension from
        /// this method.
        /// </summary>
        public static string GetImageExtension(bool isSvg)
        {
			if (!isSvg)
			{
				return "png";
			}
			else
			{
				return "svg";
			}
        }

		public string GetFieldImagePath(string pageName, string fieldName, int version)
        {
			return GetFieldImagePath(pageName, fieldName, version, false);
        }

		public string GetFieldImagePath(string pageName, string fieldName, int version, bool isSvg)
		{
			return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(),
				GetFieldImageName(pageName, fieldName, version, null, 0, 0, 0, isSvg));
		}

		public string GetFieldImagePath(string pageName, string fieldName, int version, int size, byte r, byte g, byte b)
		{
			return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(),
				GetFieldImageName(pageName, fieldName, version, size, r, g, b, false));
		}

		/// <summary>
		/// The field name comes between the page name and the version. For example ("Items",
		/// "Post", 2, null, ..., true) gives "FunctionImage_Items_Post_2.svg".
		/// </summary>
		public string GetFieldImageName(string pageName, string fieldName, int version, int? size, byte r, byte g, byte b, bool isSvg)
		{
			string extension = GetImageExtension(isSvg);
			if (size != null)
			{
				return string.Format(FUNCTION_IMAGE_FILE_NAME_PREFIX + "_{0}_{1}_{2}#{3}#{4}#{5}#{6}.{7}",
					pageName, fieldName, version, size.Value, r, g, b, extension);
			}
			else
			{
				return string.Format(FUNCTION_IMAGE_FILE_NAME_PREFIX + "_{0}_{1}_{2}.{3}",
					pageName, fieldName, version, extension);
			}
		}

		/// <summary>
		/// The pattern "PageImage_&lt;page&gt;_*.*" matches every version, size and extension of
		/// the page's image. GetFiles returns bare names, so the directory is added back in front.
		/// </summary>
		public List<string> GetPageImages(Page page)
        {
			return AddDirToPathes(_SystemFileHelper.GetFiles(GetCurrentLoginConfigDir(),
                String.Format(PAGE_IMAGE_FILE_NAME_PREFIX + "_{0}_*.*", page.Name)), GetCurrentLoginConfigDir());
        }

        /// <summary>
        /// Filters a list the caller already has instead of reading the disk again; it matches on a
        /// substring of the whole path, not only the file name.
        /// </summary>
        public List<string> GetPageImages(Page page, List<string> imagePathes)
        {
            return imagePathes.Where(path => path.Contains(String.Format(PAGE_IMAGE_FILE_NAME_PREFIX + "_{0}_", page.Name))).ToList();
        }

        public List<string> GetPageImages()
        {
			// Lists all page images of both extensions in the current configuration directory,
			// with the directory added in front.
			return GetFiles(
			    GetCurrentLoginConfigDir(),
				PAGE_IMAGE_FILE_NAME_PREFIX,
				new string[]{ "png", "svg" });
        }

		public List<string> GetFieldImages(Page page, Field field)
        {
            // Only the PNG variants of the field's images are searched here.
            return GetFieldFiles(page, field, FUNCTION_IMAGE_FILE_NAME_PREFIX, "png");
        }

        public List<string> GetFieldImages(Page page, Field field, List<string> imagePathes)
        {
			return GetFieldFiles(page, field, imagePathes, FUNCTION_IMAGE_FILE_NAME_PREFIX, "png");
        }

        public List<string> GetFieldImages()
        {
			return GetFiles(
			    GetCurrentLoginConfigDir(),
				FUNCTION_IMAGE_FILE_NAME_PREFIX,
				new string[]{ "png", "svg" });
        }

        /// <summary>
        /// Joins each bare file name to the directory. An empty input gives an empty list.
        /// </summary>
        private List<string> AddDirToPathes(IList<string> pathes, string dir)
        {
            return pathes.Select(p => _SystemFileHelper.CombinePath(dir, p)).ToList();
        }

        /// <summary>
        /// One-time migration of the oldest layout, in which configuration data was kept directly
        /// in the working directory, and then moves the staging folder into LoginConfigurations.
        /// </summary>
        public void MoveLoginConfigFilesToOwnDirectory()
        {
            // Runs only when neither staging folder exists and LoginConfigurations has no
            // subdirectories, so once any configuration directory has been created this block is
            // skipped on later starts.
            if (!_SystemFileHelper.IsDirecoryExists(GetCurrentConfigDirectoryInRoot()) &&
                !_SystemFileHelper.IsDirecoryExists(GetCurrentConfigDirectory()) &&
                _SystemFileHelper.GetDirectories("LoginConfigurations", "*").Count == 0)
            {
                _SystemFileHelper.CreateDirectory(GetCurrentConfigDirectoryInRoot());

                // Favorites files are moved out of Config into the root before Config itself is
                // moved, because MoveLoginConfigDependantFilesToLoginConfigDirectory later looks
                // for them in the root under their per-id names.
                foreach (string path in GetFavoritesFilePathesInConfigDir())
                {
                    _SystemFileHelper.MoveFile(path, _SystemFileHelper.GetFileName(path));
                }

                // The old Config and offline folders are moved under the staging folder, so they
                // end up inside the current configuration's directory.
                if (_SystemFileHelper.IsDirecoryExists(this.GetConfigDirectory()))
                {
                    _SystemFileHelper.MoveDirectory(this.GetConfigDirectory(), this.GetCurrentConfigDirectoryInRoot());
                }
                if (_SystemFileHelper.IsDirecoryExists(OfflineFileHelper.GetOldDirectoryPath()))
                {
                    _SystemFileHelper.MoveDirectory(OfflineFileHelper.GetOldDirectoryPath(), this.GetCurrentConfigDirectoryInRoot());
                }
                // Backup files keep their relative path, placed under the staging folder.
                foreach (string path in DatabaseBackupHandlerFile.GetFilesInOldPlace())
                {
                    _SystemFileHelper.MoveFile(path, _SystemFileHelper.CombinePath(GetCurrentConfigDirectoryInRoot(), path));
                }
            }

            // Runs even when the migration block was skipped; it does nothing unless the root
            // staging folder exists.
            MoveLoginConfigDirectoryToLoginConfigsDirectory();
        }

        private void MoveLoginConfigDirectoryToLoginConfigsDirectory()
        {
            if (!_SystemFileHelper.IsDirecoryExists(GetCurrentConfigDirectoryInRoot()))
            {
                return;
            }

            // Moves the root staging folder to LoginConfigurations/__CurrentLoginConfiguration__,
            // where RenameCurrentConfigDir expects to find it.
            _SystemFileHelper.MoveDirectory(GetCurrentConfigDirectoryInRoot(), GetCurrentConfigDirectory());
        }

        /// <summary>
        /// The current configuration's files go to the staging folder that will be renamed; every
        /// other known configuration gets files moved into its own directory.
        /// </summary>
        public void MoveLoginConfigDependantFilesToLoginConfigDirectory(LoginConfiguration currentConfig)
        {
            MoveLoginConfigDependantFilesToLoginConfigDirectory(true, currentConfig);
            foreach (string name in LoginConfigurationManager.Instance.GetSortedNames())
            {
                LoginConfiguration config = LoginConfigurationManager.Instance.Get(name);
                // Skips the current configuration so its files, already moved to the staging
                // folder, are not handled a second time.
                if (config.Equals(currentConfig))
                {
                    continue;
                }

                MoveLoginConfigDependantFilesToLoginConfigDirectory(false, config);
            }
        }

        /// <summary>
        /// Moves the root-level files of one configuration. When toCurrent is true the target is
        /// the staging folder, otherwise the configuration's own directory, which is created first
        /// if it is missing.
        /// </summary>
        private void MoveLoginConfigDependantFilesToLoginConfigDirectory(bool toCurrent, LoginConfiguration config)
        {
            if (!toCurrent)
            {
                string loginconfigDir = GetLoginConfigDir(config);
                if (!_SystemFileHelper.IsDirecoryExists(loginconfigDir))
                {
                    _SystemFileHelper.CreateDirectory(loginconfigDir);
                }
            }

            // Older names were keyed either with or without the tenant, so the id with the tenant
            // is tried first and the one without is the fallback. If neither file exists, nothing
            // is moved.
            string oldFilePath = GetFavoritesFilePathInRoot(config, true);
            if (!_SystemFileHelper.IsFileExists(oldFilePath))
            {
                oldFilePath = GetFavoritesFilePathInRoot(config, false);
                if (!_SystemFileHelper.IsFileExists(oldFilePath))
                {
                    oldFilePath = null;
                }
            }
            if (oldFilePath != null)
            {
                _SystemFileHelper.MoveFile(oldFilePath, toCurrent ? GetFavoritesFilePathInCurrentConfigDir() : GetFavoritesFilePathInLoginConfigDir(config));
            }

            oldFilePath = GetNavPanelFilePathInRoot(config, true);
            if (!_SystemFileHelper.IsFileExists(oldFilePath))
            {
                oldFilePath = GetNavPanelFilePathInRoot(config, false);
                if (!_SystemFileHelper.IsFileExists(oldFilePath))
                {
                    oldFilePath = null;
                }
            }
            if (oldFilePath != null)
            {
                _SystemFileHelper.MoveFile(oldFilePath, toCurrent ? GetNavPanelFilePathInCurrentConfigDir() : GetNavPanelFilePathInLoginConfigDir(config));
            }

            oldFilePath = GetSavedFiltersFilePathInRoot(config, true);
            if (!_SystemFileHelper.IsFileExists(oldFilePath))
            {
                oldFilePath = GetSavedFiltersFilePathInRoot(config, false);
                if (!_SystemFileHelper.IsFileExists(oldFilePath))
                {
                    oldFilePath = null;
                }
            }
            if (oldFilePath != null)
            {
                _SystemFileHelper.MoveFile(oldFilePath, toCurrent ? GetSavedFiltersFilePathInCurrentConfigDir() : GetSavedFiltersFilePathInLoginConfigDir(config));
            }

            oldFilePath = GetLastUsedFilterFilePathInRoot(config, true);
            if (!_SystemFileHelper.IsFileExists(oldFilePath))
            {
                oldFilePath = GetLastUsedFilterFilePathInRoot(config, false);
                if (!_SystemFileHelper.IsFileExists(oldFilePath))
                {
                    oldFilePath = null;
                }
            }
            if (oldFilePath != null)
            {
                _SystemFileHelper.MoveFile(oldFilePath, toCurrent ? GetLastUsedFilterFilePathInCurrentConfigDir() : GetLastUsedFilterFilePathInLoginConfigDir(config));
            }

            // Shortcut settings are looked up only under the id that includes the tenant, with no
            // fallback.
            oldFilePath = GetShortcutSettingsFilePathInRoot(config);
            if (_SystemFileHelper.IsFileExists(oldFilePath))
            {
                _SystemFileHelper.MoveFile(oldFilePath, toCurrent ? GetShortcutSettingsFilePathInCurrentConfigDir() : GetShortcutSettingsFilePathInLoginConfigDir(config));
            }

			// Like the shortcut settings, the per-configuration settings database is looked up
			// only under the id with the tenant, and is renamed to _LoginSettingDbFileName at its
			// target.
			string oldPath = GetLoginSettingDbFilePathInRoot(config);
			string newPath = toCurrent ? GetLoginSettingDbFilePathInCurrentConfigDir() : GetLoginSettingDbFilePathInLoginConfigDir(config);

			if (_SystemFileHelper.IsFileExists(oldPath))
			{
				_SystemFileHelper.MoveFile(oldPath, newPath);
			}
        }

        /// <summary>
        /// Decides which login configuration is selected. The first time, it builds one from the
        /// global app settings and moves its files; after that, it reuses the stored selection.
        /// </summary>
        public void CollectLoginConfigurationsFilesToOwnDirectory()
        {
            // Configuration directories must exist before any files are moved into them.
            LoginConfigurationHelper.CreateLoginConfigDirectories();

			using (var dbManager = MNPlatform.Inst.CreateAppDBManager())
			{
				// This setting is written at the end of the first pass, so its presence shows that
				// the migration has already run.
				string selectedConfigName = dbManager.LoadSetting("LoginConfigSelectedName");

				if (!string.IsNullOrEmpty(selectedConfigName))
				{
					var existingConfig = LoginConfigurationManager.Instance.Get(selectedConfigName);

					// _LoginConfig keeps the configuration given to the constructor when the
					// stored profile no longer exists.
					if (existingConfig != null)
					{
						_LoginConfig = existingConfig;
						// Renames the staging folder, if there is one, to the stored
						// configuration's directory.
						RenameCurrentConfigDir();
					}
					else
					{
						Trace.LogInfo("LoginConfiguration probably deleted");
					}

					// Returns early on every later start, so the legacy settings below are read
					// only once.
					return;
				}

				// wasEnvSet is true when a user name was stored before, which shows that legacy
				// login settings exist.
				var wasEnvSet = dbManager.LoadSetting("UserName") != null;
				// Each field takes the stored legacy setting or, when it is absent, a built-in
				// default. SSL and SavePassword default to true.
				var current = new LoginConfiguration
				{
					Username = dbManager.LoadSetting("UserName") ?? LoginConfigurationHelper.GetDefaultUsername(),
					Domain = dbManager.LoadSetting("Domain") ?? (wasEnvSet ? "" : ""),
					SSL = dbManager.LoadSettingBool("UseSSL", true),
					Instance = dbManager.LoadSetting("Instance") ?? "AldeLin100_NUP",
					Company = dbManager.LoadSetting("Company") ?? "CRONUS Ltd",
					Tenant = dbManager.LoadSetting("Tenant") ?? (wasEnvSet ? "" : ""),
					Server = dbManager.LoadSetting("Server") ?? "demo-server.example",
					Language = dbManager.LoadSetting("language") ?? LoginConfigurationHelper.GetCurrentLanguage(),
					SavePassword = dbManager.LoadSettingBool("SavePassword", true),
				};
				// The password is kept only when SavePassword is set; otherwise it is the empty
				// string.
				current.Password = current.SavePassword ? (dbManager.LoadSetting("Password") ?? "DEMO_PASSWORD") : "";
				// Works on a copy made by the copy constructor, so the demo reset below does not
				// change current.
				var configured = new LoginConfiguration(current);
				// For the demo server, the connection fields are reset to the built-in demo values
				// so that the lookup below finds the standard demo configuration.
				if (configured.IsConnectedToDemo)
				{
					configured.Username = LoginConfigurationHelper.GetDefaultUsername();
					configured.Domain = "";
					configured.Instance = "AldeLin100_NUP";
					configured.Company = "CRONUS Ltd";
					configured.Tenant = "";
					configured.Server = "demo-server.example";
				}

				// Looks for a configuration matching the built one; only if none exists is a new
				// one named and registered.
				var foundConfig = LoginConfigurationManager.Instance.Get(configured);
				var configuration = foundConfig ?? configured;

				if (foundConfig == null)
				{
					// A demo connection gets the fixed demo name, and any other connection gets a
					// default name derived from its settings.
					configuration.ConfigurationName = configured.IsConnectedToDemo
						? LoginConfigurationHelper.DemoServerLoginConfigName
						: LoginConfigurationHelper.CreateDefaultName(configured);
					LoginConfigurationManager.Instance.AddAndRenameIfNeeded(configuration);
				}

				// Makes sure the demo configuration is always registered, even when the user is
				// connected elsewhere.
				if (!configuration.IsConnectedToDemo)
				{
					LoginConfigurationManager.Instance.AddAndRenameIfNeeded(LoginConfigurationHelper.GetDemoServerConfig());
				}

				// Files must be moved before _LoginConfig changes and before the staging folder is
				// renamed, because the rename takes its target directory from _LoginConfig.
				MoveLoginConfigDependantFilesToLoginConfigDirectory(configuration);
				// Saving the name here makes the next start take the early-return branch above.
				dbManager.SaveSetting("LoginConfigSelectedName", configuration.ConfigurationName);
				_LoginConfig = configuration;
				RenameCurrentConfigDir();
			}
        }

        /**
         * During rename it add is possible, the directory already exists, if yes we have add  the files there.
         */
        private void RenameCurrentConfigDir()
        {
            string currentConfigDir = GetCurrentConfigDirectory();

            // Nothing to do when no staging folder exists, which is the normal case on later
            // starts.
            if (!_SystemFileHelper.IsDirecoryExists(currentConfigDir))
            {
                return;
            }
            // The target is LoginConfigurations/<directory of _LoginConfig>, so _LoginConfig must
            // already be set.
            string newName = GetCurrentLoginConfigDir();
            if (_SystemFileHelper.IsDirecoryExists(newName))
            {
                // When the target already has files, the staging folder is either dropped (if it
                // is empty) or its contents are moved into the target, and the rename is skipped.
                if (_SystemFileHelper.GetFiles(newName, "*.*").Count > 0)
                { //desination exists, and it has files
                    if (_SystemFileHelper.GetFiles(currentConfigDir, "*.*").Count == 0)
                    { //current dir has no files
                        _SystemFileHelper.DeleteDirectory(currentConfigDir);
                        return;
                    }
                    else
                    {
                        _SystemFileHelper.MoveDirectory(currentConfigDir, newName);
                        return;
                    }
                }
                else
                { //destination directory has no files
                    // An empty target is removed so that the rename below does not collide with
                    // it.
                    _SystemFileHelper.DeleteDirectory(newName);
                }
            }

            // RenameDirectory takes only the last path segment, so the folder is renamed in place
            // inside LoginConfigurations.
            _SystemFileHelper.RenameDirectory(currentConfigDir, _SystemFileHelper.GetFileName(newName));
        }

        public List<string> GetLogoImagePathes()
        {
			// Lists every logo image of any size and extension in the current configuration
			// directory.
			return AddDirToPathes(
                _SystemFileHelper.GetFiles(
                    GetCurrentLoginConfigDir(),
                    String.Format(LOGO_IMAGE_FILE_NAME_PREFIX + "_*.*")),
					GetCurrentLoginConfigDir());
        }

        /// <summary>
        /// Returns null instead of an empty list when the configuration directory does not exist,
        /// so callers must check. Only PNG files of the requested size are matched.
        /// </summary>
        public List<string> GetLogoImagePathes(LogoSize size)
        {
			string configDir = GetCurrentLoginConfigDir();

			if (!_SystemFileHelper.IsDirecoryExists(configDir))
			{
				return null;
			}

			return AddDirToPathes(
				_SystemFileHelper.GetFiles(
					configDir,
					String.Format(LOGO_IMAGE_FILE_NAME_PREFIX + "_{0}_*.png", size.ToString())),
				configDir);
        }

		public string GetLogoImagePath(LogoSize size, int version, bool isSvg)
        {
			return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), GetLogoImageName(size, version, null, 0, 0, 0, isSvg));
        }

		public string GetLogoImagePath(LogoSize logoSize, int version, int? size, byte r, byte g, byte b, bool isSvg)
		{
			return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), GetLogoImageName(logoSize, version, size, r, g, b, isSvg));
		}

		/// <summary>
		/// The size-less form is "LogoImage_&lt;logo size&gt;_&lt;version&gt;.&lt;ext&gt;". The
		/// sized form adds "_#&lt;size&gt;#&lt;r&gt;#&lt;g&gt;#&lt;b&gt;" after the version, so it
		/// has one more underscore-separated part.
		/// </summary>
		public string GetLogoImageName(LogoSize logoSize, int version, int? size, byte r, byte g, byte b, bool isSvg)
		{
			string extension = GetImageExtension(isSvg);
			if (size != null)
			{
				return string.Format(LOGO_IMAGE_FILE_NAME_PREFIX + "_{0}_{1}_#{2}#{3}#{4}#{5}.{6}",
					logoSize.ToString(), version, size.Value, r, g, b, extension);
			}
			else
			{
				return string.Format(LOGO_IMAGE_FILE_NAME_PREFIX + "_{0}_{1}.{2}",
					logoSize.ToString(), version, extension);
			}
		}

        /// <summary>
        /// Reads the logo size and version back from a size-less logo name: after the extension is
        /// removed and the name is split on "_", part 1 is parsed as a LogoSize (ignoring case) and
        /// part 2 as the version. A name that does not fit this shape throws.
        /// </summary>
        public void GetLogoImageInfos(string filePath, out LogoSize size, out int version)
        {
			string extension = _SystemFileHelper.GetFileExtension(filePath);
            string[] nameAndVersion = StringHelper.Split(_SystemFileHelper.RemoveExtension(
                _SystemFileHelper.GetFileName(filePath), extension), "_", false);
            size = (LogoSize)Enum.Parse(typeof(LogoSize), nameAndVersion[1], true);
            version = int.Parse(nameAndVersion[2]);
        }

        private List<string> GetFiles(string dir, string prefix, string extension)
        {
            return GetFiles(dir, prefix, new string[]{ extension });
        }

		/// <summary>
		/// Runs one search per extension, such as "PageImage_*.png" and then "PageImage_*.svg", and
		/// joins the results in that order.
		/// </summary>
		private List<string> GetFiles(string dir, string prefix, string[] extensions)
		{
			List<string> paths = new List<string>();
			foreach (var extension in extensions)
			{
				paths.AddRange(_SystemFileHelper.GetFiles(
					dir,
					String.Format("{0}_*.{1}", prefix, extension)));
			}
			// Results are placed under the current configuration directory rather than the dir
			// argument; the callers in this class pass that same directory.
			return AddDirToPathes(paths, GetCurrentLoginConfigDir());
		}

        /// <summary>
        /// The pattern "&lt;prefix&gt;_&lt;page&gt;_&lt;field&gt;_*.&lt;ext&gt;" matches every
        /// version of one field's file.
        /// </summary>
        private List<string> GetFieldFiles(Page page, Field field, string prefix, string ext)
        {
			return AddDirToPathes(_SystemFileHelper.GetFiles(GetCurrentLoginConfigDir(),
                String.Format("{0}_{1}_{2}_*.{3}", prefix, page.Name, field.Name, ext)), GetCurrentLoginConfigDir());
        }

        /// <summary>
        /// In-memory version of the search above: a path matches when it contains
        /// "&lt;prefix&gt;_&lt;page&gt;_&lt;field&gt;_" and ends with the extension.
        /// </summary>
        private List<string> GetFieldFiles(Page page, Field field, List<string> filePathes, string prefix, string ext)
        {
            return filePathes.Where(path => path.Contains(String.Format(
				"{0}_{1}_{2}_", prefix, page.Name, field.Name)) && path.EndsWith("." + ext)).ToList();
        }

        /// <summary>
        /// Builds "&lt;prefix&gt;_&lt;page&gt;_&lt;field&gt;_&lt;version&gt;.&lt;ext&gt;" in the
        /// current configuration directory.
        /// </summary>
        private string GetFieldFilePath(string pageName, string fieldName, int version, string prefix, string ext)
        {
			return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(),
                String.Format("{0}_{1}_{2}_{3}.{4}", prefix, pageName, fieldName, version, ext));
        }

        public List<string> GetPrintingTemplates()
        {
            return GetFiles(
                GetCurrentLoginConfigDir(),
                PRINTING_TEMPLATE_FILE_NAME_PREFIX,
                new string[]{ "html", "txt" });
        }

        /// <summary>
        /// HTML templates come before TXT templates in the returned list.
        /// </summary>
        public List<string> GetPrintingTemplates(Page page, Field field)
        {
            var ret = new List<string>();
            ret.AddRange(GetFieldFiles(page, field, PRINTING_TEMPLATE_FILE_NAME_PREFIX, "html"));
            ret.AddRange(GetFieldFiles(page, field, PRINTING_TEMPLATE_FILE_NAME_PREFIX, "txt"));
            return ret;
        }

        public List<string> GetPrintingTemplates(Page page, Field field, List<string> templatePathes)
        {
            var ret = new List<string>();
            ret.AddRange(GetFieldFiles(page, field, templatePathes, PRINTING_TEMPLATE_FILE_NAME_PREFIX, "html"));
            ret.AddRange(GetFieldFiles(page, field, templatePathes, PRINTING_TEMPLATE_FILE_NAME_PREFIX, "txt"));
            return ret;
        }

        /// <summary>
        /// A ZPL template is stored as .txt and any other type as .html. Both use the field's
        /// MenuPictureVersion, for example "PrintingTemplate_Items_Print_3.txt".
        /// </summary>
        public string GetPrintingTemplatePath(Page page, Field field)
        {
            string path;
            if (field.MobileType == MobileType.ZplTemplate)
            {
                path = GetFieldFilePath(page.Name, field.Name, field.MenuPictureVersion, PRINTING_TEMPLATE_FILE_NAME_PREFIX, "txt");
            }
            else
            {
				path = GetFieldFilePath(page.Name, field.Name, field.MenuPictureVersion, PRINTING_TEMPLATE_FILE_NAME_PREFIX, "html");
            }
            return path;
        }

		public string GetPrintingTemplateTempPath()
        {
			// A fixed name, so each call returns the same file and later content replaces earlier
			// content.
			return _SystemFileHelper.CombinePath(GetTempDirectory(), "OfflinePrinting.html");
        }

        public string GetScriptTemplatePath(Page page)
        {
            return GetScriptTemplatePath(page.Name, page.TemplateVersion);
        }

        /// <summary>
        /// For example ("Items", 5) gives "ScriptTemplate_Items_5.js" in the current configuration
        /// directory.
        /// </summary>
        public string GetScriptTemplatePath(string name, int version)
        {
			return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(),
                String.Format(SCRIPT_TEMPLATE_FILE_NAME_PREFIX + "_{0}_{1}.js", name, version));
        }

        /// <summary>
        /// Matches every version of the page's script template.
        /// </summary>
        public List<string> GetScriptTemplates(Page page)
        {
			return AddDirToPathes(_SystemFileHelper.GetFiles(GetCurrentLoginConfigDir(),
                String.Format(SCRIPT_TEMPLATE_FILE_NAME_PREFIX + "_{0}_*.js", page.Name)), GetCurrentLoginConfigDir());
        }

        public List<string> GetScriptTemplates(Page page, List<string> templatePathes)
        {
            // Matches by substring anywhere in the path, the same way as GetPageImages with a
            // list.
            return templatePathes.Where(path => path.Contains(String.Format(SCRIPT_TEMPLATE_FILE_NAME_PREFIX + "_{0}_", page.Name))).ToList();
        }

        public List<string> GetScriptTemplates()
        {
            return AddDirToPathes(_SystemFileHelper.GetFiles(GetCurrentLoginConfigDir(),
                String.Format(SCRIPT_TEMPLATE_FILE_NAME_PREFIX + "_*.js")), GetCurrentLoginConfigDir());
        }

        /// <summary>
        /// The three global scripts have fixed names without a version, one file each in the
        /// configuration directory.
        /// </summary>
        public string GetGlobalScriptTemplatePath()
        {
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(),
				String.Format("{0}.js", GLOBAL_SCRIPT_TEMPLATE_FILE_NAME));
        }

        public string GetGlobalScriptTemplateWithoutDoWorkFilePath()
        {
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(),
                               String.Format("{0}.js", GLOBAL_SCRIPT_TEMPLATE_WITHOUT_DOWORK_FILE_NAME));
        }

        public string GetGlobalScriptTemplateDoWorkFilePath()
        {
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(),
                                                    String.Format("{0}.js", GLOBAL_SCRIPT_TEMPLATE_DOWORK_FILE_NAME));
        }

        /// <summary>
        /// The name is the enum member's text plus the given extension.
        /// </summary>
        public string GetSchemaFilePath(SchemaFileType type, string ext)
        {
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), type.ToString()
				 + "." + ext);
        }

        public string GetMetadataInfoFilePath()
        {
			return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), "MetadataInfo.xml");
        }
        
        /// <summary>
        /// The tag name is cleaned by replacing characters that are invalid in file names with '_';
        /// the page and field names are used as given. The file goes to Temp as
        /// "&lt;tag&gt;_&lt;page&gt;_&lt;field&gt;.jpg".
        /// </summary>
        public string GetSignaturePath(string tagName, Page page, string fieldName)
        {
            char[] invalidChars = _SystemFileHelper.GetInvalidFileNameChars();
            return _SystemFileHelper.CombinePath(GetTempDirectory(), StringHelper.ReplaceCharacters(tagName, invalidChars, '_')
                + "_" + page.Name + "_" + fieldName + ".jpg");
        }

        public string GetTempFilePath()
        {
            return GetTempFilePathWithExt(null);
        }

        /// <summary>
        /// A new GUID makes each name unique. A null ext leaves no dot, and "pdf" gives
        /// Temp/&lt;guid&gt;.pdf.
        /// </summary>
        public string GetTempFilePathWithExt(string ext)
        {
			return _SystemFileHelper.CombinePath(GetTempDirectory(),
				Guid.NewGuid().ToString() + (ext == null ? string.Empty : "." + ext));
        }

        public string GetTempFilePathWithFileName(string name)
        {
			return _SystemFileHelper.CombinePath(GetTempDirectory(), name);
        }

        /// <summary>
        /// Creates a new GUID-named subfolder of Temp and returns its path.
        /// </summary>
        public string CreateTempDir()
        {
            string newdir = _SystemFileHelper.CombinePath(GetTempDirectory(), Guid.NewGuid().ToString());
            _SystemFileHelper.CreateDirectory(newdir);
            return newdir;
        }

        #region NavPanelVisibility

        /// <summary>
        /// Legacy root-level name "NavPanelVisibilityBy_&lt;id&gt;.txt", where the id may or may
        /// not include the tenant.
        /// </summary>
        private string GetNavPanelFilePathInRoot(LoginConfiguration loginConfig, bool withTenant)
        {
            return string.Format("{0}_{1}.txt", "NavPanelVisibilityBy", loginConfig.GetId(withTenant));
        }

        private string GetNavPanelFilePathInLoginConfigDir(LoginConfiguration loginConfig)
        {
            return _SystemFileHelper.CombinePath(GetLoginConfigDir(loginConfig), "_MN_NavPanelVisibility.txt");
        }

        private string GetNavPanelFilePathInCurrentConfigDir()
        {
            return _SystemFileHelper.CombinePath(GetCurrentConfigDirectory(), "_MN_NavPanelVisibility.txt");
        }

        public string GetNavPanelFilePathInLoginConfigDir()
        {
            // Resolves for the configuration held in _LoginConfig, so the result changes if Init
            // selects another one.
            return GetNavPanelFilePathInLoginConfigDir(_LoginConfig);
        }

        #endregion

        #region Favorites Path

        /// <summary>
        /// Legacy root-level favorites name; the migration looks for it with and without the tenant
        /// in the id.
        /// </summary>
        private string GetFavoritesFilePathInRoot(LoginConfiguration loginConfig, bool withTenant)
        {
            return string.Format("{0}_{1}.xml", "FavoritesConfiguredBy", loginConfig.GetId(withTenant));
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
        /// Returns an empty list when the old Config folder is missing; otherwise it gives the full
        /// paths of its favorites files.
        /// </summary>
        private List<string> GetFavoritesFilePathesInConfigDir()
        {
            if (!MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(GetConfigDirectory()))
            {
                return new List<string>();
            }

            return MNPlatform.Inst.SystemFileHelper.GetFiles(GetConfigDirectory(), "FavoritesConfiguredBy*.xml").Select(name => _SystemFileHelper.CombinePath(GetConfigDirectory(), name)).ToList();
        }

        #endregion

        #region Saved Filters Path

        /// <summary>
        /// Legacy root-level saved-filters name, built the same way as the favorites name.
        /// </summary>
        private string GetSavedFiltersFilePathInRoot(LoginConfiguration loginConfig, bool withTenant)
        {
            return string.Format("{0}_{1}.xml", "SavedFiltersConfiguredBy", loginConfig.GetId(withTenant));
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

        /// <summary>
        /// Puts the server saved-filters file in the given configuration's own directory; unlike
        /// the staging-folder paths, it does not use __CurrentLoginConfiguration__.
        /// </summary>
        private string GetServerFiltersFilePathInCurrentConfigDir(LoginConfiguration loginConfig)
        {
            return _SystemFileHelper.CombinePath(GetLoginConfigDir(loginConfig), "_MN_ServerSavedFilters.xml");
        }

        public string GetServerFiltersFilePathInLoginConfigDir()
        {
            return GetServerFiltersFilePathInCurrentConfigDir(_LoginConfig);
        }

        #endregion

        #region Last Used Filter Path

        /// <summary>
        /// Legacy root-level name of the last used filter option, keyed by the configuration id.
        /// </summary>
        private string GetLastUsedFilterFilePathInRoot(LoginConfiguration loginConfig, bool withTenant)
        {
            return string.Format("{0}_{1}.xml", "LastUsedFilterOptionConfiguredBy", loginConfig.GetId(withTenant));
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

        #endregion

        #region Shortcut Settings Path

        /// <summary>
        /// Legacy shortcut file name; the id always includes the tenant.
        /// </summary>
        private string GetShortcutSettingsFilePathInRoot(LoginConfiguration loginConfig)
        {
            return string.Format("{0}_{1}.xml", "ShortcutsConfiguredBy", loginConfig.GetId(true));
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

        #endregion

		#region LoginSettingDatabase Path

		/// <summary>
		/// Legacy root-level settings database name, such as "appsettings_&lt;id&gt;.db" when the
		/// extension is "db"; the id always includes the tenant.
		/// </summary>
		public string GetLoginSettingDbFilePathInRoot(LoginConfiguration loginConfig)
		{
			return string.Format("appsettings_{0}." + _DbFileExtension, loginConfig.GetId(true));
		}

		/// <summary>
		/// The settings database has the same file name in every configuration directory; only the
		/// directory differs.
		/// </summary>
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

		#endregion

        public string GetShowHideFieldFilePathInLoginConfigDir()
		{
			// Stored in the directory of the configuration held in _LoginConfig, beside the other
			// _MN_ settings files.
			return _SystemFileHelper.CombinePath(GetLoginConfigDir(_LoginConfig), "_MN_ShowHideFields.xml");
		}

        public string GetActiveLiveDbIdPath()
        {
            // Lives in the current configuration directory, so each login configuration keeps its
            // own file.
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), "ActiveLiveDb.txt");
        }

        public string GetDbFilePath(string fileName)
        {
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), fileName);
        }

        /// <summary>
        /// Most paths in this class rest on this method, and its result changes when _LoginConfig
        /// is replaced.
        /// </summary>
        public string GetCurrentLoginConfigDir()
        {
            return GetLoginConfigDir(_LoginConfig);
        }

        public string GetLoginConfigDir(LoginConfiguration config)
        {
            return GetLoginConfigDir(config.ConfigurationName);
        }

		public string GetLoginConfigDir(string configName)
		{
			// The configuration name goes through LoginConfigurationManager.GetDirectoryName
			// before it is used as a folder, so the folder name can differ from the display name.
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
            // Exports are kept under Temp, so they are cleared along with it.
            return _SystemFileHelper.CombinePath(GetTempDirectory(), "Export");
        }

        public string GetExportConfigDir()
        {
            // One export folder per configuration, named the same way as the configuration's own
            // directory.
            return _SystemFileHelper.CombinePath(GetExportDir(), LoginConfigurationManager.GetDirectoryName(_LoginConfig.ConfigurationName));
        }
        
        public string GetCardImagesDir()
        {
            // Card images are kept separately for each login configuration.
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), "CardImages");
        }
        
        public string GetReadCardIdentifiersFilePathInLoginConfigDir()
        {
            return _SystemFileHelper.CombinePath(GetLoginConfigDir(_LoginConfig), "_MN_UnreadTracking.xml");
        }

        public string GetIconPathesFilePath()
        {
            return _SystemFileHelper.CombinePath(GetCurrentLoginConfigDir(), "_MN_IconPathes.xml");
        }
    }
}
