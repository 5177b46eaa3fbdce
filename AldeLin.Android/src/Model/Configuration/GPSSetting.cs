/*
 * Settings holder for three integer GPS values, with no logic.
 */
namespace AldeLin.Model.Configuration
{
    public class GPSSetting
    {
        public int UploadInterval { get; set; }
        public int MinimumDistance { get; set; }
        public int MinimumTimeInterval { get; set; }
    }
}
