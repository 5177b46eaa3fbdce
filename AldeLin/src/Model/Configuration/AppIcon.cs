/*
 * Holds whether an app icon is available and its integer version.
 */
namespace AldeLin.Model.Configuration
{
    public class AppIcon
    {
        public bool Available { get; set; }
        public int Version { get; set; }
    }
}
