/*
 * Static helpers that build, find and check login configurations. The demo server configuration is
 * built fresh from fixed values plus the current UI language. GetConfiguration falls back to that
 * demo configuration when a name is the demo name or is not found by LoginConfigurationManager,
 * and GetSelectedConfiguration resolves the name stored under a settings key through the same
 * path. CheckLoginConfigurationFields collects every missing-field message into one
 * newline-separated text and shows it in a single error box. Other members derive default names,
 * create per-configuration directories and read a stored O365 user.
 */
using AldeLin.Utils;
using AldeLin.Database;
using System.Globalization;
using AldeLin.Resources.Strings;

namespace AldeLin.Login
{
    public static class LoginConfigurationHelper
    {
        public static string DefaultUsername
        {
            get
            {
                return "aldelindemo\\demo_en";
            }
        }
        public static string GetDefaultUsername()
        {
            // DefaultUsername is fixed as "aldelindemo\\demo_en", so this comparison never
            // matches and the name is always built from the current language.
            if (DefaultUsername == "apollo")
            {
                return DefaultUsername;
            }
            else
            {
                // Builds the demo user from the language code, e.g. "DE" gives
                // "aldelindemo\\demo_de".
                return
                    string.Format("aldelindemo\\demo_{0}",
                                        GetCurrentLanguage().ToLower());
            }
        }
        /// <summary>
        /// Reserved name that GetConfiguration and the list controller compare against to recognise
        /// the demo entry. A stored configuration with exactly this name would be shadowed by
        /// GetConfiguration.
        /// </summary>
        public static string DemoServerLoginConfigName
        {
            get
            {
                return "<Demo server>";
            }
        }
        /// <summary>
        /// Returns a new instance on each call, so callers may modify it without affecting later
        /// calls. Its username and language reflect the UI culture at the moment of the call.
        /// </summary>
        public static LoginConfiguration GetDemoServerConfig()
        {
            return new LoginConfiguration(DemoServerLoginConfigName,
                                          GetDefaultUsername(),
                                          GetCurrentLanguage(),
                                          "demo-server.example",
                                          "",
                                          "CRONUS Ltd",
                                          null, "", "AldeLin100_NUP", true, "DEMO_PASSWORD_PLACEHOLDER", true, "", false, string.Empty,
                string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, false, true, string.Empty);
        }
        /// <summary>
        /// This wrapper is for pages that don't know the current login conf
        /// they should say the current configuration with this
        /// </summary>
        /// <returns>returns a login config</returns>
        public static LoginConfiguration GetConfiguration(string name)
        {
            // The demo name is handled before the manager lookup, so the demo configuration is
            // never read from the stored configurations.
            if (name == DemoServerLoginConfigName)
            {
                return GetDemoServerConfig();
            }
            LoginConfiguration loginConfiguration = LoginConfigurationManager.Instance.Get(name);
            // An unknown name is logged and replaced by the demo configuration rather than
            // reported, so callers always get a non-null result here.
            if (loginConfiguration == null)
            {
                Trace.LogDebug("LoginConfigurationHelper::GetConfiguration: login config not found, changing to demo, " + name);
                loginConfiguration = GetDemoServerConfig();
            }
            return loginConfiguration;
        }
        /// <summary>
        /// Takes the two-letter ISO name of the current UI culture (for example "de" for de-AT),
        /// logs it together with the full culture name, and maps it to the app's upper-case code.
        /// </summary>
        public static string GetCurrentLanguage()
        {
            string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            Trace.LogDebug(CultureInfo.CurrentUICulture.Name);
            Trace.LogInfo(lang);

            return GetCurrentLanguage(lang);
        }
        /// <summary>
        /// Maps a language tag by prefix after lower-casing, so "pt-BR" gives "PT" and any unlisted
        /// tag, such as "fi", gives "EN". A null argument throws at ToLower.
        /// </summary>
        public static string GetCurrentLanguage(string language)
        {
            language = language.ToLower();
            if (language.StartsWith("cs"))
            {
                return "CS";
            }
            if (language.StartsWith("da"))
            {
                return "DA";
            }
            else if (language.StartsWith("de"))
            {
                return "DE";
            }
            else if (language.StartsWith("es"))
            {
                return "ES";
            }
            else if (language.StartsWith("fr"))
            {
                return "FR";
            }
            else if (language.StartsWith("hr"))
            {
                return "HR";
            }
            else if (language.StartsWith("hu"))
            {
                return "HU";
            }
            else if (language.StartsWith("is"))
            {
                return "IS";
            }
            else if (language.StartsWith("it"))
            {
                return "IT";
            }
            else if (language.StartsWith("ja"))
            {
                // Japanese is reported as "JP", not the ISO "JA".
                return "JP";
            }
            else if (language.StartsWith("nb"))
            {
                // Only "nb" gives "NO"; "nn" and "no" match no branch and fall through to "EN".
                return "NO";
            }
            else if (language.StartsWith("nl"))
            {
                return "NL";
            }
            else if (language.StartsWith("pl"))
            {
                return "PL";
            }
            else if (language.StartsWith("pt"))
            {
                return "PT";
            }
            else if (language.StartsWith("ro"))
            {
                return "RO";
            }
            else if (language.StartsWith("sk"))
            {
                return "SK";
            }
            else if (language.StartsWith("sv"))
            {
                return "SV";
            }
            else if (language.StartsWith("vi"))
            {
                return "VI";
            }
            else if (language.StartsWith("zh"))
            {
                return "ZH";
            }
            else if (language.StartsWith("tr"))
            {
                return "TR";
            }
            else
            {
                return "EN";
            }
        }
        /// <summary>
        /// Recomputed from the UI culture on every read, so it follows culture changes. It is true
        /// only when the mapped code is "HU".
        /// </summary>
        public static bool IsCurrentLanguageHungarian
        {
            get
            {
                string currentLanguage = GetCurrentLanguage();
                return currentLanguage.StartsWith("HU");
            }
        }

