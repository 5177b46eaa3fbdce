using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace AldeLin.Utils
{
    /// <summary>
    /// Loads and caches the images the views show: resource images embedded in this assembly as
    /// "Resources.&lt;name&gt;" (for example "Resources.help_topic"), and picture files registered under a
    /// key. Images are shared, so callers must not dispose them.
    /// </summary>
    public static class ImageHelper
    {
        private const string RESOURCE_PREFIX = "Resources.";
        private const string DEFAULT_IMAGE = "Resources.default_image";
        private const string DEFAULT_IMAGE_LARGE = "Resources.default_image_large";

        private static readonly Dictionary<string, Bitmap> _Images = new Dictionary<string, Bitmap>();

        /// <summary>
        /// The image registered or embedded under the key; an unknown key throws KeyNotFoundException.
        /// </summary>
        public static Bitmap GetResourceImage(string key)
        {
            lock (_Images)
            {
                Bitmap image;
                if (_Images.TryGetValue(key, out image))
                    return image;

                image = LoadEmbeddedImage(key);
                if (image == null)
                    throw new KeyNotFoundException("No image resource " + key);
                _Images[key] = image;
                return image;
            }
        }

        /// <summary>
        /// Loads an image by its id: a resource image id ("##RES##name") gives the embedded
        /// "Resources.name", a path of an existing file gives that picture, anything else the
        /// default image (the large one when large is set).
        /// </summary>
        public static Bitmap LoadImage(string imageNameOrPath, bool large = false)
        {
            if (string.IsNullOrEmpty(imageNameOrPath))
                return GetDefaultImage(large);
            if (ResourceHelper.IsResourceImage(imageNameOrPath))
                return GetResourceImage(RESOURCE_PREFIX + ResourceHelper.GetImageName(imageNameOrPath));

            string fullPath = MNPlatform.Inst.SystemFileHelper.GetFullPath(imageNameOrPath);
            if (!File.Exists(fullPath))
                return GetDefaultImage(large);
            string key = RESOURCE_PREFIX + Path.GetFileNameWithoutExtension(imageNameOrPath);
            AddImageIfNeeded(imageNameOrPath, key);
            return GetResourceImage(key);
        }

        /// <summary>
        /// Registers the picture file under the key unless the key is taken already; a missing file
        /// throws FileNotFoundException.
        /// </summary>
        public static void AddImageIfNeeded(string path, string key)
        {
            lock (_Images)
            {
                if (_Images.ContainsKey(key))
                    return;
                string fullPath = MNPlatform.Inst.SystemFileHelper.GetFullPath(path);
                if (!File.Exists(fullPath))
                    throw new FileNotFoundException("Image file not found", fullPath);
                // The file is read into memory so it is not kept open.
                using (var stream = new MemoryStream(File.ReadAllBytes(fullPath)))
                using (var picture = new Bitmap(stream))
                {
                    _Images[key] = new Bitmap(picture);
                }
            }
        }

        public static Bitmap GetDefaultImage(bool large)
        {
            return GetResourceImage(large ? DEFAULT_IMAGE_LARGE : DEFAULT_IMAGE);
        }

        /// <summary>
        /// Forgets every cached image, so registered files are read again (for example after a
        /// new configuration brought new pictures).
        /// </summary>
        public static void Reset()
        {
            lock (_Images)
            {
                _Images.Clear();
            }
        }

        private static Bitmap LoadEmbeddedImage(string key)
        {
            Assembly assembly = typeof(ImageHelper).Assembly;
            string prefix = "AldeLin." + key + ".";
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (!name.StartsWith(prefix) || name.IndexOf('.', prefix.Length) >= 0)
                    continue;
                using (Stream stream = assembly.GetManifestResourceStream(name))
                using (var picture = new Bitmap(stream))
                {
                    return new Bitmap(picture);
                }
            }
            return null;
        }
    }
}
