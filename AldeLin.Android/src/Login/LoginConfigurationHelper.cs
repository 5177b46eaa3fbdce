/*
 * Static helpers for login configurations: the built-in demo server configuration, lookup that
 * falls back to it, mapping of the UI culture to an upper-case language code, field and PIN checks
 * that gather all errors into one message, and per-configuration directory and setting access.
 * GetConfiguration returns the demo configuration both for its reserved name and for names the
 * manager does not return, so callers get a configuration instead of null.
 */
using System;
using System.Globalization;
using AldeLin.Database;
using AldeLin.Resources.Strings;
using AldeLin.Upgrade.SpecialLoginConfig;
using AldeLin.Utils;
using System.Text;
using AldeLin.Card.FieldClass;
using AldeLin.Card.FieldValues;
using AldeLin.Utils.ListViewController;

namespace AldeLin.Login
{
    public static class LoginConfigurationHelper
    {
        #region +++++++++++++++ Properties +++++++++++++++

        public static string DefaultUsername
        {
            get
            {
                return "demo_en";
            }
        }

        #endregion

        #region +++++++++++++++ Public methods +++++++++++++++

        /// <summary>
        /// Returns "demo_" followed by the lower-cased language code, for example "demo_de" under a
        /// German UI and "demo_en" for unlisted languages.
        /// </summary>
        public static string GetDefaultUsername()
        {
            if (DefaultUsername == "apollo")
                return DefaultUsername;
            return string.Format("demo_{0}", GetCurrentLanguage().ToLower());
        }

        public static string DemoServerLoginConfigName
        {
            get { return "<Demo server>"; }
        }

        /// <summary>
        /// Built anew on each call, with the user name and language taken from the current UI
        /// culture.
        /// </summary>
        public static LoginConfiguration GetDemoServerConfig()
        {
            return new LoginConfiguration(
                DemoServerLoginConfigName,

                GetDefaultUsername(),
                GetCurrentLanguage(),
                "demo-server.example",
                "aldelin",
                "CRONUS Ltd",
                "",
                "AldeLin49",
                false,
                "<DEMO_PASSWORD>",
                true,
                false,
                String.Empty,
                String.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty
                );
        }

        /// <summary>
        /// A name that is neither the demo name nor found by the manager falls back to the demo
        /// configuration.
        /// </summary>
        public static LoginConfiguration GetConfiguration(string name)
        {
            if (name == DemoServerLoginConfigName)
                return GetDemoServerConfig();

            var config = LoginConfigurationManager.Instance.Get(name);
            if (config == null)
                return GetDemoServerConfig();

            return config;
        }

        public static string GetCurrentLanguage()
        {
            string language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            Trace.LogInfo(language);
            return GetCurrentLanguage(language);
        }

        /// <summary>
        /// Matches by prefix after lower-casing, so "de-AT" gives "DE". Most codes are the
        /// upper-cased prefix, but "ja" gives "JP", "nb" gives "NO", and anything unlisted gives
        /// "EN". language must not be null.
        /// </summary>
        public static string GetCurrentLanguage(string language)
        {
            language = language.ToLower();

            if (language.StartsWith("cs")) return "CS";
            if (language.StartsWith("da")) return "DA";
            if (language.StartsWith("de")) return "DE";
            if (language.StartsWith("es")) return "ES";
            if (language.StartsWith("fr")) return "FR";
            if (language.StartsWith("hr")) return "HR";
            if (language.StartsWith("hu")) return "HU";
            if (language.StartsWith("is")) return "IS";
            if (language.StartsWith("it")) return "IT";
            if (language.StartsWith("ja")) return "JP";
            if (language.StartsWith("nb")) return "NO";
            if (language.StartsWith("nl")) return "NL";
            if (language.StartsWith("pl")) return "PL";
            if (language.StartsWith("pt")) return "PT";
            if (language.StartsWith("ro")) return "RO";
            if (language.StartsWith("sk")) return "SK";
            if (language.StartsWith("sv")) return "SV";
            if (language.StartsWith("vi")) return "VI";
            if (language.StartsWith("zh")) return "ZH";
            if (language.StartsWith("tr")) return "TR";
            return "EN";
        }

        /// <summary>
        /// Uses the mapped code, so any culture starting with "hu" counts.
        /// </summary>
        public static bool IsCurrentLanguageHungarian
        {
            get
            {
                return GetCurrentLanguage().StartsWith("HU");
            }
        }