        /// <summary>
        /// Username, and password when checkPassword is set, are required only for non-O365 logins.
        /// Server, instance and company are always required, and the four O365 identifiers only for
        /// O365 logins. All failures are collected before anything is shown, so the user sees every
        /// problem at once, and the method returns false after showing them. The non-O365 fields
        /// are read with Length, so a null there throws, while the O365 fields treat null as empty.
        /// </summary>
        public static bool CheckLoginConfigurationFields(LoginConfiguration config, bool checkPassword, object owner)
        {
            var errorBuffer = new System.Text.StringBuilder();
            if (!config.IsO365Auth)
            {
                if (config.Username.Length == 0)
                {
                    AppendErrorMessage(errorBuffer, Strings.ERROR_LOGIN_USERNAME_MANDATORY);
                }
                if (checkPassword && config.Password.Length == 0)
                {
                    AppendErrorMessage(errorBuffer, Strings.ERROR_LOGIN_PASSWORD_MANDATORY);
                }
            }
            if (config.Server.Length == 0)
            {
                AppendErrorMessage(errorBuffer, Strings.ERROR_LOGIN_SERVER_MANDATORY);
            }
            if (config.Instance.Length == 0)
            {
                AppendErrorMessage(errorBuffer, Strings.ERROR_LOGIN_INSTANCE_MANDATORY);
            }
            if (config.Company.Length == 0)
            {
                AppendErrorMessage(errorBuffer, Strings.ERROR_LOGIN_COMPANY_MANDATORY);
            }
            if (config.IsO365Auth)
            {
                if (string.IsNullOrEmpty(config.O365AppID))
                {
                    AppendErrorMessage(errorBuffer, Strings.ERROR_LOGIN_O365_APP_ID_MANDATORY);
                }
                if (string.IsNullOrEmpty(config.O365AppIDUri))
                {
                    AppendErrorMessage(errorBuffer, Strings.ERROR_LOGIN_O365_APP_ID_URI_MANDATORY);
                }
                if (string.IsNullOrEmpty(config.O365RedirectUri))
                {
                    AppendErrorMessage(errorBuffer, Strings.ERROR_LOGIN_O365_REDIRECT_URI_MANDATORY);
                }
                if (string.IsNullOrEmpty(config.O365TenantID))
                {
                    AppendErrorMessage(errorBuffer, Strings.ERROR_LOGIN_O365_TENANT_ID_MANDATORY);
                }
            }
            if (errorBuffer.Length > 0)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(errorBuffer.ToString(), null, owner);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Inserts a newline only before the second and later messages, so errors A and B give
        /// "A\nB" with no leading or trailing break.
        /// </summary>
        private static void AppendErrorMessage(System.Text.StringBuilder message, string error)
        {
            if (message.Length > 0)
            {
                message.Append("\n");
            }
            message.Append(error);
        }

        /// <summary>
        /// Reads the name stored under LAST_USED_CONFIG_NAME. Because GetConfiguration falls back
        /// to the demo configuration, an unknown stored name yields the demo.
        /// </summary>
        public static LoginConfiguration GetSelectedConfiguration(IAppDBManager db)
        {
            return GetConfiguration(db.LoadSetting(LAST_USED_CONFIG_NAME));
        }

        /// <summary>
        /// Creates a directory only for those known configuration names that lack one. A
        /// LoginConfiguration that carries just the name is enough to obtain the file helper that
        /// gives the path.
        /// </summary>
        public static void CreateLoginConfigDirectories()
        {
            using (var appDBManager = MNPlatform.Inst.CreateAppDBManager())
            {
                foreach (var configName in LoginConfigurationManager.Instance.GetSortedNames())
                {
                    var fileHelper = MNPlatform.Inst.CreateFileHelper(new LoginConfiguration() { ConfigurationName = configName });
                    string dir = fileHelper.GetLoginConfigDir(configName);
                    if (!MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(dir))
                    {
                        MNPlatform.Inst.SystemFileHelper.CreateDirectory(dir);
                    }
                }
            }
        }
        /// <summary>
        /// Creates the default name of the configuration.
        /// Logic: Company + space + ( + Username + )
        /// </summary>
        /// <returns>The default name of the configuration.</returns>
        /// <param name="loginConfig">Login configuration.</param>
        public static string CreateDefaultName(LoginConfiguration loginConfig)
        {
            // Company "Shop" and username "user1" give "Shop (user1)". Empty fields still produce
            // the parentheses, giving " ()".
            return string.Format("{0} ({1})", loginConfig.Company, loginConfig.Username);
        }

        /// <summary>Gets the O365 user.</summary>
        /// <returns>
        /// Returns the current o365User if not null/empty,
        /// otherwise the stored one of the original (or current) login config if it is not new,
        /// otherwise an empty string
        /// </returns>
        /// <param name="currentLoginConfig">Current login config.</param>
        /// <param name="originalLoginConfig">Original login config.</param>
        /// <param name="isNew">If set to <c>true</c> is new.</param>
        public static string GetO365User(LoginConfiguration currentLoginConfig, LoginConfiguration originalLoginConfig, bool isNew)
        {
            if (!string.IsNullOrEmpty(currentLoginConfig.O365User))
            {
                return currentLoginConfig.O365User;
            }
            string o365User;
            if (!isNew)
            {
                // The settings store comes from originalLoginConfig, or from currentLoginConfig
                // when that is null, and is disposed right after the single read.
                using (var loginSettingDBManager = MNPlatform.Inst.CreateLoginSettingDBManager(originalLoginConfig ?? currentLoginConfig))
                {
                    o365User = loginSettingDBManager.LoadSetting("O365User");
                }
            }
            else
            {
                return string.Empty;
            }
            return o365User;
        }


        /// <summary>
        /// Settings key that GetSelectedConfiguration reads to find the name of the selected
        /// configuration.
        /// </summary>
        const string LAST_USED_CONFIG_NAME = "LoginConfigSelectedName";
    }
}
