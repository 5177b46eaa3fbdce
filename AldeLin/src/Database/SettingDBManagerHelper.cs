using AldeLin.Utils;
using System;

namespace AldeLin.Database
{
    public class SettingDBManagerHelper
    {
        private const string TIME_FORMAT = "yyyy.MM.dd HH:mm:ss";
        // placeholder key material, to be supplied by the deployment
        private static byte[] iv = new byte[16];
        private static byte[] key = new byte[32];

        private ISettingDBManagerHelper _SettingDbManager;
        private string _DbId;
        private bool _IsEncryptionNeeded;
        private object _Lock = new object();
        private static System.Collections.Generic.Dictionary<string, bool> _InDebugModeButEncryptedByDbId = new System.Collections.Generic.Dictionary<string, bool>();

        public SettingDBManagerHelper(ISettingDBManagerHelper settingDbManager, string dbId)
        {
            _SettingDbManager = settingDbManager;
            _DbId = dbId;
#if DEBUG
            bool isEncryptForced = false;
#else
            bool isEncryptForced = true;
#endif

            _IsEncryptionNeeded = isEncryptForced && MNPlatform.Inst.PlatformBehavior.IsEncryptionSupported;
        }

        private string DecryptIfNeeded(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (_IsEncryptionNeeded)
            {
                return Decrypt(value);
            }

            if (IsInDebugModeButEncrypted)
            {
                try
                {
                    return Decrypt(value);
                }
                catch (Exception exc)
                {
                    Trace.LogError(exc);
                }
            }
            return value.Replace("''", "'");
        }

        private static string Decrypt(string value)
        {
            System.IO.MemoryStream output = new System.IO.MemoryStream();
            MNPlatform.Inst.EncryptionHelper.DecryptAES(new System.IO.MemoryStream(Convert.FromBase64String(value)), output, iv, key);
            return System.Text.Encoding.UTF8.GetString(output.ToArray(), 0, output.ToArray().Length);
        }

        private string EncryptIfNeeded(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (_IsEncryptionNeeded)
            {
                return Encrypt(value);
            }

            if (IsInDebugModeButEncrypted)
            {
                return Encrypt(value);
            }

            return value.Replace("'", "''");
        }

        private static string Encrypt(string value)
        {
            System.IO.MemoryStream output = new System.IO.MemoryStream();
            MNPlatform.Inst.EncryptionHelper.EncryptAES(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(value)), output, iv, key);
            return Convert.ToBase64String(output.ToArray());
        }

        public void SaveSetting(string name, string value)
        {
            lock (_Lock)
            {
                string newValue = EncryptIfNeeded(value);
                if (!_SettingDbManager.Update(name, newValue))
                {
                    _SettingDbManager.Insert(name, newValue);
                }
            }
        }

        public string LoadSetting(string name)
        {
            lock (_Lock)
            {
                string result = _SettingDbManager.Select(GetLoadSelectSql(name));
                if (result == null)
                {
                    return null;
                }

                return DecryptIfNeeded(result);
            }
        }

        public void SaveSetting(string name, DateTime value)
        {
            lock (_Lock)
            {
                if (value == DateTime.MinValue)
                {
                    ClearSetting(name);
                    return;
                }
                SaveSetting(name, value.ToUniversalTime().Ticks.ToString());
            }
        }

        public void SaveSetting(string name, int value)
        {
            SaveSetting(name, value.ToString());
        }

        public void SaveSetting(string name, ulong value)
        {
            SaveSetting(name, value.ToString());
        }

        public void SaveSetting(string name, bool value)
        {
            SaveSetting(name, value.ToString());
        }

        public int LoadSettingInt(string name, int defaultValue)
        {
            return LoadAndParseWithEncryptedRetry(delegate
            {
                string value = LoadSetting(name);
                if (!string.IsNullOrEmpty(value))
                {
                    return int.Parse(value);
                }
                return defaultValue;
            });
        }

        public int LoadSettingInt(string name)
        {
            return LoadSettingInt(name, -1);
        }

        public ulong LoadSettingULong(string name)
        {
            return LoadSettingULong(name, 0);
        }

        public ulong LoadSettingULong(string name, ulong defaultValue)
        {
            return LoadAndParseWithEncryptedRetry(delegate
            {
                string value = LoadSetting(name);
                if (value != null && value != string.Empty)
                {
                    return ulong.Parse(value);
                }
                return defaultValue;
            });
        }

        public bool LoadSettingBool(string name)
        {
            return LoadSettingBool(name, false);
        }

        public bool LoadSettingBool(string name, bool defaultValue)
        {
            return LoadAndParseWithEncryptedRetry(delegate
            {
                string value = LoadSetting(name);
                if (value != null && value != string.Empty)
                {
                    return bool.Parse(value);
                }
                return defaultValue;
            });
        }

        public DateTime LoadSettingDateTime(string name)
        {
            return LoadAndParseWithEncryptedRetry(delegate
            {
                string value = LoadSetting(name);
                if (string.IsNullOrEmpty(value))
                {
                    return DateTime.MinValue;
                }
                if (value.Contains(" "))
                {
                    return _SettingDbManager.StringToDate(value, TIME_FORMAT);
                }
                return new DateTime(long.Parse(value), DateTimeKind.Utc);
            });
        }

        public void ClearSetting(string name)
        {
            lock (_Lock)
            {
                _SettingDbManager.RunSql(GetClearDeleteSql(name));
            }
        }

        public void ClearSettingStartsWith(string name)
        {
            lock (_Lock)
            {
                _SettingDbManager.RunSql(GetClearStartsWithDeleteSql(name));
            }
        }

        private string GetLoadSelectSql(string name)
        {
            return string.Format("SELECT Value FROM {0} WHERE Name = '{1}'",
                                _SettingDbManager.TableName, EscapeSqlLiteral(name));
        }

        private string GetClearDeleteSql(string name)
        {
            return string.Format("DELETE FROM {0} WHERE Name='{1}'",
                                _SettingDbManager.TableName, EscapeSqlLiteral(name));
        }

        private string GetClearStartsWithDeleteSql(string name)
        {
            return string.Format("DELETE FROM {0} WHERE Name LIKE '{1}%%'",
                                _SettingDbManager.TableName, EscapeSqlLiteral(name));
        }

        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private T LoadAndParseWithEncryptedRetry<T>(Func<T> loadAndParse)
        {
            if (_IsEncryptionNeeded)
            {
                return loadAndParse();
            }

            try
            {
                return loadAndParse();
            }
            catch (FormatException ex)
            {
                Trace.LogError(ex);
                if (!IsInDebugModeButEncrypted)
                {
                    Trace.LogInfo("changed to encrypting in debug mode");
                    _InDebugModeButEncryptedByDbId[_DbId] = true;
                    return loadAndParse();
                }

                throw;
            }
        }

        private bool IsInDebugModeButEncrypted
        {
            get
            {
                if (_IsEncryptionNeeded)
                {
                    return false;
                }

                if (_InDebugModeButEncryptedByDbId.TryGetValue(_DbId, out var ret))
                {
                    return ret;
                }

                return false;
            }
        }
    }
}
