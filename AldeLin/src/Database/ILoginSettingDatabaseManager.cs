/*
 * Declares the settings store used at login. It holds typed settings with default-value overloads
 * for int and bool, user info as a string dictionary, and GPS positions with time-bounded reads
 * and deletes. Unlike IDatabaseManager it offers prefix clearing, the last GPS location and a
 * close that can keep the connection, alongside its own lock pair.
 */
using AldeLin.GPSTracking;
using System;
using System.Collections.Generic;

namespace AldeLin.Database
{
    public interface ILoginSettingDatabaseManager : IDisposable
    {
        void Initialize();
        string LoadSetting(string name);
        string LoadSetting(string name, string defaultValue);
        void SaveSetting(string name, string value);
        void SaveSetting(string name, DateTime value);
        void SaveSetting(string name, int value);
        void SaveSetting(string name, bool value);
        int LoadSettingInt(string name);
        int LoadSettingInt(string name, int defaultValue);
        bool LoadSettingBool(string name);
        bool LoadSettingBool(string name, bool defaultValue);

        DateTime LoadSettingDateTime(string name);

        /// <summary>
        /// Clears every setting whose name starts with the given string. The parameter is named
        /// rememberId although it acts as a prefix.
        /// </summary>
        void ClearSettingStartsWith(string rememberId);

        void InsertUserInfo(Dictionary<string, string> userInfos);
        void DeleteAllUserInfo();
        Dictionary<string, string> GetUserInfo();
        void InsertGPSTrackingPosition(GPSTrackingPosition pos);
        IList<GPSTrackingPosition> GetGPSTrackingPositions(DateTime to);
        void DeleteGPSTrackingPositions(DateTime to);

        GPSTrackingPosition GetLastGPSLocation();

        void CloseDb();
        /// <summary>
        /// The overload with keepConnection lets a close leave the underlying connection open.
        /// </summary>
        void CloseDb(bool keepConnection);
        void AcquireLock();
        void ReleaseLock();
    }
}
