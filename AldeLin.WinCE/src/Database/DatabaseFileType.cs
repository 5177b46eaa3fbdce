/*
 * Identifies which database file a manager works on: config, login or app.
 */
namespace AldeLin.Database
{
    public enum DatabaseFileType
    {
		Config = 0,
        Login = 1,
        App = 2
    }
}
