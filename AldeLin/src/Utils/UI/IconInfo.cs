/*
 * Turns image files and bundled resources into icon descriptions and holds the data types that
 * carry them. A derived factory splits each file name on '#' and records the parts in an
 * ImagesInfoStorage: a base image, plus pre-rendered variants keyed by pixel size and then color.
 * It then calls InitIconInfo, which copies the base image into an IconInfo. When the base is SVG
 * and the platform supports SVG, InitIconInfo also fills SpecializedImages per view type,
 * rendering any missing PNG variant. IconInfo and SpecializedImageInfo can be cloned with a new
 * fallback flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using AldeLin.ViewModelController;

namespace AldeLin.Utils.UI
{
	public class IconSizeParams
	{
		public IconSizes IconSizes { get; set; }

		public Func<Style.FontSize, double> GetScaleFromFont { get; set; }
	}

	class IconTypeFactoryBase
	{
		public class MNColorComparer : IEqualityComparer<MNColor>
		{
			/// <summary>
			/// Two nulls are equal and a single null is unequal; otherwise all four channels R, G,
			/// B and A must match.
			/// </summary>
			public bool Equals(MNColor color1, MNColor color2)
			{
				//Check whether either object is null.
				if (Object.ReferenceEquals(color1, null) || Object.ReferenceEquals(color2, null))
					return Object.ReferenceEquals(color1, null) && Object.ReferenceEquals(color2, null);

				//Check whether the objects are the same object.
				if (Object.ReferenceEquals(color1, color2))
					return true;

				//Check whether the properties are equal.
				if (color1 != null && color2 == null ||
					color1 == null && color2 != null ||
					color1 != null && color2 != null &&
						(color1.R != color2.R || color1.G != color2.G || color1.B != color2.B || color1.A != color2.A))
				{
					return false;
				}
				return true;
			}

			public int GetHashCode(MNColor color)
			{
				// Folds the channels with multiplier 37 from seed 23: for R=1, G=2, B=3, A=4 this
				// gives 852, 31526, 1166465, then 43159209. With byte channels the largest result
				// is 56381003, so it stays within int range.
				int hash = 23;
				hash = hash * 37 + color.R;
				hash = hash * 37 + color.G;
				hash = hash * 37 + color.B;
				hash = hash * 37 + color.A;
				return hash;
			}
		}

		public class ImagesInfoStorage
		{
			public Dictionary<int, Dictionary<MNColor, string>> SpecializedImagePathes { get; set; }

			public bool IsSvg { get; set; }

			public string Path { get; set; }
		}

		/// <summary>
		/// One character beyond the extension is removed so the dot goes too: 'logo#48#255#0#0.png'
		/// gives ext 'png' and parts logo, 48, 255, 0, 0. Without an extension the whole name is
		/// split.
		/// </summary>
		protected static void SplitImagePath(string path, out string ext, out string[] nameParts, ISystemFileHelper systemFileHelper)
		{
			var fileName = systemFileHelper.GetFileName(path);
			ext = systemFileHelper.GetFileExtension(fileName);
			string nameImageInfo;
			if (String.IsNullOrEmpty(ext))
				nameImageInfo = fileName;
			else
				nameImageInfo = fileName.Substring(0, fileName.Length - (ext.Length + 1));
			nameParts = StringHelper.Split(nameImageInfo, "#", false);
		}

		protected static void InitImagesInfoStorage(ImagesInfoStorage imagesInfo, string path, string ext, string[] nameImageInfoParts)
		{
			if (nameImageInfoParts.Length == 1)
			{
				// A base already marked SVG is kept, so an SVG wins over a raster file of the same
				// name whatever order they arrive in; otherwise a later base replaces an earlier
				// one.
				if (imagesInfo.IsSvg)
					return;

				imagesInfo.IsSvg = ext.ToLower() == "svg";
				imagesInfo.Path = path;
				return;
			}
			if (nameImageInfoParts.Length == 5)
			{
				if (imagesInfo.SpecializedImagePathes == null)
					imagesInfo.SpecializedImagePathes = new Dictionary<int, Dictionary<MNColor, string>>();

				// Parts logo, 48, 0, 128, 255 store the path under size 48 and color (0, 128,
				// 255). A non-number or a channel outside 0 to 255 throws from Parse, and the file
				// is logged and skipped.
				try
				{
					int size = int.Parse(nameImageInfoParts[1]);
					byte r = byte.Parse(nameImageInfoParts[2]);
					byte g = byte.Parse(nameImageInfoParts[3]);
					byte b = byte.Parse(nameImageInfoParts[4]);

					Dictionary<MNColor, string> sourseImages;
					if (!imagesInfo.SpecializedImagePathes.TryGetValue(size, out sourseImages))
					{
						sourseImages = new Dictionary<MNColor, string>(new MNColorComparer());
						imagesInfo.SpecializedImagePathes[size] = sourseImages;
					}

					sourseImages[new MNColor(r, g, b)] = path;
				}
				catch (Exception ex)
				{
					Trace.LogError(path);
					Trace.LogError(ex);
				}
				return;
			}
		}

		/// <summary>
		/// Copies in 1 KB chunks and returns the new path, or null when opening, creating or
		/// copying throws; the error is logged, not rethrown.
		/// </summary>
		protected static string CopyResourceFileToDirectory(string resPath, string destDir, string fileName)
		{
			var systemFileHelper = MNPlatform.Inst.SystemFileHelper;

			try
			{
				string file = null;
				using (var resStream = systemFileHelper.OpenResourceFile(resPath))
				{
					file = systemFileHelper.CombinePath(destDir, fileName);

					using (var writeStream = systemFileHelper.OpenFile(file, MNFileAccess.WriteNew))
					{
						byte[] buffer = new byte[1024];
						int bytesRead;
						while ((bytesRead = resStream.Read(buffer, 0, buffer.Length)) > 0)
							writeStream.Write(buffer, 0, bytesRead);
					}
				}
				return file;
			}
			catch (Exception ex)
			{
				Trace.LogError(ex);
			}
			return null;
		}

		/// <summary>
		/// For a non-SVG base, or a platform without SVG support, SpecializedImages is left
		/// untouched. Otherwise it is rebuilt from each conversion info the filter accepts; a null
		/// filter accepts all.
		/// </summary>
		protected static void InitIconInfo(IconInfo iconInfo, ImagesInfoStorage imagesInfoStorage,
			List<IconConversionInfo> iconConversionInfos, Func<int, byte, byte, byte, string> getImagePath, Func<IconViewType, bool> filterFunction)
		{
			iconInfo.Path = imagesInfoStorage.Path;
			iconInfo.IsSvg = imagesInfoStorage.IsSvg;
			if (!imagesInfoStorage.IsSvg || !MNPlatform.Inst.PlatformBehavior.IsSvgSupported)
				return;

			iconInfo.SpecializedImages = new Dictionary<IconViewType, SpecializedImageInfo>();
			foreach (var conversionInfo in iconConversionInfos)
			{
				if (filterFunction == null || filterFunction(conversionInfo.ViewType))
					ConvertPageImagePngToSvgIfNeeded(conversionInfo.ViewType, conversionInfo.ConversionDescriptor, iconInfo, imagesInfoStorage, getImagePath);
			}
		}

		/// <summary>
		/// Reuses a stored variant matching the descriptor's width and color. Otherwise
		/// getImagePath names a new file and the SVG base is rendered into it at that width and
		/// color. Either way the result replaces any earlier entry for viewType.
		/// </summary>
		protected static void ConvertPageImagePngToSvgIfNeeded(IconViewType viewType, IconConversionDescriptor conversionDescriptor,
			IconInfo iconInfo, ImagesInfoStorage pageImagesInfoStorage,
			Func<int, byte, byte, byte, string> getImagePath)
		{
			// Search file name in storage
			string fileName = null;
			Dictionary<MNColor, string> coloredImages;
			// Only Size.Width is the key, matching the single size number parsed from variant file
			// names.
			if (pageImagesInfoStorage.SpecializedImagePathes != null && pageImagesInfoStorage.SpecializedImagePathes.TryGetValue(conversionDescriptor.Size.Width, out coloredImages))
				coloredImages.TryGetValue(conversionDescriptor.Color, out fileName);

			if (fileName == null)
			// If the file doesn't exist, convert the SVG to PNG and save the result
			{
				fileName = getImagePath(conversionDescriptor.Size.Width, conversionDescriptor.Color.R, conversionDescriptor.Color.G, conversionDescriptor.Color.B);

				ISystemFileHelper systemFileHelper = MNPlatform.Inst.SystemFileHelper;
				using (Stream destStream = systemFileHelper.OpenFile(fileName, MNFileAccess.WriteNew))
					using (Stream sourceStream = systemFileHelper.OpenFile(pageImagesInfoStorage.Path))
					{
						Trace.LogDebug(nameof(IconTypeFactoryBase) + "::" + nameof(ConvertPageImagePngToSvgIfNeeded) + ": conversion started: {0} => {1}",
							pageImagesInfoStorage.Path, fileName);
						MNPlatform.Inst.SvgConverter.CreatePNG(sourceStream, destStream,
							new IconConversionDescriptor(new IconSize(conversionDescriptor.Size.Width), conversionDescriptor.Color));
						Trace.LogDebug(nameof(IconTypeFactoryBase) + "::" + nameof(ConvertPageImagePngToSvgIfNeeded) + ": finished");
					}
			}

			// Init image
			iconInfo.SpecializedImages[viewType] = new SpecializedImageInfo
			{
				IsSvg = true,
				Path = fileName,
				Size = conversionDescriptor.Size.Width,
				ViewType = viewType
			};
		}

	}

	public class IconConversionInfo
	{
		public IconViewType ViewType { get; set; }

		public IconConversionDescriptor ConversionDescriptor { get; set; }
	}

	public class IconInfo
	{
		public bool IsSvg { get; set; }
		public string Path { get; set; }
		public bool IsFallback { get; set; }

		public Dictionary<IconViewType, SpecializedImageInfo> SpecializedImages { get; set; }

		public IconInfo()
		{
		}

		/// <summary>
		/// Rebuilds SpecializedImages as a new dictionary of new entries that carry the new
		/// fallback flag, so editing the copy leaves the source's map and entries unchanged.
		/// </summary>
		public IconInfo(IconInfo other, bool isFallback)
		{
			IsSvg = other.IsSvg;
			Path = other.Path;
			IsFallback = isFallback;

			if (other.SpecializedImages != null)
			{
				SpecializedImages = new Dictionary<IconViewType, SpecializedImageInfo>();
				foreach (var kvp in other.SpecializedImages)
					SpecializedImages[kvp.Key] = new SpecializedImageInfo(kvp.Value, IsFallback);
			}
		}
	}

	public class SpecializedImageInfo
	{
		public SpecializedImageInfo()
		{
		}

		public SpecializedImageInfo(SpecializedImageInfo other, bool isFallback)
		{
			ViewType = other.ViewType;
			IsSvg = other.IsSvg;
			Path = other.Path;
			Size = other.Size;
			IsFallback = isFallback;
		}

		/// <summary>
		/// Serialized as attributes VT, SVG, P, S and FB; renaming them would stop previously
		/// serialized data from mapping back onto these properties.
		/// </summary>
		[XmlAttribute("VT")]
		public IconViewType ViewType { get; set; }
		[XmlAttribute("SVG")]
		public bool IsSvg { get; set; }
		[XmlAttribute("P")]
		public string Path { get; set; }
		[XmlAttribute("S")]
		public int Size { get; set; }

		[XmlAttribute("FB")]
		public bool IsFallback { get; set; }

	}
}
