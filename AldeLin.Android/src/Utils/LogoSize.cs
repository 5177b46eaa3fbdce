/*
 * Three logo sizes; one ISOAPCaller.GetLogoPicture overload takes this instead of a name.
 */
#region Imports


#endregion Imports

namespace AldeLin.Utils
{
    public enum LogoSize
    {
        Small,
        Medium,
        Large
    }
}
