using AldeLin.Utils;
using SQLite;

namespace AldeLin.Database
{
    /// <summary>
    /// This is the base class for those DBMananger who share a single connection with SettingDBManager. 
    /// It only closes the connection when it owns it.
    /// </summary>
    public abstract class SimpleDBManagerBase : TraceDBManagerBase
    {
        /// <summary>
        /// True only when this manager opened the connection itself; a shared connection stays
        /// under its owner.
        /// </summary>
        private bool _ConnectionOwned;

        /// <summary>
        /// This constructor allow the DBMgr to open a private connection to the database.
        /// </summary>
        public SimpleDBManagerBase(string fileName) : base()
        {
            OpenConnection(fileName);
            _ConnectionOwned = true;
        }

        /// <summary>
        /// This constructor allow the DBMgr to use an existing connection to a database.
        /// </summary>
        public SimpleDBManagerBase(SQLiteConnection connection) : base()
        {
            _Connection = connection;
            _ConnectionOwned = false;
        }


        /// <summary>
        /// Skips the base dispose for shared connections, so disposing a manager never closes a
        /// connection that others still use.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_ConnectionOwned)
            {
                base.Dispose(disposing);
            }
        }


    }
}
