/*
 * Turns a theme's color table into Android-native colors and serves them through static lookups on
 * one shared instance. SetColors passes the table to the base class, then rebuilds NativeColors by
 * converting each XamarinColors entry with ToAndroid. The named static properties and
 * GetColor(NewColorArea) read that dictionary. GetColor(MNColor) and GetXColor(MNColor) map a
 * color type to a fixed color, a themed area or custom components, and throw for types they don't
 * list. Themed lookups need SetColors to have run on the shared instance first, since this class
 * fills NativeColors only there.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using Xamarin.Essentials;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Android.Content.Res;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;

namespace AldeLin.Utils.UI
{
	public class ColorHelper : ColorHelperBase
	{
		/// <summary>
		/// Holds the shared ColorHelper; Instance creates one on first read when the handler has
		/// none.
		/// </summary>
		private static ISingletonInstance<ColorHelper> _InstanceHandler = new SimpleSingletonInstance<ColorHelper>();


		public static ColorHelper Instance
		{
			get
			{
				// A helper created here has no colors until SetColors runs on it, so themed reads
				// before that fail.
				if (_InstanceHandler.Instance == null)
					_InstanceHandler.Instance = new ColorHelper();

				return _InstanceHandler.Instance;
			}
		}

		/// <summary>
		/// Keyed by the same areas as the base class's XamarinColors; each SetColors call replaces
		/// the whole dictionary.
		/// </summary>
		public Dictionary<NewColorArea, Android.Graphics.Color> NativeColors { get; set; }

		public override void SetColors(Dictionary<NewColorArea, MNColor> colors)
		{

			// The base call comes first so the loop below reads the XamarinColors it leaves
			// behind.
			base.SetColors(colors);

            // A fresh dictionary each call means areas missing from the new table don't linger
            // from an earlier one; Add can't hit a duplicate because the source is itself keyed by
            // area.
            NativeColors = new Dictionary<NewColorArea, Android.Graphics.Color>();
            foreach (var xamarinColor in base.XamarinColors)
            {
                // ToAndroid turns a Forms color's 0–1 channels into 0–255 channels, e.g. a red of
                // 1.0 becomes 255.
                NativeColors.Add(xamarinColor.Key, xamarinColor.Value.ToAndroid());
            }
        }


		/// <summary>
		/// Each named property forwards to GetColor(NewColorArea), so it throws the same way when
		/// the area is absent or colors are unset.
		/// </summary>
		public static Android.Graphics.Color HighlightBackground
		{
			get { return GetColor(NewColorArea.HighlightBackground); }
		}

		public static Android.Graphics.Color ButtonTitleBackground
		{
			get { return GetColor(NewColorArea.ButtonTitleBackground); }
		}

		/// <summary>
		/// Reads the CardMandatoryCaption area despite the property's Name suffix.
		/// </summary>
		public static Android.Graphics.Color CardMandatoryName
		{
			get { return GetColor(NewColorArea.CardMandatoryCaption); }
		}

		public static Android.Graphics.Color ButtonTitleForeground
		{
			get { return GetColor(NewColorArea.ButtonTitleForeground); }
		}

		public static Android.Graphics.Color CardValidatedName
		{
			get { return GetColor(NewColorArea.CardValidatedCaption); }
		}

		public static Android.Graphics.Color CardMandatoryCaptionLight
		{
			get { return GetColor(NewColorArea.CardMandatoryCaptionLight); }
		}

		public static Android.Graphics.Color CardValidatedCaptionLight
		{
			get { return GetColor(NewColorArea.CardValidatedCaptionLight); }
		}

		public static Android.Graphics.Color CardDisabledName
		{
			get { return GetColor(NewColorArea.CardDisabledCaption); }
		}

		public static Android.Graphics.Color WindowBackground
		{
			get { return GetColor(NewColorArea.WindowBackground); }
		}

		public static Android.Graphics.Color DialogBorder
		{
			get { return GetColor(NewColorArea.DialogBorder); }
		}

		public static Android.Graphics.Color HighlightForeground
		{
			get { return GetColor(NewColorArea.HighlightForeground); }
		}

		/// <summary>
		/// Returns the same area as CardValidatedCaptionLight, so the two always match.
		/// </summary>
		public static Android.Graphics.Color WorkflowValidatedLight
		{
			get { return GetColor(NewColorArea.CardValidatedCaptionLight); }
		}

		/// <summary>
		/// Returns the same area as CardMandatoryCaptionLight.
		/// </summary>
		public static Android.Graphics.Color WorkflowNotValidatedLight
		{
			get { return GetColor(NewColorArea.CardMandatoryCaptionLight); }
		}

		public static Android.Graphics.Color WindowForeground
		{
			get { return GetColor(NewColorArea.WindowForeground); }
		}

		public static Android.Graphics.Color Separator
		{
			get { return GetColor(NewColorArea.Separator); }
		}

		public static Android.Graphics.Color GroupSeparator
		{
			get { return GetColor(NewColorArea.GroupSeparator); }
		}

		public static Android.Graphics.Color DisabledButtonBackground
		{
			get { return GetColor(NewColorArea.DisabledButtonBackground); }
		}

		public static Android.Graphics.Color DisabledButtonForeground
		{
			// The area key is spelled DisableButtonForeground, unlike the property.
			get { return GetColor(NewColorArea.DisableButtonForeground); }
		}

		public static Android.Graphics.Color FirstLine
		{
			get { return GetColor(NewColorArea.FirstLine); }
		}

		public static Android.Graphics.Color DisabledFilterBackground
		{
			get { return GetColor(NewColorArea.DisabledFilterBackground); }
		}

		public static Android.Graphics.Color PageBackground
		{
			get { return GetColor(NewColorArea.PageBackground); }
		}

        public static Android.Graphics.Color TitleToolbarBackground
        {
            get { return GetColor(NewColorArea.TitleToolbarBackground); }
        }
        public static Android.Graphics.Color TitleToolbarForeground
        {
            get { return GetColor(NewColorArea.TitleToolbarForeground); }
        }
        public static Android.Graphics.Color PageForeground
        {
            get { return GetColor(NewColorArea.PageForeground); }
        }
        public static Android.Graphics.Color ExtraActionColor
        {
            get
            {
                // Asks ThemeManager on every read instead of storing the result.
                return GetColor(ThemeManager.Instance.GetExtraActionColor());
            }
        }


        /// <summary>
        /// A missing area raises KeyNotFoundException, and before NativeColors is assigned the
        /// lookup raises NullReferenceException.
        /// </summary>
        public static Android.Graphics.Color GetColor(NewColorArea colorArea)
		{
			return Instance.NativeColors[colorArea];
		}


		/// <summary>
		/// Black, White and Transparent are fixed Android constants that work without SetColors;
		/// other named types resolve through a themed area, and Custom builds a color from the
		/// value's own components.
		/// </summary>
		public static Android.Graphics.Color GetColor(MNColor mnColor)
		{
			switch (mnColor.Type)
			{
				case MNColorType.Black: return Android.Graphics.Color.Black;
				case MNColorType.White: return Android.Graphics.Color.White;
				case MNColorType.HighlightBackground: return HighlightBackground;
				case MNColorType.HighlightForeground: return HighlightForeground;
				case MNColorType.WindowBackground: return WindowBackground;
				case MNColorType.WindowForeground: return WindowForeground;
				case MNColorType.ButtonTitleBackground: return ButtonTitleBackground;
				case MNColorType.ButtonTitleForeground: return ButtonTitleForeground;
				case MNColorType.Transparent: return Android.Graphics.Color.Transparent;
				case MNColorType.DialogBorder: return DialogBorder;
				case MNColorType.Separator: return Separator;
				case MNColorType.GroupSeparator: return GroupSeparator;
				case MNColorType.DisabledButtonBackground: return DisabledButtonBackground;
				case MNColorType.FirstLine: return FirstLine;
				case MNColorType.PageBackground: return PageBackground;
                case MNColorType.PageForeground: return PageForeground;
				// Going to GetColor directly or through a named property yields the same area
				// value.
				case MNColorType.CardMandatoryCaption: return GetColor(NewColorArea.CardMandatoryCaption);
				case MNColorType.CardValidatedCaption: return CardValidatedName;
				case MNColorType.CardDisabledCaption: return GetColor(NewColorArea.CardDisabledCaption);

				case MNColorType.CardMandatoryCaptionLight: return GetColor(NewColorArea.CardMandatoryCaptionLight);
                case MNColorType.CardValidatedCaptionLight: return GetColor(NewColorArea.CardValidatedCaptionLight);

				case MNColorType.DisabledButtonForeground: return GetColor(NewColorArea.DisableButtonForeground);
                case MNColorType.TitleToolbarBackground: return GetColor(NewColorArea.TitleToolbarBackground);
                case MNColorType.TitleToolbarForeground: return GetColor(NewColorArea.TitleToolbarForeground);
                case MNColorType.ExtraActionColor: return GetColor(ThemeManager.Instance.GetExtraActionColor());
                // Argb takes alpha first: A=128, R=255, G=0, B=0 gives half-transparent red.
                case MNColorType.Custom: return Android.Graphics.Color.Argb(mnColor.A, mnColor.R, mnColor.G, mnColor.B);
                // Any type not listed here, including values added to MNColorType later, lands
                // here and throws.
                default: throw new Exception("Invalid color area");
			}
		}

		/// <summary>
		/// Reads the base class's XamarinColors; an area absent from it throws
		/// KeyNotFoundException.
		/// </summary>
		public static Color GetXColor(NewColorArea area)
		{
			if (Instance == null)
				return Color.Black;

			return Instance.XamarinColors[area];
		}


		/// <summary>
		/// Mirrors GetColor(MNColor) but returns Forms colors read straight from XamarinColors,
		/// without going through the Android dictionary.
		/// </summary>
		public static Color GetXColor(MNColor mnColor)
		{
			switch (mnColor.Type)
			{
				case MNColorType.Black: return Color.Black;
				case MNColorType.White: return Color.White;
				case MNColorType.FirstLine: return Instance.XamarinColors[NewColorArea.FirstLine];
				case MNColorType.CardMandatoryCaption: return Instance.XamarinColors[NewColorArea.CardMandatoryCaption];
				case MNColorType.CardValidatedCaption: return Instance.XamarinColors[NewColorArea.CardValidatedCaption];
				case MNColorType.CardDisabledCaption: return Instance.XamarinColors[NewColorArea.CardDisabledCaption];
				case MNColorType.CardMandatoryCaptionLight: return Instance.XamarinColors[NewColorArea.CardMandatoryCaptionLight];
				case MNColorType.CardValidatedCaptionLight: return Instance.XamarinColors[NewColorArea.CardValidatedCaptionLight];
				case MNColorType.HighlightBackground: return Instance.XamarinColors[NewColorArea.HighlightBackground];
				case MNColorType.HighlightForeground: return Instance.XamarinColors[NewColorArea.HighlightForeground];
				case MNColorType.WindowBackground: return Instance.XamarinColors[NewColorArea.WindowBackground];
				case MNColorType.WindowForeground: return Instance.XamarinColors[NewColorArea.WindowForeground];
				case MNColorType.ButtonTitleBackground: return Instance.XamarinColors[NewColorArea.ButtonTitleBackground];
				case MNColorType.ButtonTitleForeground: return Instance.XamarinColors[NewColorArea.ButtonTitleForeground];
				case MNColorType.Transparent: return Color.Transparent;
				case MNColorType.DialogBorder: return Instance.XamarinColors[NewColorArea.DialogBorder];
				case MNColorType.Separator: return Instance.XamarinColors[NewColorArea.Separator];
				case MNColorType.GroupSeparator: return Instance.XamarinColors[NewColorArea.GroupSeparator];
				case MNColorType.DisabledButtonBackground: return Instance.XamarinColors[NewColorArea.DisabledButtonBackground];
				case MNColorType.DisabledButtonForeground: return Instance.XamarinColors[NewColorArea.DisableButtonForeground];
				case MNColorType.PageBackground: return Instance.XamarinColors[NewColorArea.PageBackground];
				case MNColorType.TitleToolbarBackground: return Instance.XamarinColors[NewColorArea.TitleToolbarBackground];
                case MNColorType.TitleToolbarForeground: return Instance.XamarinColors[NewColorArea.TitleToolbarForeground];
                case MNColorType.PageForeground: return Instance.XamarinColors[NewColorArea.PageForeground];
                // GetExtraActionColor is not defined in this class.
                case MNColorType.ExtraActionColor: return GetExtraActionColor();
                // FromRgba takes alpha last and scales 0–255 integers to 0–1, so A=128, R=255
                // gives about 0.5 alpha and 1.0 red.
                case MNColorType.Custom: return Color.FromRgba(mnColor.R, mnColor.G, mnColor.B, mnColor.A);
                // As in GetColor, unlisted types throw rather than falling back to a default
                // color.
                default: throw new Exception("Invalid color area");
			}
		}


	}

}
