/*
 * Base for platform file helpers, providing the directory separator and extension handling on path
 * strings. The constructor calls the abstract GetDirectorySeparator, so an override runs before
 * the subclass constructor and cannot rely on its fields.
 */
namespace AldeLin.Utils
{
    public abstract class SystemFileHelperBase
    {
        protected abstract string GetDirectorySeparator();

        public SystemFileHelperBase()
        {
            _DirectorySeparator = GetDirectorySeparator();
        }

        private string _DirectorySeparator;
        public string DirectorySeparator { get { return _DirectorySeparator; } }

        public string GetFileExtension(string path)
        {
            // For example, "dir/a.tar.gz" gives "gz", and a name with no dot gives an empty
            // string.
            int sepIdx = path.LastIndexOf(_DirectorySeparator);
            string name;
            if (sepIdx >= 0)
            {
                name = path.Substring(sepIdx + 1);
            }
            else
            {
                name = path;
            }
            sepIdx = name.LastIndexOf(".");
            if (sepIdx < 0) return string.Empty;
            return name.Substring(sepIdx + 1);
        }

        public string RemoveExtension(string fileName, string ext)
        {
            if (string.IsNullOrEmpty(ext)) return fileName;
            // Removes the extension and its dot, so ("a.txt", "txt") gives "a".
            return fileName.Substring(0, fileName.Length - ext.Length - 1);
        }
    }
}
