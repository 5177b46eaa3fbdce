/*
 * Declares integer id counters addressed by table name plus key, which can be read, inserted and
 * set.
 */
namespace AldeLin.Database
{
    public interface ILastCardDbManager
    {
        /// <summary>
        /// The int? return leaves room for null as a result distinct from any stored id.
        /// </summary>
        int? GetLastId(string tableName, string key);
        void SetLastId(string tableName, string key, int nextId);
        void InsertLastId(string tableName, string key, int id);
    }
}
