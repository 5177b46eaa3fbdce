/*
 * Two main menu actions; Create is 0 and therefore the default value.
 */
namespace AldeLin.Model.Configuration
{
    public enum MainMenuAction
    {
        Create,
        Open
    }
}
