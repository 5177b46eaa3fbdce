/*
 * Loads bitmaps and drawables for list rows, page images and icons from the app's documents
 * folder, its icons directory or the platform's drawable resources, and memoizes them in one
 * static dictionary. GetPageImage, LoadCacheableImage and GetIcon each check the dictionary first,
 * then load from disk through LoadBitmap, and in a finally block hand the result to StoreToCache,
 * which skips null so a failed load is retried on the next call. Cached objects are returned by
 * reference and stay shared until ClearCache disposes them all and empties the dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Views;
using Java.IO;
using AldeLin.Utils;
using AldeLin.Utils.UI;

namespace AldeLin.List
{
    public static class ImageLoader
    {
        /// <summary>
        /// Values are Bitmap or Drawable depending on which method stored them, and keys come from
        /// three schemes that share one namespace: a page path, a path plus the resize size, and an
        /// icon name. Readers therefore type-check what they get back.
        /// </summary>
        private static Dictionary<string, object> _ImageCache = new Dictionary<string, object>();
        const string SELECTOR_KEY = "ROW_SELECTOR";
        /// <summary>
        /// Read by GetPageImage as a fallback when a page file is missing, and cast straight to
        /// Bitmap there.
        /// </summary>
        const string APP_ICON_KEY = "APP_ICON";
        const string APP_ICON_RESOURCE_KEY = "APP_ICON_RESOURCE";

        /// <summary>
        /// Resolved again on every access, so resources and package name come from whichever
        /// activity is current at call time.
        /// </summary>
        static Activity Context
        {
            get
            {
                return Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
            }
        }
            
        static Android.Content.Res.Resources Resources
        {
            get
            {
                return Context.Resources;
            }
        }

        /// <summary>
        /// Builds a new, uncached StateListDrawable on each call, so every row gets its own
        /// instance. The pressed state shows HighlightBackground and fades out over 400 ms when it
        /// is left.
        /// </summary>
        public static Drawable LoadSelector()
        {
            var drawable = new StateListDrawable();
            drawable.SetExitFadeDuration(400);

            using (var color = new ColorDrawable(ColorHelper.HighlightBackground))
            {
                drawable.AddState(new int[] { Android.Resource.Attribute.StatePressed }, color);
            }

            using (var color = new ColorDrawable(Color.Transparent))
            {
                drawable.AddState(new int[] { Android.Resource.Attribute.StatePressed }, color);
            }

            return drawable;
        }

        /// <summary>
        /// Relative paths are resolved under MyDocuments. A cache hit under the same string may
        /// hold a Drawable, because GetIcon stores Drawables under plain names. Such a hit is
        /// converted to a Bitmap, and a value that is neither type falls through to a disk load.
        /// </summary>
        public static Bitmap GetPageImage(string imagePath)
        {
            if (string.IsNullOrEmpty(imagePath))
                return null;

            //تصویر در کش قرار دارد
            if (_ImageCache.ContainsKey(imagePath))
            {
                var image = LoadFromCache(imagePath);
                if (image is Bitmap)
                    return (Bitmap)image;
                else
                {
                    Trace.LogError("[::] Loadadimage is not bitmap in cache! " + imagePath);
                    if (image is BitmapDrawable)
                        return ((BitmapDrawable)image).Bitmap;
                    else if (image is Drawable)
                        return DrawableToBitmap((Drawable)image);
                }
            }

            Bitmap bitmap = null;

            try
            {
                var path = MNPlatform.Inst.SystemFileHelper.CombinePath(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), imagePath);

                if (MNPlatform.Inst.SystemFileHelper.IsFileExists(path))
                {
                    bitmap = LoadBitmap(path);
                    return bitmap;
                }
                else if (_ImageCache.ContainsKey(APP_ICON_KEY))
                    return (Bitmap)LoadFromCache(APP_ICON_KEY);

                return null;
            }
            finally
            {
                // Runs on every return path, but only a bitmap decoded from the file gets stored.
                StoreToCache(imagePath, bitmap);
            }
        }

        /// <summary>
        /// Renders the drawable into an ARGB_8888 bitmap at its intrinsic size. A ColorDrawable
        /// reports -1 for both sides, so it becomes a 1x1 bitmap filled with its color.
        /// </summary>
        private static Bitmap DrawableToBitmap(Drawable drawable)
        {
            int width = drawable.IntrinsicWidth;
            width = width > 0 ? width : 1; // Some drawable has no intrinsic width for example ColorDrawable.
            int height = drawable.IntrinsicHeight;
            height = height > 0 ? height : 1;

            Bitmap bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(bitmap);
            drawable.SetBounds(0, 0, canvas.Width, canvas.Height);
            drawable.Draw(canvas);

            return bitmap;
        }

        /// <summary>
        /// The cache key appends resizeSize.ToString() to the path, so the list-size and full-size
        /// versions of one image are cached separately. An empty path from CacheableImageHelper, or
        /// a failed decode, yields null, which is not cached.
        /// </summary>
        public static Drawable LoadCacheableImage(string imagePath, bool isListSize)
        {
            if (string.IsNullOrEmpty(imagePath))
                return null;

            var resizeSize = ImageResizer.GetSize(isListSize);
            //تصویر در کش قرار دارد
            if (_ImageCache.ContainsKey(imagePath + resizeSize.ToString()))
            {
                return (Drawable)LoadFromCache(imagePath + resizeSize.ToString());
            }

            Drawable result = null;
            try
            {
                var path = CacheableImageHelper.GetCacheableImagePath(imagePath, isListSize);
                if (!string.IsNullOrEmpty(path))//تصویر را در کش قرار می‌دهد
                {
                    Bitmap newBitmap = LoadBitmap(path);
                    if (newBitmap != null)
                    {
                        // RotateBitmap may return a new bitmap and recycle the one it was given.
                        // From here on only its return value is used.
                        newBitmap = RotateBitmap(newBitmap, path);
                        if (newBitmap != null)
                        {
                            result = new BitmapDrawable(Resources, newBitmap);
                            newBitmap.Dispose();//چون قبلا در کش ایجاد شده و دوباره ذخیره می شود باید آن را نابود کرد
                        }
                    }
                }

                return result;
            }
            finally
            {
                StoreToCache(imagePath + resizeSize.ToString(), result);
            }
        }

        /// <summary>
        /// Applies the EXIF orientation of filePath. Normal, a missing tag (0), an unreadable file
        /// or an unknown value return the input unchanged. Otherwise a transformed copy is built
        /// and the input is recycled, so callers must not touch the input after a different bitmap
        /// comes back. On OutOfMemoryError it returns null and leaves the input unrecycled.
        /// </summary>
        private static Bitmap RotateBitmap(Bitmap bitmap, string filePath)
        {
            if (bitmap == null || string.IsNullOrEmpty(filePath))
                return null;
            ExifInterface exif = null;
            try
            {
                try
                {
                    exif = new ExifInterface(filePath);
                }
                catch (Java.IO.IOException e)
                {
                    e.PrintStackTrace();
                }

                var orientation = (Android.Media.Orientation)(exif != null ? exif.GetAttributeInt(ExifInterface.TagOrientation, 0) : 0);
                var matrix = new Matrix();

                switch (orientation)
                {
                    case Android.Media.Orientation.Normal:
                        return bitmap;
                    case Android.Media.Orientation.FlipHorizontal:
                        matrix.SetScale(-1, 1);
                        break;
                    case Android.Media.Orientation.Rotate180:
                        matrix.SetRotate(180);
                        break;
                    case Android.Media.Orientation.FlipVertical:
                        // Rotating 180 and then mirroring horizontally with PostScale(-1, 1) gives
                        // a vertical flip. The other flip cases combine a rotation and a mirror in
                        // the same way.
                        matrix.SetRotate(180);
                        matrix.PostScale(-1, 1);
                        break;
                    case Android.Media.Orientation.Transpose://Flip-Horizontal and rorate 270
                        matrix.SetRotate(90);
                        matrix.PostScale(-1, 1);
                        break;
                    case Android.Media.Orientation.Rotate90:
                        matrix.SetRotate(90);
                        break;
                    case Android.Media.Orientation.Transverse://Flip-Horizontal and rorate 90
                        matrix.SetRotate(-90);
                        matrix.PostScale(-1, 1);
                        break;
                    case Android.Media.Orientation.Rotate270:
                        matrix.SetRotate(-90);
                        break;
                    default:
                        return bitmap;
                }
                try
                {
                    // The final true turns on bilinear filtering for the transformed copy.
                    var result = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height,
                      matrix, true);
                    bitmap.Recycle();
                    return result;
                }
                catch (Java.Lang.OutOfMemoryError e)
                {
                    e.PrintStackTrace();
                    return null;
                }
            }
            finally
            {
                if (exif != null)
                    exif.Dispose();
            }
        }

        /// <summary>
        /// The lookup order is a PNG in the app icons directory, then a file named exactly iconName
        /// under MyDocuments, then a platform drawable resource. A cached non-Drawable is assumed
        /// to be a Bitmap and is wrapped in a new BitmapDrawable on each hit.
        /// </summary>
        public static Drawable GetIcon(string iconName)
        {
            if (_ImageCache.ContainsKey(iconName))
            {
                var cachedValue = LoadFromCache(iconName);
                if (cachedValue is Drawable)
                    return (Drawable)cachedValue;
                else
                    return new BitmapDrawable(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.Resources, (Bitmap)cachedValue);
            }

            Drawable drawable = null;
            try
            {
                //تصویر در فولدر آیکون‌های اپلیکیشن
                var bitmap = LoadAppIcon(string.Format("{0}.png", iconName));
                if (bitmap == null)
                {
                    //بانک جدید با پشتیبانی از آیکون کاستوم
                    bitmap = LoadNewAppIcon(iconName);
                    if (bitmap == null)
                    {
                        //تصویر در فایل پلتفرم
                        drawable = LoadResourceImage(iconName);
                    }
                    else
                        drawable = new BitmapDrawable(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.Resources, bitmap);
                }
                else
                {
                    drawable = new BitmapDrawable(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.Resources, bitmap);
                }

                return drawable;
            }
            finally
            {
                // Stores only a non-null drawable, so an icon found nowhere is searched for again
                // on the next call.
                StoreToCache(iconName, drawable);
            }
        }

        private static Drawable LoadResourceImage(string iconName)
        {
            int resourceId = GetResoureId(iconName);
            // GetIdentifier returns 0 when no drawable has this name.
            if (resourceId == 0)
                return null;

            return LoadResourceImage(resourceId);
        }

        public static Drawable LoadResourceImage(int resourceId)
        {
            // Context.GetDrawable exists only from API 21, so older devices go through
            // Resources.GetDrawable.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
                return Context.GetDrawable(resourceId);
            else
                return Resources.GetDrawable(resourceId);
        }

        /// <summary>
        /// Unlike LoadAppIcon, no ".png" is appended and the name is not passed through
        /// ResourceHelper.
        /// </summary>
        public static Bitmap LoadNewAppIcon(string name)
        {
            return LoadBitmap(MNPlatform.Inst.SystemFileHelper.CombinePath(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), name));
        }

        private static Bitmap LoadAppIcon(string name)
        {
            // The icons directory and the mapped image name are joined first, and that path is
            // then joined under MyDocuments.
            var filePath = MNPlatform.Inst.SystemFileHelper.CombinePath(SessionManager.Instance.FileHelper.GetIconsDirectory(), ResourceHelper.GetImageName(name));
            return LoadBitmap(MNPlatform.Inst.SystemFileHelper.CombinePath(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), filePath));
        }

        /// <summary>
        /// Returns null when the file does not exist. BitmapFactory also returns null for data it
        /// cannot decode. The stream is closed in the finally block, and errors other than Java's
        /// FileNotFoundException reach the caller.
        /// </summary>
        private static Bitmap LoadBitmap(string path)
        {
            Bitmap result = null;
            System.IO.Stream stream = null;
            string filePath = "";
            try
            {
                using (var file = new Java.IO.File(path))
                {
                    if (!file.Exists())
                        return null;
                }
                stream = new FileStream(path, System.IO.FileMode.Open);
                BitmapFactory.Options options = new BitmapFactory.Options();
                // Marks the pixel memory as purgeable, so older Android versions may reclaim it
                // while the bitmap is not drawn.
                options.InPurgeable = true;
                result = BitmapFactory.DecodeStream(stream, null, options);
                return result;
            }
            catch (Java.IO.FileNotFoundException)
            {
                Trace.LogWarning("Logo not found: " + filePath);
            }
            finally
            {
                try
                {
                    if (stream != null)
                        stream.Close();
                }
                catch (Java.IO.IOException e)
                {
                    e.PrintStackTrace();
                }
            }
            return result;
        }

        /// <summary>
        /// resourceId must name a ViewGroup inside convertView; otherwise FindViewById yields null
        /// and setting Background throws.
        /// </summary>
        public static void ApplySelector(View convertView, int resourceId)
        {
            using (var layoutItemSelector = convertView.FindViewById<ViewGroup>(resourceId))
            {
                layoutItemSelector.Background = LoadSelector();
            }
        }

        private static object LoadFromCache(string key)
        {
            // Throws if the key is absent, so each caller checks ContainsKey first.
            return _ImageCache[key];
        }

        private static void StoreToCache(string key, object drawable)
        {
            if (drawable != null)
                _ImageCache[key] = drawable;
        }

        /// <summary>
        /// Disposes each cached Bitmap or Drawable and ignores failures from any single item, so
        /// one bad entry cannot stop the rest. Objects already handed out are these same references
        /// and must not be used afterwards.
        /// </summary>
        public static void ClearCache()
        {
            foreach (var Item in _ImageCache.Values)
            {
                try
                {
                    if (Item is Bitmap)
                        ((Bitmap)Item).Dispose();
                    else if (Item is Drawable)
                        ((Drawable)Item).Dispose();
                }
                catch { }
            }
            _ImageCache.Clear();
        }

        public static int GetResoureId(string iconName)
        {
            // The name is lowercased because Android resource names are lowercase, so "Home"
            // becomes "home" before lookup. The result is 0 when no match is found.
            return Resources.GetIdentifier(ResourceHelper.GetImageName(iconName).ToLower(), "drawable", Context.PackageName);
        }
    }
}
