/*
 * Loads, saves, checks and deletes byte arrays, each keyed by a string id.
 */
#region Imports


#endregion Imports

namespace AldeLin.Utils
{
    public interface ILoadSaveHandler
    {
        byte[] Load(string id);
        void Save(string id, byte[] data);
        bool IsSaved(string id);
        void DeleteSaved(string id);
    }
}
