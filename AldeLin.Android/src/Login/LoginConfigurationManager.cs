/*
 * Keeps the named login configurations in a static dictionary that is loaded from an XML file and
 * written back in full after every add or remove. A lazily created singleton loads the file on
 * first access. Adding a configuration validates its name against both existing names and the
 * directory names they map to, creates a per-configuration directory, blanks the credential fields
 * of the authentication mode not in use, then saves. Other methods rename, delete or export
 * configurations and their directories.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AldeLin.Login;
using AldeLin.Utils;

namespace AldeLin.Login
{
    public class LoginConfigurationManager
    {
        public const string FILE_NAME = "LoginConfigurations.xml";
        public const string DIR_NAME = "LoginConfigurations";
        string _FilePath;
        /// <summary>
        /// Keyed by configuration name, compared case-sensitively by the dictionary.
        /// Case-insensitive duplicate checks are done separately in IsAlreadyExists.
        /// </summary>
        static Dictionary<string, LoginConfigurationXml> _Configurations = new Dictionary<string, LoginConfigurationXml>();

        static LoginConfigurationManager __Instance;
        /// <summary>
        /// Created on first access, which also loads the stored file.
        /// </summary>
        public static LoginConfigurationManager Instance
        {
            get
            {
                if (__Instance == null)
                    __Instance = new LoginConfigurationManager();
                return __Instance;
            }
        }

        LoginConfigurationManager()
        {
            _Configurations = new Dictionary<string, LoginConfigurationXml>();
            Load();
        }

        /// <summary>
        /// The dictionary is cleared first, so a missing or empty file leaves no configurations. If
        /// the file repeats a name, the last entry wins. A null Tenant is normalised to an empty
        /// string.
        /// </summary>
        public void Load()
        {
            _Configurations.Clear();

            _FilePath = FILE_NAME;
            if (!MNPlatform.Inst.SystemFileHelper.IsFileExists(_FilePath))
                return;

            LoginConfigurationsXml configs;
            using (Stream fileStream = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath, MNFileAccess.Read))
            {
                if (fileStream.Length == 0)
                    return;
                configs = LoginConfigurationsXml.ReadFrom(fileStream);
            }

            foreach (LoginConfigurationXml config in configs.LoginConfigurations)
            {
                _Configurations[config.ConfigurationName] = config;
                if (config.Tenant == null)
                    config.Tenant = string.Empty;
            }
        }

        /// <summary>
        /// Rewrites the whole file from the current dictionary, replacing earlier content.
        /// </summary>
        public void Save()
        {
            LoginConfigurationsXml configurations = new LoginConfigurationsXml();
            configurations.LoginConfigurations = _Configurations.Values.ToList();
            using (Stream fileStream = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath, MNFileAccess.WriteNew))
            {
                configurations.WriteTo(fileStream);
            }
        }
        
        public string Add(LoginConfiguration loginConfig, string queryId, string name)
        {
            return Add(loginConfig, queryId, name, true);
        }

        /// <summary>
        /// CheckName returns the name exactly as passed; the trimmed form is only used for its
        /// checks, so the stored key is untrimmed. Failures while checking or creating the
        /// configuration directory are logged and rethrown as InvalidStringException. Nothing is
        /// stored or saved until the directory exists.
        /// </summary>
        public string Add(LoginConfiguration loginConfig, string queryId, string name, bool createDir)
        {
            string validName = CheckName(name);
            if (!MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(DIR_NAME))
                MNPlatform.Inst.SystemFileHelper.CreateDirectory(DIR_NAME);

            var configDir = MNPlatform.Inst.CreateFileHelper(null).GetLoginConfigDir(validName);
            bool loginConfigDirExists;
            try
            {
                loginConfigDirExists = MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(configDir);
            }
            catch (System.Exception ex)
            {
                Trace.LogError(ex);
                throw new InvalidStringException();
            }
            if (!loginConfigDirExists)
            {
                try
                {
                    MNPlatform.Inst.SystemFileHelper.CreateDirectory(configDir);
                }
                catch (System.Exception ex)
                {
                    Trace.LogError(ex);
                    throw new InvalidStringException();
                }
            }

            RemoveNotUsedParameters(loginConfig);
            _Configurations[validName] = new LoginConfigurationXml(validName, loginConfig, queryId);
            Save();

            return validName;
        }

        /// <summary>
        /// Modifies the caller's object. O365 configurations lose username, password and domain;
        /// all others lose every O365 field.
        /// </summary>
        void RemoveNotUsedParameters(LoginConfiguration loginConfig)
        {
            if (loginConfig.IsO365Auth)
            {
                loginConfig.Username = string.Empty;
                loginConfig.Password = string.Empty;
                loginConfig.Domain = string.Empty;
                return;
            }
            loginConfig.O365AppID = string.Empty;
            loginConfig.O365AppIDUri = string.Empty;
            loginConfig.O365RedirectUri = string.Empty;
            loginConfig.O365TenantID = string.Empty;
            loginConfig.O365UserID = string.Empty;
            loginConfig.O365PIN = string.Empty;
        }

        public string CheckName(string name)
        {
            string validName = CheckNameLength(name);
            if (IsAlreadyExists(validName))
            {
                throw new AlreadyExistsException();
            }
            return name;
        }

        /// <summary>
        /// Two names clash if they match ignoring case, or if they map to the same directory name.
        /// For example, if ':' is an invalid file-name character, "A:1" and "a_1" both become
        /// "a_1".
        /// </summary>
        bool IsAlreadyExists(string name)
        {
            string lowerName = name.ToLower();
            if (_Configurations.Keys.Any(n => n.ToLower() == lowerName))
                return true;
            string dirName = GetDirectoryName(lowerName);
            // With no stored names there is no directory to share.
            if (_Configurations.Count == 0)
                return false;
            return _Configurations.Keys.Any(n => GetDirectoryName(n).ToLower() == dirName);
        }

        /// <summary>
        /// Trims the name; null, empty or whitespace-only names throw
        /// EmptyConfigurationNameException.
        /// </summary>
        static string CheckNameLength(string name)
        {
            string validName = GetConfigName(name);
            if (string.IsNullOrEmpty(validName))
            {
                throw new EmptyConfigurationNameException();
            }
            return validName;
        }

        public void Remove(string name)
        {
            _Configurations.Remove(name);
            Save();
        }

        /// <summary>
        /// Removing the existing entry first lets Add's duplicate check pass when the name is
        /// unchanged. The key lookup is case-sensitive.
        /// </summary>
        public void Update(LoginConfiguration loginConfig, string queryId, string name)
        {
            CheckNameLength(name);
            if (_Configurations.ContainsKey(name))
            {
                _Configurations.Remove(name);
            }
            this.Add(loginConfig, queryId, name);
        }

        /// <summary>
        /// On a clash, a counter is appended to the original name until a free one is found. For
        /// example, with "Prod" and "Prod (1)" taken, the loop tries "Prod (1)" and then settles on
        /// "Prod (2)". The chosen name is written back to the config, which is added with an empty
        /// query id.
        /// </summary>
        public void AddAndRenameIfNeeded(LoginConfiguration config)
        {
            string configName = config.ConfigurationName;
            int renameIndex = 1;
            while (true)
            {
                configName = CheckNameLength(configName);
                if (!IsAlreadyExists(configName))
                    break;
                configName = string.Format("{0} ({1})", config.ConfigurationName, renameIndex++);
            }
            config.ConfigurationName = configName;
            this.Add(config, string.Empty, configName);
        }

        /// <summary>
        /// Does nothing when the old directory is absent. The new name is converted with
        /// GetDirectoryName before renaming.
        /// </summary>
        public void RenameDirectory(string oldName, string newName)
        {
            var oldDir = MNPlatform.Inst.CreateFileHelper(null).GetLoginConfigDir(oldName);
            if (!MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(oldDir))
                return;
            MNPlatform.Inst.SystemFileHelper.RenameDirectory(oldDir, GetDirectoryName(newName));
        }

        public void DeleteDirectory(string name)
        {
            var dir = MNPlatform.Inst.CreateFileHelper(null).GetLoginConfigDir(name);
            if (!MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(dir))
                return;
            MNPlatform.Inst.SystemFileHelper.DeleteDirectory(dir);
        }

        /// <summary>
        /// Returns the first stored configuration equal to the given one, or null if none matches.
        /// </summary>
        public LoginConfigurationXml Get(LoginConfiguration loginConfig)
        {
            return
                _Configurations.Values.Where(c => c.Equals(loginConfig, false)).FirstOrDefault();
        }

        /// <summary>
        /// Returns a copy of the names, sorted with the default string comparer.
        /// </summary>
        public List<string> GetSortedNames()
        {
            List<string> names = _Configurations.Keys.ToList();
            names.Sort();
            return names;
        }

        public LoginConfigurationXml Get(string name)
        {
            if (!_Configurations.ContainsKey(name))
                return null;

            return _Configurations[name];
        }

        /// <summary>
        /// Trims the name and replaces each invalid file-name character with '_', so different
        /// names can share one directory name.
        /// </summary>
        public static string GetDirectoryName(string configName)
        {
            char[] invalidFileNameChars = MNPlatform.Inst.SystemFileHelper.GetInvalidFileNameChars();
            return StringHelper.ReplaceCharacters(GetConfigName(configName), invalidFileNameChars, '_');
        }

        public static string GetConfigName(string name)
        {
            if (name == null)
                return string.Empty;
            return name.Trim();
        }

        /// <summary>
        /// Writes a file under the standard file name into the given directory, holding only the
        /// named configuration.
        /// </summary>
        public void Export(string dir, string configName)
        {
            string fileName = MNPlatform.Inst.SystemFileHelper.CombinePath(dir, FILE_NAME);
            LoginConfigurationsXml exportLoginCfg = new LoginConfigurationsXml()
            {
                LoginConfigurations = new List<LoginConfigurationXml>()
                {
                    Get(configName)
                }
            };
            using (Stream fileStream = MNPlatform.Inst.SystemFileHelper.OpenFile(fileName, MNFileAccess.WriteNew))
            {
                exportLoginCfg.WriteTo(fileStream);
            }
        }
    }
}
