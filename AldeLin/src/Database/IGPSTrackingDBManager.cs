/*
 * Declares a store of GPS tracking positions with reads and deletes bounded by a DateTime. It
 * exposes create SQL but, unlike its sibling stores, no table-name list.
 */
using AldeLin.GPSTracking;
using System;
using System.Collections.Generic;

namespace AldeLin.Database
{
    public interface IGPSTrackingDBManager<T> : ITransactionDBManager<T>, IDisposable
    {
        string[] GetCreateSQLs(string dbTypePostFix);
        void InsertPosition(GPSTrackingPosition position);
        IList<GPSTrackingPosition> GetPositions(DateTime to);
        void DeletePositions(DateTime to);
        bool AreStoredPositions();
        GPSTrackingPosition GetLastPosition();
    }
}
