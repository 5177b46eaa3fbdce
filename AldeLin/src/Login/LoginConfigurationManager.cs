/*
 * Keeps the stored login setups in memory, keyed by name, and mirrors them to one XML file that is
 * encrypted when the platform supports it. The constructor reads the file once. Add, Remove and
 * the Update overloads change the dictionary and then rewrite the whole file through Save. Names
 * are trimmed for checking and rejected when empty or when they clash with a stored name, either
 * ignoring case or by folder name. Each setup also gets a folder under DIR_NAME: Add creates it,
 * and RenameDirectory and DeleteDirectory handle it separately from the stored entries.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using AldeLin.Utils;
using AldeLin.Resources.Strings;
using System.Linq;
using System.Xml.Schema;
using System.Text;

namespace AldeLin.Login
{
    /// <summary>
    /// Lazily created singleton over the encrypted file of stored setups, keyed by name.
    /// </summary>
    public class LoginConfigurationManager
    {
        /// <summary>
        /// Instance
        /// </summary>
        public static LoginConfigurationManager Instance
        {
            get
            {
                // The first access builds the instance, and its constructor loads the file, so
                // later reads of Instance see the stored setups.
                if (__Instance == null)
                {
                    __Instance = new LoginConfigurationManager();
                }
                return __Instance;
            }
        }
        static LoginConfigurationManager __Instance;
        #region Constructor

        /// <summary>
        /// Static, so it is shared, and the constructor replaces it. Keys use the default
        /// case-sensitive comparer, so setups that differ only in case are caught only by
        /// IsAlreadyExists.
        /// </summary>
        private static Dictionary<string, LoginConfigurationXml> _Configurations = new Dictionary<string, LoginConfigurationXml>();

        /// <summary>
        /// Load runs before _IsEncryptionNeeded is set, so this first read always uses false.
        /// </summary>
        private LoginConfigurationManager()
        {
            _Configurations = new Dictionary<string, LoginConfigurationXml>();
            Load();

            const bool preferencesSaveLoginConfiguration = true; // we always allow the encryption
            // From here on, Save, Export and any later Load use this flag, which is true only
            // where the platform supports encryption.
            _IsEncryptionNeeded = preferencesSaveLoginConfiguration && MNPlatform.Inst.PlatformBehavior.IsEncryptionSupported;
        }
        #endregion

        #region Methods
        public void Load()
        {
            // Clearing first makes Load a full reload. A missing or empty file leaves no setups at
            // all.
            _Configurations.Clear();

            // Save writes back to this path, so Load must have run first; the constructor makes
            // sure it has.
            _FilePath = FILE_NAME;

            if (!MNPlatform.Inst.SystemFileHelper.IsFileExists(_FilePath))
            {
                return;
            }
            using (Stream fs = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath, MNFileAccess.Read))
            {
                if (fs.Length == 0)
                {
                    return;
                }

                // The file is read with the current flag, so it must have been written with the
                // same setting.
                LoginConfigurationsXml configurations = LoginConfigurationsXml.ReadFrom(fs, _IsEncryptionNeeded);

                foreach (LoginConfigurationXml lc in configurations.LoginConfigurations)
                {
                    // A later entry with the same name replaces an earlier one.
                    _Configurations[lc.ConfigurationName] = lc;
                    // The stored object is this same one, so setting Tenant here also fixes the
                    // entry in the dictionary.
                    if (lc.Tenant == null)
                    {
                        lc.Tenant = string.Empty;
                    }
                }
            }
        }

        public void Save()
        {
            Trace.LogDebug("LoginConfigurationManager::Save: called");

            StringBuilder sb = new StringBuilder();
            // Only for the log: keys "A" and "B" give "A, B, ".
            foreach (string key in _Configurations.Keys)
            {
                sb.AppendFormat("{0}, ", key);
            }
            Trace.LogDebug("LoginConfigurationManager::Save: names = " + sb.ToString());

            LoginConfigurationsXml configurations = new LoginConfigurationsXml();
            // Every entry is written each time, so the file always matches the dictionary,
            // including removals.
            configurations.LoginConfigurations = (from c in _Configurations.Values select c).ToList();

            using (Stream fs = MNPlatform.Inst.SystemFileHelper.OpenFile(_FilePath, MNFileAccess.WriteNew))
            {
                configurations.WriteTo(fs, _IsEncryptionNeeded);
            }
        }

        public string Add(LoginConfiguration loginConfig, string queryId, string name)
        {
            // Passes true, asking for the folder of the setup to be created.
            return Add(loginConfig, queryId, name, true);
        }

        /// <summary>
        /// Checks the name, makes sure the setup folder exists, then stores and saves. Failures
        /// reading or creating the folder are reported as InvalidStringException.
        /// </summary>
        public string Add(LoginConfiguration loginConfig, string queryId, string name, bool createDir)
        {
            // CheckName throws for an empty or trimmed-duplicate name, but returns the untrimmed
            // name, so the key can keep surrounding spaces.
            var newName = CheckName(name);
            // The parent folder must exist before the folder of the setup can be made inside it.
            if (!MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(DIR_NAME))
            {
                MNPlatform.Inst.SystemFileHelper.CreateDirectory(DIR_NAME);
            }

            var fileHelper = MNPlatform.Inst.CreateFileHelper(null);
            // The folder of the setup is derived from its name. A folder that already exists is
            // reused.
            var dir = fileHelper.GetLoginConfigDir(newName);
            bool exists;
            // Any error while checking or creating the folder, for example from a name the file
            // system rejects, is logged and surfaces as InvalidStringException. At that point
            // nothing has been stored yet.
            try
            {
                exists = MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(dir);
            }
            catch (Exception e)
            {
                Trace.LogError(e);
                throw new InvalidStringException();
            }
            if (!exists)
            {
                try
                {
                    MNPlatform.Inst.SystemFileHelper.CreateDirectory(dir);
                }
                catch (Exception e)
                {
                    Trace.LogError(e);
                    throw new InvalidStringException();
                }
            }

            // This clears fields on the caller's own object, before it is wrapped for storage.
            RemoveNotUsedParameters(loginConfig);

            // Uses assignment rather than Add, so an existing key is replaced instead of throwing.
            _Configurations[newName] = new LoginConfigurationXml(newName, loginConfig, queryId);

            Save();

            return newName;
        }

        /// <summary>
        /// Keeps only the credentials of the chosen sign-in. An O365 setup loses its user name,
        /// password and domain, and any other setup loses all its O365 values.
        /// </summary>
        void RemoveNotUsedParameters(LoginConfiguration loginConfig)
        {
            if (loginConfig.IsO365Auth)
            {
                loginConfig.Username = string.Empty;
                loginConfig.Password = string.Empty;
                loginConfig.Domain = string.Empty;
            }
            else
            {
                loginConfig.O365AppID = string.Empty;
                loginConfig.O365AppIDUri = string.Empty;
                loginConfig.O365RedirectUri = string.Empty;
                loginConfig.O365TenantID = string.Empty;
                loginConfig.O365UserID = string.Empty;
                loginConfig.O365PIN = string.Empty;
            }
        }

        public string CheckName(string name)
        {
            // A null or blank name trims to empty and throws EmptyConfigurationNameException
            // before the clash check.
            string newName = CheckNameLength(name);
            if (IsAlreadyExists(newName))
            {
                throw new AlreadyExistsException();
            }
            return name;
        }

        /// <summary>
        /// Names clash if they are equal ignoring case, or if they map to the same folder name. For
        /// example "a/b" and "a_b" clash when '/' is an invalid file name character.
        /// </summary>
        private bool IsAlreadyExists(string name)
        {
            // Example: with "Main" stored, "MAIN" clashes here at once.
            string lowerName = name.ToLower();
            if (_Configurations.Keys.Any(n => n.ToLower() == lowerName))
            {
                return true;
            }
            // check also the directory names
            string dirName = GetDirectoryName(lowerName);
            return _Configurations.Keys.Any((n => GetDirectoryName(n).ToLower() == dirName));
        }

        private static string CheckNameLength(string name)
        {
            var newName = GetConfigName(name);
            if (string.IsNullOrEmpty(newName))
            {
                throw new EmptyConfigurationNameException();
            }
            return newName;
        }

        public void Remove(string name)
        {
            Trace.LogInfo("LoginConfigurationManager::Remove: " + name);
            // An unknown name changes nothing, but the file is still rewritten. The setup's folder
            // stays; DeleteDirectory removes it.
            _Configurations.Remove(name);
            Save();
        }

        public void Update(LoginConfiguration loginConfig)
        {
            // Uses the name carried inside the setup as the key to replace.
            Update(loginConfig, loginConfig.ConfigurationName);
        }

        public void Update(LoginConfiguration loginConfig, string name)
        {
            // Keeps the stored QueryId across the update. The old entry is removed first so the
            // duplicate check in Add does not reject the same name.
            var queryId = string.Empty;
            if (_Configurations.ContainsKey(name))
            {
                queryId = _Configurations[name].QueryId;
                _Configurations.Remove(name);
            }
            Add(loginConfig, queryId, name);
        }

        public void Update(LoginConfiguration loginConfig, string queryId, string name)
        {
            // An empty name throws here, before the stored entry is removed.
            CheckNameLength(name);
            // Only an exact key match is removed. The supplied queryId replaces the stored one.
            if (_Configurations.ContainsKey(name))
            {
                _Configurations.Remove(name);
            }
            Add(loginConfig, queryId, name);
        }

        /// <summary>
        /// Appends " (1)", " (2)" and so on to the original name until it is unique. Example:
        /// "Main" becomes "Main (1)" when "Main" exists.
        /// </summary>
        public void AddAndRenameIfNeeded(LoginConfiguration config)
        {
            string newName = config.ConfigurationName;
            int count = 1;
            for (; ; )
            {
                // Each candidate is trimmed, so the name that is stored has no surrounding spaces.
                newName = CheckNameLength(newName);
                if (!IsAlreadyExists(newName))
                {
                    break;
                }
                // The suffix always goes on the original name, not on the last candidate. Example:
                // with "Main" and "Main (1)" stored, "Main (1)" clashes, so "Main (2)" is used.
                newName = config.ConfigurationName + " (" + (count++) + ")";
            }
            // Written back so the caller's object carries the name that is actually stored.
            config.ConfigurationName = newName;
            Add(config, string.Empty, newName);
        }

        public void RenameDirectory(string oldName, string newName)
        {
            Trace.LogInfo("LoginConfigurationManager::RenameDirectory: " + oldName + " -> " + newName);
            var fileHelper = MNPlatform.Inst.CreateFileHelper(null);
            var oldPath = fileHelper.GetLoginConfigDir(oldName);
            // A setup without a folder is skipped silently. The stored entries are not renamed
            // here.
            if (!MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(oldPath))
            {
                return;
            }
            // The new name is passed as a bare folder name, not a full path.
            MNPlatform.Inst.SystemFileHelper.RenameDirectory(oldPath, GetDirectoryName(newName));
        }


        public void DeleteDirectory(string name)
        {
            Trace.LogInfo("LoginConfigurationManager::DeleteDirectory: " + name);
            var fileHelper = MNPlatform.Inst.CreateFileHelper(null);
            var dir = fileHelper.GetLoginConfigDir(name);
            if (!MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(dir))
            {
                return;
            }
            // Only the folder is deleted; the entry stays until Remove is called.
            MNPlatform.Inst.SystemFileHelper.DeleteDirectory(dir);
        }

        public LoginConfigurationXml Get(LoginConfiguration loginConfig)
        {
            // Returns the first stored entry, in dictionary order, that Equals with false accepts,
            // or null when none does.
            return (from c in _Configurations.Values where c.Equals(loginConfig, false) select c).FirstOrDefault();
        }

        public List<string> GetSortedNames()
        {
            // A new list, so callers can change it without touching the stored keys.
            var names = _Configurations.Keys.ToList();
            // Ordinal or culture sort of keys; callers show setups in this order.
            names.Sort();
            return names;
        }

        public LoginConfigurationXml Get(string name)
        {
            // An exact, case-sensitive key lookup that returns null rather than throwing for an
            // unknown name.
            if (!_Configurations.ContainsKey(name))
            {
                return null;
            }
            return _Configurations[name];
        }
        public IEnumerable<LoginConfigurationXml> Get()
        {
            // A live view, so later Add or Remove calls show through it.
            return _Configurations.Values;
        }

        /// <summary>
        /// Trims the name and replaces each character that is invalid in file names with '_'.
        /// </summary>
        public static string GetDirectoryName(string configName)
        {
            var invalidChars = MNPlatform.Inst.SystemFileHelper.GetInvalidFileNameChars();
            return StringHelper.ReplaceCharacters(GetConfigName(configName), invalidChars, '_');
        }

        /// <summary>
        /// Null gives an empty string; otherwise the name loses its surrounding spaces, so "  Main
        /// " gives "Main".
        /// </summary>
        public static string GetConfigName(string name)
        {
            return name?.Trim() ?? string.Empty;
        }

        public void Export(string dir, string configName)
        {
            // The export file has the same name as the main file, is placed in the given folder,
            // and holds only the named setup.
            string filename = MNPlatform.Inst.SystemFileHelper.CombinePath(dir, FILE_NAME);
            LoginConfigurationsXml configurations = new LoginConfigurationsXml();
            configurations.LoginConfigurations = new List<LoginConfigurationXml>();
            configurations.LoginConfigurations.Add(Get(configName));
            using (Stream fs = MNPlatform.Inst.SystemFileHelper.OpenFile(filename, MNFileAccess.WriteNew))
            {
                // Written with the same encryption flag, so Load can read it back only where the
                // flag has the same value.
                configurations.WriteTo(fs, _IsEncryptionNeeded);
            }
        }
        #endregion

        public const string FILE_NAME = "LoginConfigurations.xml";
        public const string DIR_NAME = "LoginConfigurations";

        /// <summary>
        /// Set by Load and reused by Save.
        /// </summary>
        private string _FilePath;
        /// <summary>
        /// Shared by Load, Save and Export, so one setting governs the file format.
        /// </summary>
        private bool _IsEncryptionNeeded;
    }
}
