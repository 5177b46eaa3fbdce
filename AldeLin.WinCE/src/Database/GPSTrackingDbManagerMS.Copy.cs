/*
 * Stores GPS tracking positions in a single table and manages that table. The base class supplies
 * commands through GetCommand and fills in the table name with InsertTableNameToSql. Positions are
 * inserted one at a time and read oldest first up to a given time. They can be deleted up to a
 * time, counted for existence and fetched as the newest one. Rows are turned back into
 * GPSTrackingPosition objects by one shared factory.
 */
using System;
using System.Collections.Generic;
using AldeLin.GPSTracking;

namespace AldeLin.Database
{
    class GPSTrackingDbManagerMS : OneTableDBManagerBaseMS, IGPSTrackingDBManager<ISQLTransaction>
    {
        const string COLUMN_TIME = "Time";
        const string COLUMN_LONGITUDE = "Longitude";
        const string COLUMN_LATITUDE = "Latitude";
        const string COLUMN_ACCURACY = "Accuracy";

		/// <summary>
		/// Time is the primary key, so a second position with an existing timestamp fails to
		/// insert, and InsertPosition then throws.
		/// </summary>
		const string CREATE_SQL = 
			@"CREATE TABLE {0} 
			(
			Time DATETIME,
			Longitude FLOAT,
			Latitude FLOAT,
			Accuracy FLOAT,
			PRIMARY KEY (Time)
			);";
            
		/// <summary>
		/// {0} is replaced with the table name, and the values bind through the named parameters
		/// added in InsertPosition.
		/// </summary>
		const string INSERT_SQL = @"INSERT INTO {0}
							(Time, Longitude, Latitude, Accuracy) 
							values
							(@Time, @Longitude, @Latitude, @Accuracy)";

		/// <summary>
		/// Rows at or before the given time, oldest first.
		/// </summary>
		const string SELECT_SQL = @"SELECT Time, Longitude, Latitude, Accuracy FROM {0} WHERE Time <= @Time ORDER BY Time ASC";
		const string GET_COUNT_SQL = @"SELECT Count(*) FROM {0}";
        /// <summary>
        /// The range is the same as in SELECT_SQL, so deleting with the time just used for reading
        /// removes exactly the rows read, provided no rows at or before that time are inserted in
        /// between.
        /// </summary>
        const string DELETE_SQL = @"DELETE FROM {0} WHERE Time <= ?";
        /// <summary>
        /// Descending order with TOP(1) yields only the newest position.
        /// </summary>
        const string GET_MAX_TIME_SQL = @"SELECT TOP(1) Time, Longitude, Latitude, Accuracy FROM {0} ORDER BY Time DESC";

        public override string CreateSQLWithoutTableName
        {
            get
            {
                // The statement keeps {0} where the table name goes.
                return CREATE_SQL;
            }
        }

        public override string PureTableName
        {
            get
            {
                return "GPSTracking";
            }
        }

		/// <summary>
		/// Every argument passes unchanged to the base.
		/// </summary>
		public GPSTrackingDbManagerMS(ISQLConnection connection, bool connectionOwned,  string aldeLinInstanceId, DatabaseFileType dbFileType, string dbTypePostFix)
			: base(connection, connectionOwned, aldeLinInstanceId, dbFileType, dbTypePostFix)
		{
		}

        public void InsertPosition(GPSTrackingPosition position)
        {
            // Each method builds one command with the table name filled in and disposes it once
            // the call ends.
            using (ISQLCommand cmd = GetCommand(InsertTableNameToSql(INSERT_SQL)))
            {
                cmd.AddParameter(COLUMN_TIME, position.Time);
                cmd.AddParameter(COLUMN_LONGITUDE, position.Longitude);
                cmd.AddParameter(COLUMN_LATITUDE, position.Latitude);
                cmd.AddParameter(COLUMN_ACCURACY, position.Accuracy);
                // Any affected-row count other than one throws.
                if (cmd.ExecuteNonQuery() != 1)
                    throw new Exception("InsertPosition failed");
            }
        }

		public IList<GPSTrackingPosition> GetPositions(DateTime to)
        {
            using (ISQLCommand cmd = GetCommand(InsertTableNameToSql(SELECT_SQL)))
            {
                // Rows up to and including this time are returned.
                cmd.AddParameter(COLUMN_TIME, to);
                using (ISQLDataReader reader = cmd.ExecuteReader())
                {
                    List<GPSTrackingPosition> positions = new List<GPSTrackingPosition>();

                    while (reader.Read())
                        positions.Add(CreateGPSTrackingPosition(reader));

                    return positions;
                }
            }
        }

        public void DeletePositions(DateTime to)
        {
            using (ISQLCommand cmd = GetCommand(InsertTableNameToSql(DELETE_SQL)))
            {
                cmd.AddParameter(COLUMN_TIME, to);
                cmd.ExecuteNonQuery();
            }
        }
        
        public bool AreStoredPositions()
        {
            using (ISQLCommand cmd = GetCommand(InsertTableNameToSql(GET_COUNT_SQL)))
            {
				// The scalar is cast to int, and the result is true as soon as at least one row
				// exists.
				return ((int)cmd.ExecuteScalar()) > 0;
			}
		}

        public GPSTrackingPosition GetLastPosition()
        {
            using (ISQLCommand cmd = GetCommand(InsertTableNameToSql(GET_MAX_TIME_SQL)))
            {
                using (ISQLDataReader reader = cmd.ExecuteReader())
                {
                    List<GPSTrackingPosition> positions = new List<GPSTrackingPosition>();

                    // The first row returns at once, and an empty table leaves the loop so the
                    // method returns null.
                    while (reader.Read())
                        return CreateGPSTrackingPosition(reader);
                }
            }
            return null;
        }
        
        /// <summary>
        /// The Accuracy column is passed as both the fourth and the fifth constructor argument, and
        /// each value is cast directly to its exact type.
        /// </summary>
        static GPSTrackingPosition CreateGPSTrackingPosition(ISQLDataReader reader)
        {
            return new GPSTrackingPosition(
				(DateTime)reader[COLUMN_TIME],
				(double)reader[COLUMN_LONGITUDE], 
				(double)reader[COLUMN_LATITUDE],
				(double)reader[COLUMN_ACCURACY], (double)reader[COLUMN_ACCURACY]);
        }
    }
}
