/*
 * Resolves a binding value to a platform image object. A sync status becomes a "##RES##" resource
 * name, a resource name is looked up first in the downloaded icons directory and then among the
 * bundled images under RES_PATH, and any other string is loaded as a file path. Subclasses supply
 * the bitmap loading through LoadBitmapImage. Results, fallbacks included, go into the session's
 * ImageResourceCache under the requested string, so a key is resolved once while it stays cached.
 * At design time, when the platform or session singletons are missing, a resource path string may
 * be returned in place of a loaded image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using AldeLin.Offline;
using AldeLin.Utils;

namespace AldeLin.Converters
{
    public abstract class PageImageConverterBase
    {

        public const string RES_PATH = "/Resources/Images/";

        /// <summary>
        /// Cache key for the default image, kept apart from any requested value.
        /// </summary>
        public const string DEFAULT_IMAGE_KEY = "###DefaultImage###";

        /// <summary>
        /// Implemented per platform; it receives either a file path or a "##RES##" resource string,
        /// and GetDownloadedImage and GetDefaultImage catch its exceptions.
        /// </summary>
        protected abstract object LoadBitmapImage(string fileName);

        /// <summary>
        /// A non-null parameter replaces the bound value with a resource name, so a binding can fix
        /// its icon whatever the data; a null value gives the default image.
        /// </summary>
        protected object Convert(object value, object parameter)
        {
            if (parameter != null)
            {
                value = "##RES##" + (parameter != null ? parameter.ToString() : null);
            }

            if (value == null)
            {
                return GetDefaultImage();
            }

            if (value is CLStatus)
            {
                value = GetResourceNameFromStatus((CLStatus) value);
            }

            return GetImage(value.ToString());
        }

        /// <summary>
        /// Statuses not listed keep the "syn_notsynch" name. The prefix makes GetImage treat the
        /// result as a resource; for example, SynchError gives "##RES##syn_error".
        /// </summary>
        public static string GetResourceNameFromStatus(CLStatus state)
        {
            string imageName = "syn_notsynch";
            switch (state)
            {
                case CLStatus.NotSynchronized:
                    imageName = "syn_notsynch";
                    break;
                case CLStatus.Synchronized:
                    imageName = "syn_ok";
                    break;
                case CLStatus.SynchDismissed:
                    imageName = "syn_dismissed";
                    break;
                case CLStatus.SynchError:
                    imageName = "syn_error";
                    break;
                case CLStatus.SynchWarning:
                    imageName = "syn_warning";
                    break;
                case CLStatus.NotSynchronizedServer:
                    imageName = "syn_notsynch_svr";
                    break;
                case CLStatus.SynchronizedServer:
                    imageName = "syn_ok_svr";
                    break;
                case CLStatus.SynchDismissedServer:
                    imageName = "syn_dismissed_svr";
                    break;
                case CLStatus.SynchErrorServer:
                    imageName = "syn_error_svr";
                    break;
                case CLStatus.SynchWarningServer:
                    imageName = "syn_warning_svr";
                    break;
            }
            return String.Format("{0}{1}", "##RES##", imageName);
        }

        /// <summary>
        /// Caches under the string as requested, before it is rewritten to a path, so the same key
        /// hits the cache next time.
        /// </summary>
        protected object GetImage(string stringValue)
        {
            object cachedImage = GetImageResourceFromCache(stringValue);
            if (cachedImage != null)
            {
                return cachedImage;
            }

            string originalString = stringValue;

            if (ResourceHelper.IsResourceImage(stringValue))
            {
                object image = GetImageWithPath(RES_PATH, ResourceHelper.GetImageName(stringValue));
                if (MNPlatform.Inst == null || SessionManager.Instance == null)
                {
                    //Sadly this is needed in some cases since MNPlatform.Inst and SessionManager.Instance is not set correctly at the design-time :(
                    if (MNPlatform.Inst != null && Utilities.IsXamarin())
                    {
                        image = LoadBitmapImage(stringValue);
                    }
                    return StoreImageResourceInCache(originalString, image);
                }

                // From here stringValue is the file in the icons directory; when it exists,
                // control falls through to GetDownloadedImage below.
                stringValue = GetImageWithPath(SessionManager.Instance.FileHelper.GetIconsDirectory(), ResourceHelper.GetImageName(stringValue));

                // With no downloaded icon, the bundled path is kept, or on Xamarin the resource is
                // loaded by its "##RES##" name.
                if (!MNPlatform.Inst.SystemFileHelper.IsFileExists(stringValue))
                {
                    if (Utilities.IsXamarin())
                    {
                        image = LoadBitmapImage(originalString);
                    }
                    return StoreImageResourceInCache(originalString, image);
                }
            }
            return StoreImageResourceInCache(originalString, GetDownloadedImage(stringValue));
        }

        /// <summary>
        /// A missing file or a load failure yields the default image, which GetImage then caches
        /// under the requested key, so later calls do not retry the file.
        /// </summary>
        protected object GetDownloadedImage(string stringValue)
        {
            if (!MNPlatform.Inst.SystemFileHelper.IsFileExists(stringValue))
            {
                return GetDefaultImage();
            }

            try
            {
                return LoadBitmapImage(stringValue);
            }
            catch
            {
                return GetDefaultImage();
            }
        }

        /// <summary>
        /// Order of preference: the cached default, then the first small logo file, then the
        /// bundled "icon" image. A logo that fails to load returns the fallback without caching it,
        /// so the next call tries the logo again.
        /// </summary>
        protected object GetDefaultImage()
        {
            object defaultImage = GetImageWithPath(RES_PATH, "icon");

            if (MNPlatform.Inst == null)
            {
                //design time
                return defaultImage;
            }

            object cachedImage = GetImageResourceFromCache(DEFAULT_IMAGE_KEY);
            if (cachedImage != null)
            {
                return cachedImage;
            }

            if (Utilities.IsXamarin())
            {
                defaultImage = LoadBitmapImage("##RES##icon");
            }
            if (SessionManager.Instance == null)
            {
                return defaultImage;
            }

            List<string> logoImagePathes = SessionManager.Instance.FileHelper.GetLogoImagePathes(LogoSize.Small);
            if (logoImagePathes != null && logoImagePathes.Count > 0 && MNPlatform.Inst.SystemFileHelper.IsFileExists(logoImagePathes[0]))
            {
                try
                {
                    return StoreImageResourceInCache(DEFAULT_IMAGE_KEY, LoadBitmapImage(logoImagePathes[0]));
                }
                catch
                {
                    return defaultImage;
                }
            }

            return StoreImageResourceInCache(DEFAULT_IMAGE_KEY, defaultImage);
        }

        protected string GetImageWithPath(string folder, string name)
        {
            // For ("/Resources/Images/", "icon") this gives "/Resources/Images/icon.png".
            return Path.Combine(folder, string.Format(@"{0}.png", name));
        }

        /// <summary>
        /// Returns the resource unchanged so callers can return the call directly; without a
        /// session nothing is stored.
        /// </summary>
        protected object StoreImageResourceInCache(string stringValue, object resource)
        {
            if (SessionManager.Instance != null)
            {
                SessionManager.Instance.ImageResourceCache[stringValue] = resource;
            }
            return resource;
        }

        /// <summary>
        /// A null stored under a key reads the same as a miss, so such entries are resolved again.
        /// </summary>
        protected object GetImageResourceFromCache(string stringValue)
        {
            object cachedImage;
            if (SessionManager.Instance != null && SessionManager.Instance.ImageResourceCache.TryGetValue(stringValue, out cachedImage))
            {
                return cachedImage;
            }
            return null;
        }
    }
}
