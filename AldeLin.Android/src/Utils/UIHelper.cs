#if __ANDROID_11__

using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using AldeLin.Utils.UI;
using Plugin.CurrentActivity;
using System;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

#endif

using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Utils
{
	public static class UIHelper
	{
		private const int TABLET_MIN_HEIGHT = 5;

		private static bool? _IsDeviceTablet;

		public static object LoadResourceImageForConverter(string name)
		{
			// A file the app keeps (the server's logo) is named relative to the app's folder: the image takes its full path.
			var files = MNPlatform.Inst.SystemFileHelper;
			var result = ImageSource.FromFile(files.IsFileExists(name) ? files.GetFullPath(name) : name);
			return result;
		}

		/// <summary>
		/// Check if device is tablet or not
		/// </summary>
		/// <returns></returns>
		public static bool IsDeviceTablet()
		{
			return CrossCurrentActivity.Current != null && CrossCurrentActivity.Current.Activity != null && IsDeviceTablet(CrossCurrentActivity.Current.Activity);
		}

#if __ANDROID_11__
		public static bool IsDeviceTablet(Android.App.Activity activity)
		{
			if (_IsDeviceTablet != null) return (bool)_IsDeviceTablet;
			
			DisplayMetrics display = new DisplayMetrics();
			activity.WindowManager.DefaultDisplay.GetMetrics(display);

			float widthInInches = display.WidthPixels / display.Xdpi;
			float heightInInches = display.HeightPixels / display.Ydpi;

			_IsDeviceTablet = Math.Min(widthInInches, heightInInches) > TABLET_MIN_HEIGHT;
			return (bool)_IsDeviceTablet;
		}
#endif
		
		public static double GetFontSizeChange()
		{
			var result = CrossCurrentActivity.Current.Activity == null ? 1 : CrossCurrentActivity.Current.Activity.ApplicationContext.Resources.Configuration.FontScale;
			return result;
		}

		public static int GetHeaderPadding()
		{
			return IsDeviceTablet() ? 5 : 10;
		}

#if __ANDROID_11__
		public static void ApplyGroupItemArrowColor(bool isUp, Android.Widget.ImageView imageViewExpanded)
		{
			ApplyGroupItemArrowColor(isUp, imageViewExpanded, ColorHelper.ButtonTitleForeground);
		}

		public static void ApplyGroupItemArrowColor(bool isUp, Android.Widget.ImageView imageViewExpanded, Android.Graphics.Color color)
		{
			var id = isUp ? Resource.Drawable.Up : Resource.Drawable.Down;
			var newDrawable = CrossCurrentActivity.Current.Activity.Resources.GetDrawableForDensity(id, 0, CrossCurrentActivity.Current.Activity.Resources.NewTheme());
			using (var oldDrawable = (BitmapDrawable)imageViewExpanded.Drawable)
			{
				if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
				{
					newDrawable.SetTint(color);
				}
				else
				{
					newDrawable.SetColorFilter(new PorterDuffColorFilter(color, PorterDuff.Mode.SrcIn));
				}
			}

			imageViewExpanded.SetImageDrawable(newDrawable);
		}
#endif
		
		public static void SetMargin(this Android.Views.View view, int margin)
		{
			SetMargin(view, margin, margin, margin, margin);
		}
		
		public static void SetMargin(this Android.Views.View view, int marginLeftRight, int marginTopBottom)
		{
			SetMargin(view, marginLeftRight, marginTopBottom, marginLeftRight, marginTopBottom);
		}

#if __ANDROID_11__
		public static void SetMargin(this Android.Views.View view, int leftMargin, int topMargin, int rightMargin, int bottomMargin)
		{
			if (view.LayoutParameters is ViewGroup.MarginLayoutParams)
			{
				((ViewGroup.MarginLayoutParams)view.LayoutParameters).SetMargins(Math.Max(0, (int)(leftMargin * DeviceDisplay.MainDisplayInfo.Density)),
																				Math.Max(0, (int)(topMargin * DeviceDisplay.MainDisplayInfo.Density)),
																				Math.Max(0, (int)(rightMargin * DeviceDisplay.MainDisplayInfo.Density)),
																				Math.Max(0, (int)(bottomMargin * DeviceDisplay.MainDisplayInfo.Density)));
			}
			else if (view.LayoutParameters is Android.Widget.GridLayout.LayoutParams)
			{
				((Android.Widget.GridLayout.LayoutParams)view.LayoutParameters).SetMargins(Math.Max(0, (int)(leftMargin * DeviceDisplay.MainDisplayInfo.Density)),
																				Math.Max(0, (int)(topMargin * DeviceDisplay.MainDisplayInfo.Density)),
																				Math.Max(0, (int)(rightMargin * DeviceDisplay.MainDisplayInfo.Density)),
																				Math.Max(0, (int)(bottomMargin * DeviceDisplay.MainDisplayInfo.Density)));
			}
			else
			{
				((Android.Widget.LinearLayout.LayoutParams)view.LayoutParameters).SetMargins(Math.Max(0, (int)(leftMargin * DeviceDisplay.MainDisplayInfo.Density)),
																				Math.Max(0, (int)(topMargin * DeviceDisplay.MainDisplayInfo.Density)),
																				Math.Max(0, (int)(rightMargin * DeviceDisplay.MainDisplayInfo.Density)),
																				Math.Max(0, (int)(bottomMargin * DeviceDisplay.MainDisplayInfo.Density)));
			}
		}
#endif

#if __ANDROID_11__
		public static void SetPadding(this Android.Views.View view, int paddingLeftRight, int paddingTopBottom)
		{
			int leftRight = Math.Max(0, (int)(paddingLeftRight * DeviceDisplay.MainDisplayInfo.Density));
			int topBottom = Math.Max(0, (int)(paddingTopBottom * DeviceDisplay.MainDisplayInfo.Density));
			view.SetPadding(leftRight, topBottom, leftRight, topBottom);
		}
#endif

		public static float GetDensity()
		{
			var result = CrossCurrentActivity.Current.Activity.ApplicationContext.Resources.DisplayMetrics.Density;
			return result;
		}

		public static List<T> GetControls<T>(Element parent) where T : Element
		{
			List<T> controls = new List<T>();
			foreach (var item in ((IElementController)parent).LogicalChildren)
			{
				if (item is T) controls.Add((T)item);

				controls.AddRange(GetControls<T>(item));
			}
			return controls;
		}

		#region For Shortcuts on Android:
		/// <summary>
		/// Focuses the input view after a short delay so that the virtual keyboard is shown.
		/// </summary>
		/// <param name="inputView"></param>
		public static void ShowVirtualKeyboard(InputView inputView, bool withUnFocus)
		{
			new Thread(() =>
			{
				System.Threading.Thread.Sleep(300);
				Device.BeginInvokeOnMainThread(() =>
				{
					if (!inputView.IsFocused)
					{
						if (withUnFocus)
						{
							inputView.Unfocus();
						}
						inputView.Focus();
					}
				});
			}).Start();
		}
		#endregion
	}
}
