/*
 * Declares a cache mapping address strings to MNPosition values, created from a single SQL string
 * instead of an array.
 */
using System;
using AldeLin.GPSTracking;

namespace AldeLin.Database
{
    public interface ILocationCacheDBManager : IDisposable
    {
        string GetCreateSQLs();
        void InsertLocation(string address, MNPosition location);
        GPSTracking.MNPosition LoadLocation(string address);
    }
}
