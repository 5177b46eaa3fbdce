/*
 * Stores named settings through an ISettingDBManagerHelper. Each value is AES-encrypted with the
 * class's fixed key and IV and kept as Base64 text. Typed overloads turn ints, ulongs, bools and
 * DateTimes into strings before the string SaveSetting. The typed loaders parse them back and fall
 * back to defaults when a value is missing. Every database access runs under one lock object.
 * Select and delete SQL is built by string formatting, with quotes in the name doubled.
 */
using System;

namespace AldeLin.Database
{
    // BE CAREFUL: NEVER MODIFY KEY AND IV!
    public class SettingDBManagerHelper
    {
        const string TIME_FORMAT = "yyyy.MM.dd HH:mm:ss";
        
        /// <summary>
        /// Values already stored were encrypted with these exact bytes. Any change makes every
        /// existing setting fail to decrypt.
        /// </summary>
        private static byte[] iv = new byte[16] {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };
        private static byte[] key = new byte[32] {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        private ISettingDBManagerHelper _SettingDbManager;
        private object _Lock = new object();
        public SettingDBManagerHelper(ISettingDBManagerHelper settingDbManager)
        {
            _SettingDbManager = settingDbManager;
        }

        /// <summary>
        /// Null or empty input is returned unchanged, matching Encrypt. An empty setting is
        /// therefore stored and read back as empty text without going through AES.
        /// </summary>
        private string Decrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var output = new System.IO.MemoryStream();
            Utils.MNPlatform.Inst.EncryptionHelper.DecryptAES(new System.IO.MemoryStream(Convert.FromBase64String(value)), output, iv, key);
            return System.Text.Encoding.UTF8.GetString(output.ToArray(), 0, output.ToArray().Length);
        }

        private string Encrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var output = new System.IO.MemoryStream();
            Utils.MNPlatform.Inst.EncryptionHelper.EncryptAES(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(value)), output, iv, key);
            return Convert.ToBase64String(output.ToArray());
        }

        public void SaveSetting(string name, string value)
        {
            lock (_Lock)
            {
                var encryptedValue = Encrypt(value);
                // Update reports whether a row was changed. A new row is inserted only when it
                // returns false, which gives an upsert keyed by name.
                if (!_SettingDbManager.Update(name, encryptedValue))
                {
                    _SettingDbManager.Insert(name, encryptedValue);
                }
            }
        }
        public string LoadSetting(string name)
        {
            lock (_Lock)
            {
                var value = _SettingDbManager.Select(GetLoadSelectSql(name));
                if (value == null)
                {
                    return null;
                }

                // A stored empty string skips decryption and comes back empty. The typed loaders
                // treat that the same as a missing value.
                return Decrypt(value);
            }
        }

        public void SaveSetting(string name, DateTime value)
        {
            lock (_Lock)
            {
                // DateTime.MinValue deletes the row instead of storing it, so LoadSettingDateTime
                // returns MinValue again for that name. Calling ClearSetting or SaveSetting while
                // holding this lock works because C# Monitor locks are reentrant on the same
                // thread.
                if (value == DateTime.MinValue)
                {
                    ClearSetting(name);
                }
                else
                {
                    // The value is stored as UTC ticks text. A local time is converted first and
                    // reads back with DateTimeKind.Utc.
                    SaveSetting(name, value.ToUniversalTime().Ticks.ToString());
                }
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
            var value = LoadSetting(name);
            // int.Parse throws FormatException on non-numeric stored text; only null or empty
            // falls back to defaultValue.
            return !string.IsNullOrEmpty(value)? int.Parse(value) : defaultValue;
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
            var value = LoadSetting(name);
            return !string.IsNullOrEmpty(value) ? ulong.Parse(value) : defaultValue;
        }

        public bool LoadSettingBool(string name)
        {
            return LoadSettingBool(name, false);
        }
        public bool LoadSettingBool(string name, bool defaultValue)
        {
            var value = LoadSetting(name);
            // bool.ToString writes True or False, and bool.Parse reads either back regardless of
            // case.
            return !string.IsNullOrEmpty(value)? bool.Parse(value) : defaultValue;
        }
        public DateTime LoadSettingDateTime(string name)
        {
            var value = LoadSetting(name);

            if (string.IsNullOrEmpty(value))
            {
                return DateTime.MinValue;
            }

            // A space marks text in TIME_FORMAT, which the manager parses. Any other value must be
            // the ticks string written by SaveSetting(DateTime), and long.Parse throws if it is
            // not.
            if (value.Contains(" ")) //time format yyyy.MM.dd HH:mm:ss
            {
                return _SettingDbManager.StringToDate(value, TIME_FORMAT);
            }
            else
            {
                return new DateTime(long.Parse(value), DateTimeKind.Utc);
            }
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

        private static string EscapeSqlLiteral(string value)
        {
            // Doubling single quotes keeps the name inside the SQL literal; for example, a'b
            // becomes a''b.
            return value == null ? null : value.Replace("'", "''");
        }

        private string GetLoadSelectSql(string name)
        {
            return string.Format("SELECT Value FROM {0} WHERE Name = '{1}'", _SettingDbManager.TableName, EscapeSqlLiteral(name));
        }
        private string GetClearDeleteSql(string name)
        {
            return string.Format("DELETE FROM {0} WHERE Name='{1}'", _SettingDbManager.TableName, EscapeSqlLiteral(name));
        }
        private string GetClearStartsWithDeleteSql(string name)
        {
            // string.Format leaves %% as two percent signs, and LIKE matches that the same as one.
            // Every name starting with the given text is deleted.
            return string.Format("DELETE FROM {0} WHERE Name LIKE '{1}%%'", _SettingDbManager.TableName, EscapeSqlLiteral(name));
        }
    }
}
