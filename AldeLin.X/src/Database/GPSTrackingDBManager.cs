/*
 * Records GPS positions in the GPSTracking table, keyed by their time. Callers can read or delete
 * everything recorded up to a given time and fetch the latest position. Each Time read back is
 * marked as UTC when it is turned into a GPSTrackingPosition.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.GPSTracking;

namespace AldeLin.Database
{
	public class GPSTrackingDbManager : SimpleDBManagerBase, IGPSTrackingDBManager<object>
	{
		[TableAttribute("GPSTracking")]
		class GPSTrackingRow
		{
			[PrimaryKeyAttribute()]
			public DateTime Time { get; set; }
			public double Longitude { get; set; }
			public double Latitude { get; set; }
			public double Accuracy { get; set; }
		}

		public GPSTrackingDbManager(SQLiteConnection connection) : base(connection)
		{

		}

		public string[] GetCreateSQLs(string dbTypePostFix)
		{
			return new string[] { @"CREATE TABLE IF NOT EXISTS GPSTracking
		(
		Time DATETIME,
		Longitude DOUBLE,
		Latitude DOUBLE,
		Accuracy DOUBLE,
		PRIMARY KEY (Time)
		);" };
		}

		public void InsertPosition(GPSTrackingPosition position)
		{
			GPSTrackingRow row = new GPSTrackingRow()
			{
				Time = position.Time,
				Longitude = position.Longitude,
				Latitude = position.Latitude,
				Accuracy = position.Accuracy,
			};

			// Time is the primary key, so a second position with the same time fails to insert.
			_Connection.Insert(row);
		}

		public IList<GPSTrackingPosition> GetPositions(DateTime to)
		{
			// Positions come back oldest first, and the bound time is inclusive, the same as in
			// DeletePositions.
			return _Connection.Query<GPSTrackingRow>("SELECT * FROM GPSTracking WHERE Time <= @Time ORDER BY Time ASC", to)
				.Select(row => 
					CreateGPSTrackingPosition(row)
				).ToList();
		}

		public void DeletePositions(DateTime to)
		{
			_Connection.Execute("DELETE FROM GPSTracking WHERE Time <= @Time", to);
		}

		public bool AreStoredPositions()
		{
			var anyPosition = _Connection.ExecuteScalar<int>("SELECT Count(*) FROM GPSTracking") > 0;
			return anyPosition;
		}

		public GPSTrackingPosition GetLastPosition()
		{
			var lastPosition = _Connection.Query<GPSTrackingRow>("SELECT MAX(Time) AS Time, Longitude, Latitude, Accuracy FROM GPSTRACKING").
				FirstOrDefault();
			// An aggregate query without GROUP BY returns one row even on an empty table, so the
			// count check is what detects that nothing is stored. With MAX, SQLite takes the other
			// columns from the row holding the latest time.
			if(lastPosition == null || !AreStoredPositions())
			{
				return null;
			}
			return CreateGPSTrackingPosition(lastPosition);
		}

		private static GPSTrackingPosition CreateGPSTrackingPosition(GPSTrackingRow row)
		{
			return new GPSTrackingPosition(DateTime.SpecifyKind(row.Time, DateTimeKind.Utc), row.Longitude, row.Latitude, row.Accuracy, row.Accuracy);
		}
	}
}
