/*
 * Android file helper. It serves the licence text from two string resources, loads other embedded
 * resources from the assembly that holds MessageBoxHelper, and builds paths under the app's
 * external files storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AldeLin.And.Native.Utils;
using System.Text;
using Plugin.CurrentActivity;
using Android.OS;
using Android.App;
using Android.Content;

namespace AldeLin.Utils
{
	public class SystemFileHelper : SystemFileHelperAndIOS, ISystemFileHelper
	{
		/// <summary>
		/// Overrides the base class's prefix for embedded image resource names.
		/// </summary>
		protected override string ImageResPrefix { get { return "AldeLin.Resources.drawable."; } }

		/// <summary>
		/// Because this method is declared with new, it hides the base method, so callers that hold
		/// the base type get the base version.
		/// </summary>
		public new Stream OpenResourceFile(string filePath)
		{
			// "Licences.txt" is built from two string resources joined together and encoded as
			// UTF-8, not read from an embedded file.
			if (filePath == "Licences.txt")
			{
				return new MemoryStream(Encoding.UTF8.GetBytes(CrossCurrentActivity.Current.Activity.Resources.GetString(Resource.String.Licensing_TextPart1) + CrossCurrentActivity.Current.Activity.Resources.GetString(Resource.String.Licensing_TextPart2)));
			}
			else
			{
				return LoadResourceFile(filePath, typeof(MessageBoxHelper));
			}
		}

		public new IDictionary<string, string> GetImageResourceFilePathes()
		{
			return GetImageResourceFilePathes(typeof(MessageBoxHelper));
		}

		public static string GetFilePathFromDownloadDir(string fileName)
		{
			string externalDownloadsPath = CrossCurrentActivity.Current.Activity.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads).Path;
			// Files end up in a "aldelin" subfolder of the app's external Downloads directory;
			// that folder is not created here.
			return externalDownloadsPath + "/aldelin/" + fileName;
		}

		public override string GetSDCardFolder()
		{
			return GetSDCardFolder(CrossCurrentActivity.Current.Activity);
		}

		public static string GetSDCardFolder(Activity activity)
		{
			// GetExternalFilesDir with "AldeLin" gives an app-specific folder of that name.
			// CreateDirectory does nothing if the folder already exists, so calling this on every
			// request is fine.
			var folder = activity.GetExternalFilesDir("AldeLin");

			System.IO.Directory.CreateDirectory(folder.AbsolutePath);
			return folder.AbsolutePath;
		}
	}
}
