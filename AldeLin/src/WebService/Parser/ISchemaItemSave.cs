/*
 * Lets an object write itself to a location given as a path.
 */
namespace AldeLin.WebService.Parser
{
    public interface ISchemaItemSave
    {
        void Save(string path);
    }
}
