/*
 * Space-handling modes. None and Keep alias TrimIfApostrophed, so all three share the value zero.
 */
namespace AldeLin.Database
{
    public enum SpaceRemovingType
    {
        TrimIfApostrophed,
        Trim,
        ReplaceAll,
        None = TrimIfApostrophed,
        Keep = TrimIfApostrophed
    }
}
