/*
 * Caches positions keyed by address text in a LocationCache table on an SQLite connection it is
 * handed, storing one latitude/longitude pair per address and rebuilding an MNPosition on lookup.
 * GetCreateSQLs supplies the table definition, which must exist before InsertLocation,
 * LoadLocation or ClearLocations use it.
 */
using AldeLin.GPSTracking;
using AldeLin.Utils;
using SQLite;
using System.Linq;

namespace AldeLin.Database
{
    public class LocationCacheDBManager : SimpleDBManagerBase, ILocationDBManagerTransaction<object>
    {
        public LocationCacheDBManager(SQLiteConnection connection) : base(connection) {
        }

        public string GetCreateSQLs() {
            return "CREATE TABLE IF NOT EXISTS [LocationCache] ([Address] TEXT, [Latitude] DECIMAL, [Longitude] DECIMAL, PRIMARY KEY (Address))";
        }

        /// <summary>
        /// The Address primary key makes a second insert for an address already cached fail instead
        /// of replacing the stored position, and ClearLocations is the only way shown to drop
        /// entries.
        /// </summary>
        public void InsertLocation(string address, MNPosition location)
        {
            var row = new LocationCacheRow()
            {
                Address = address, Longitude = location.Longitude, Latitude = location.Latitude
            };
            _Connection.Insert(row);
        }

        public MNPosition LoadLocation(string address)
        {
            var cmd = _Connection.CreateCommand(GetLocationSelectSql());
            cmd.Bind(SQLScriptGenerator.GetBindableColumnId("Address"), address);
            var data = cmd.ExecuteQuery<LocationCacheRow>().FirstOrDefault();
            if (data == null) {
                return null;
            }

            var row = new MNPosition() { Latitude = data.Latitude, Longitude = data.Longitude };
            return row;
        }

        private string GetLocationSelectSql()
        {
            return string.Format("SELECT * FROM {0} WHERE Address = @Address", "LocationCache");
        }

        /// <summary>
        /// Maps the LocationCache table; the columns are declared DECIMAL in SQL but read and
        /// written as double here.
        /// </summary>
        [Table("LocationCache")]
        class LocationCacheRow
        {
            [PrimaryKey]
            public string Address { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
        }

        internal void ClearLocations()
        {
            var sql = string.Format("DELETE FROM {0}", "LocationCache");
            _Connection.Execute(sql);
        }
    }
}
