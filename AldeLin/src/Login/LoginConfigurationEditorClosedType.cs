/*
 * How the configuration editor closed: canceled, saved or deleted.
 */
namespace AldeLin.Login
{
    public enum LoginConfigurationEditorClosedType
    {
        Cancel,
        Save,
        Delete
    }
}
