/*
 * Builds one IconInfo per logo size. Default rendering targets come from icon sizes and theme
 * colors, and configured page and field targets are merged in. Logo files on storage are reduced
 * to the highest version per size. Sizes with no stored file get a bundled resource copied into
 * the login config directory. Each size is then resolved through the base factory, which renders
 * missing PNG variants, or it is pointed at a resource image id when nothing is available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Utils.UI;

namespace AldeLin.Utils.UI
{
	class LogoIconFactory : IconTypeFactoryBase
	{
		/// <summary>
		/// Version given to logos copied from bundled resources, both in their file names and in
		/// the per-size version bookkeeping.
		/// </summary>
		public const int VERSION_FROM_RESOURCE = -1;

		public static Dictionary<LogoSize, IconInfo> CreateIcons(IconSizes iconSizes, IDictionary<string, string> resourceImages,
			Dictionary<LogoSize, List<IconConversionInfoConfig>> pageIconConversionInfos, Dictionary<LogoSize, List<IconConversionInfoConfig>> fieldIconConversionInfo, IFileHelper fileHelper)
		{
			Trace.LogInfo("LogoIconFactory::CreateIcons: called");

			var imageConversionInfosBySize = CreateIconConversionInfos(iconSizes);
			// Defaults are built first and configs merged after, so for a view type already
			// present the default wins over page config, and page config wins over field config.
			if (pageIconConversionInfos != null)
				AddConfigConversionInfos(pageIconConversionInfos, imageConversionInfosBySize);
			if (fieldIconConversionInfo != null)
				AddConfigConversionInfos(fieldIconConversionInfo, imageConversionInfosBySize);

			var icons = CreateIcons(CollectImageInfosFromStorage(resourceImages, fileHelper), imageConversionInfosBySize, fileHelper);

			Trace.LogInfo("LogoIconFactory::CreateIcons: finished");

			return icons;
		}

		private static void AddConfigConversionInfos(Dictionary<LogoSize, List<IconConversionInfoConfig>> configIconConversionInfos,
			Dictionary<LogoSize, List<IconConversionInfo>> logoImageConversionInfosBySize)
		{
			foreach (var kvConfig in configIconConversionInfos)
			{
				List<IconConversionInfo> conversionInfos;
				if (!logoImageConversionInfosBySize.TryGetValue(kvConfig.Key, out conversionInfos))
				{
					conversionInfos = new List<IconConversionInfo>();
					logoImageConversionInfosBySize[kvConfig.Key] = conversionInfos;
				}
				foreach (var configConversionInfo in kvConfig.Value)
				{
					// A view type already listed for this size is skipped, so each size's list
					// holds every view type at most once.
					if (!conversionInfos.Any(ci => ci.ViewType == configConversionInfo.ViewType))
						conversionInfos.Add(configConversionInfo);
				}
			}
		}

		private static Dictionary<LogoSize, IconInfo> CreateIcons(Dictionary<string, ImagesInfoStorage> imagesOnStorage,
			Dictionary<LogoSize, List<IconConversionInfo>> imageConversionInfosBySize, IFileHelper fileHelper)
		{
			var logoIcons = new Dictionary<LogoSize, IconInfo>();

			// Used when a size has no stored file or no conversion targets: Large gets the
			// 'background' resource id and every other size gets 'icon'.
			Func<LogoSize, string> getLogoPath = size => ResourceHelper.CreateImageId(size == LogoSize.Large ? "background" : "icon");

			foreach (var sizeString in StringHelper.GetEnumValues(LogoSize.Small))
			{
				ImagesInfoStorage logoInfoStorage;
				var icon = new IconInfo();
				var size = (LogoSize)Enum.Parse(typeof(LogoSize), sizeString, true);

				// Registered before any check, so each iterated size gets an entry even when only
				// the fallback path is set.
				logoIcons[size] = icon;

				if (!imagesOnStorage.TryGetValue(sizeString, out logoInfoStorage))
				// If there is no image for this size on the storage
				{
					icon.Path = getLogoPath(size);
					continue;
				}

				List<IconConversionInfo> conversionSizes;
				if (!imageConversionInfosBySize.TryGetValue(size, out conversionSizes))
				// If there is no conversion info for this size
				{
					icon.Path = getLogoPath(size);
					continue;
				}

				// Rendered variant paths reuse the version parsed from the chosen base file, so
				// they are named alongside that base; the null filter renders every target for
				// this size.
				InitIconInfo(icon, logoInfoStorage, imageConversionInfosBySize[size],
					(int imageSize, byte r, byte g, byte b) => 
					{
						LogoSize size2;
						int version;
						fileHelper.GetLogoImageInfos(logoInfoStorage.Path, out size2, out version);
						return fileHelper.GetLogoImagePath(size, version, imageSize, r, g, b, false);
					}, 
					null);

			}

			return logoIcons;
		}

		private static Dictionary<LogoSize, List<IconConversionInfo>> CreateIconConversionInfos(IconSizes iconSizes)
		{
			var extraActionColor = ThemeManager.Instance.GetExtraActionColor();

			// Info needs to make graphics for the logo
			var allConversionChainsWithTargets = new List<KeyValuePair<IconConversionInfo, LogoSize[]>>
			{
				new KeyValuePair<IconConversionInfo, LogoSize[]>(
					new IconConversionInfo
					{
						ViewType = IconViewType.LargeLogo,
						ConversionDescriptor =
							new IconConversionDescriptor(new IconSize(iconSizes.LogoIconSizes[LogoSize.Large]), extraActionColor)
					},
					new[] { LogoSize.Large }),

				new KeyValuePair<IconConversionInfo, LogoSize[]>(
					new IconConversionInfo
					{
						ViewType = IconViewType.SmallLogo,
						ConversionDescriptor =
							new IconConversionDescriptor(new IconSize(iconSizes.LogoIconSizes[LogoSize.Small]), extraActionColor)
					},
					new[] { LogoSize.Small }),

				new KeyValuePair<IconConversionInfo, LogoSize[]>(
					new IconConversionInfo
					{
						ViewType = IconViewType.Titlebar,
						ConversionDescriptor = new IconConversionDescriptor(new IconSize(iconSizes.LogoIconSizes[LogoSize.Small]),
							ThemeManager.Instance.TitleFontStyle.TextColor)
					},
					new[] { LogoSize.Small }),

				new KeyValuePair<IconConversionInfo, LogoSize[]>(
					new IconConversionInfo
					{
						ViewType = IconViewType.ExtraAction,
						ConversionDescriptor =
							new IconConversionDescriptor(new IconSize(iconSizes.LogoIconSizes[LogoSize.Small]), extraActionColor)
					},
					new[] { LogoSize.Small }),
			};

			// Inverts the list into targets per logo size: Large gets LargeLogo; Small gets
			// SmallLogo, Titlebar and ExtraAction, in that order.
			var imageConversionInfosBySize = new Dictionary<LogoSize, List<IconConversionInfo>>();
			foreach (var kvp2 in allConversionChainsWithTargets) {
				foreach (var targetSize in kvp2.Value) {
					List<IconConversionInfo> conversionInfos;
					if (!imageConversionInfosBySize.TryGetValue(targetSize, out conversionInfos)) {
						conversionInfos = new List<IconConversionInfo>();
						imageConversionInfosBySize[targetSize] = conversionInfos;
					}
					conversionInfos.Add(kvp2.Key);
				}
			}
			return imageConversionInfosBySize;
		}

		private static Dictionary<string, ImagesInfoStorage> CollectImageInfosFromStorage(IDictionary<string, string> resourceImages, IFileHelper fileHelper)
		{
			var fileName_infosVersion = new Dictionary<string, KeyValuePair<ImagesInfoStorage, int>>();
			var sHelper = MNPlatform.Inst.SystemFileHelper;
			foreach (var imgPath in fileHelper.GetLogoImagePathes())
			{
				string ext;
				string[] pathInfoParts;
				SplitImagePath(imgPath, out ext, out pathInfoParts, sHelper);

				LogoSize size;
				int version;
				fileHelper.GetLogoImageInfos(imgPath, out size, out version);
				var sizeString = size.ToString();

				KeyValuePair<ImagesInfoStorage, int> kvp;
				// Only the highest version survives per size. A newer version replaces the storage
				// and discards files gathered for older ones, an older version is skipped, and an
				// equal version adds to the same storage. For versions 2, 3, 2, the first file is
				// dropped when 3 arrives and the last is ignored.
				if (!fileName_infosVersion.TryGetValue(sizeString, out kvp))
				{
					kvp = new KeyValuePair<ImagesInfoStorage, int>(new ImagesInfoStorage(), version);
					fileName_infosVersion[sizeString] = kvp;
				}
				else if (kvp.Value < version)
				{
					kvp = new KeyValuePair<ImagesInfoStorage, int>(new ImagesInfoStorage(), version);
					fileName_infosVersion[sizeString] = kvp;
				}
				else if (kvp.Value > version)
					continue;

				InitImagesInfoStorage(kvp.Key, imgPath, ext, pathInfoParts);
			}

			// Sizes with no stored file fall back to a bundled resource, trying the SVG extension
			// first, then the non-SVG one. A size with neither stays absent, and CreateIcons gives
			// it the resource id.
			foreach (var sizeString in StringHelper.GetEnumValues(LogoSize.Small))
			{
				if (fileName_infosVersion.ContainsKey(sizeString))
					continue;

				var size = (LogoSize)Enum.Parse(typeof(LogoSize), sizeString, true);

				var logoResName = size == LogoSize.Large ? "background" : "icon";
				string resPath;
				var isSvg = true;
				var ext = FileHelper.GetImageExtension(isSvg);
				if (!resourceImages.TryGetValue(logoResName + "." + ext, out resPath))
				{
					isSvg = false;
					ext = FileHelper.GetImageExtension(isSvg);
					resourceImages.TryGetValue(logoResName + "." + ext, out resPath);
				}
				if (resPath == null)
					continue;

				var file = CopyResourceFileToDirectory(resPath, fileHelper.GetCurrentLoginConfigDir(),
					fileHelper.GetLogoImageName(size, VERSION_FROM_RESOURCE, null, 0, 0, 0, isSvg));
				var imagesInfoStorage = new ImagesInfoStorage();
				fileName_infosVersion[sizeString] = new KeyValuePair<ImagesInfoStorage, int>(imagesInfoStorage, VERSION_FROM_RESOURCE);

				// A one-element parts array makes the copy count as the base image; if the copy
				// failed, the recorded path is null.
				InitImagesInfoStorage(imagesInfoStorage, file, ext, new string[1]);
			}

			// Drops the version, leaving a map from size name to storage.
			return fileName_infosVersion.ToDictionary(kv => kv.Key, kv => kv.Value.Key);
		}
	}
}