        /// <summary>
        /// Collects every problem before reporting, so one error box lists them all; it returns
        /// true only when none were found. User name and password are required only without O365,
        /// and the password only when checkPassword is set. Server, instance and company are always
        /// required and are read by Length, so they must not be null.
        /// </summary>
        public static bool CheckLoginConfigurationFields(LoginConfiguration config, bool checkPassword, object owner)
        {
            var message = new StringBuilder();
            if (!config.IsO365Auth)
            {
                if (config.Username.Length == 0)
                {
                    AppendErrorMessage(message, Strings.ERROR_LOGIN_USERNAME_MANDATORY);
                }
                if (checkPassword && config.Password.Length == 0)
                {
                    AppendErrorMessage(message, Strings.ERROR_LOGIN_PASSWORD_MANDATORY);
                }
            }

            if (config.Server.Length == 0)
            {
                AppendErrorMessage(message, Strings.ERROR_LOGIN_SERVER_MANDATORY);
            }
            if (config.Instance.Length == 0)
            {
                AppendErrorMessage(message, Strings.ERROR_LOGIN_INSTANCE_MANDATORY);
            }
            if (config.Company.Length == 0)
            {
                AppendErrorMessage(message, Strings.ERROR_LOGIN_COMPANY_MANDATORY);
            }
            if (config.IsO365Auth)
            {
                if (String.IsNullOrEmpty(config.O365AppID))
                {
                    AppendErrorMessage(message, Strings.ERROR_LOGIN_O365_APP_ID_MANDATORY);
                }
                if (String.IsNullOrEmpty(config.O365AppIDUri))
                {
                    AppendErrorMessage(message, Strings.ERROR_LOGIN_O365_APP_ID_URI_MANDATORY);
                }
                if (String.IsNullOrEmpty(config.O365RedirectUri))
                {
                    AppendErrorMessage(message, Strings.ERROR_LOGIN_O365_REDIRECT_URI_MANDATORY);
                }
                if (String.IsNullOrEmpty(config.O365TenantID))
                {
                    AppendErrorMessage(message, Strings.ERROR_LOGIN_O365_TENANT_ID_MANDATORY);
                }

                CheckO365PIN(config, message);
            }

            if (message.Length == 0)
            {
                return true;
            }

            MNPlatform.Inst.MessageBoxHelper.ShowError(message.ToString(), null, owner);
            return false;
        }

        /// <summary>
        /// An empty PIN reports only the mandatory message. Otherwise a PIN of 4 to 10 characters
        /// goes to SetReal, and a FormatException from either check adds the PIN error; "123", for
        /// example, fails on length.
        /// </summary>
        private static void CheckO365PIN(LoginConfiguration config, StringBuilder message)
        {
            if (String.IsNullOrEmpty(config.O365PIN))
            {
                AppendErrorMessage(message, Strings.ERROR_LOGIN_O365_PIN_MANDATORY);
                return;
            }
            try
            {
                if (config.O365PIN.Length < 4 || config.O365PIN.Length > 10)
                {
                    throw new FormatException();
                }
                new IntegerFieldValue().SetReal(config.O365PIN, false);
            }
            catch (FormatException)
            {
                AppendErrorMessage(message, Strings.ERROR_O365_PIN);
            }
        }

        /// <summary>
        /// Separates entries with a newline, so adding "A" then "B" gives "A\nB".
        /// </summary>
        private static void AppendErrorMessage(StringBuilder message, string error)
        {
            if (message.Length > 0)
            {
                message.Append("\n");
            }
            message.Append(error);
        }

        /// <summary>
        /// An unset or unknown selected name yields the demo configuration through
        /// GetConfiguration.
        /// </summary>
        public static LoginConfiguration GetSelectedConfiguration(ISettingDBManager db)
        {
            return GetConfiguration(db.LoadSetting("LoginConfigSelectedName"));
        }

        /// <summary>
        /// Ensures each stored configuration name has a directory, creating only the missing ones
        /// while a settings database manager is open.
        /// </summary>
        public static void CreateLoginConfigDirectories()
        {
            using (var dbManager = MNPlatform.Inst.CreateSettingDBManager())
            {
                var names = LoginConfigurationManager.Instance.GetSortedNames();
                foreach (var name in names)
                {
                    var dir = MNPlatform.Inst.CreateFileHelper(new LoginConfiguration() { ConfigurationName = name }).GetLoginConfigDir(name);
                    if (!MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(dir))
                    {
                        MNPlatform.Inst.SystemFileHelper.CreateDirectory(dir);
                    }
                }
            }
        }

        /// <summary>
        /// For example, Company "North" and Username "ann" give "North (ann)".
        /// </summary>
        public static string CreateDefaultName(LoginConfiguration loginConfig)
        {
            return string.Format("{0} ({1})", loginConfig.Company, loginConfig.Username);
        }

        /// <summary>
        /// A user already on the current configuration is returned first. A new configuration
        /// without one gets an empty string. An existing one reads the "O365User" setting from the
        /// original configuration's login database, or from the current one when original is null.
        /// </summary>
        public static string GetO365User(LoginConfiguration currentLoginConfig, LoginConfiguration originalLoginConfig, bool isNew)
        {
            if (!string.IsNullOrEmpty(currentLoginConfig.O365User))
            {
                return currentLoginConfig.O365User;
            }

            string email;
            if (!isNew)
            {
                using (var dbManager = MNPlatform.Inst.CreateLoginSettingDBManager(originalLoginConfig ?? currentLoginConfig))
                {
                    email = dbManager.LoadSetting("O365User");
                }
            }
            else
            {
                return string.Empty;
            }
            return email;
        }

        #endregion
    }
}
