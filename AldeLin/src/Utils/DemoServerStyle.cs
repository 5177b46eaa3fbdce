/*
 * Supplies a fixed color scheme and title font for one visual style. Callers read TitleFontStyle
 * for toolbar title text and GetColors for a map from each color area to its color. Both build new
 * objects on every access, so callers may change what they get without affecting later callers.
 */
using AldeLin.Style;
using AldeLin.ViewModelController;
using System.Collections.Generic;

namespace AldeLin.Utils
{
    public static class DemoServerStyle
    {
        /// <summary>
        /// Expression-bodied, so each read builds a new FontStyle; its text color uses the same
        /// values as the TitleToolbarForeground entry in GetColors.
        /// </summary>
        public static FontStyle TitleFontStyle => new FontStyle()
        {
            Size = FontSize.VeryLarge,
            FontFormat = FontFormat.Normal,
            TextColor = new MNColor(MNColorType.TitleToolbarForeground, 63, 63, 63, 255),
        };

        /// <summary>
        /// Builds a new dictionary on each call; assigning by indexer means a repeated key would
        /// keep only its last value.
        /// </summary>
        public static Dictionary<NewColorArea, MNColor> GetColors()
        {
            var newColorDictionary = new Dictionary<NewColorArea, MNColor>();

            newColorDictionary[NewColorArea.ButtonTitleBackground] = new MNColor(MNColorType.ButtonTitleBackground, 2, 110, 149, 255);
            newColorDictionary[NewColorArea.ButtonTitleForeground] = new MNColor(MNColorType.ButtonTitleForeground, 255, 255, 255, 255);
            newColorDictionary[NewColorArea.DialogBorder] = new MNColor(MNColorType.DialogBorder, 170, 170, 170, 255);
            newColorDictionary[NewColorArea.HighlightBackground] = new MNColor(MNColorType.HighlightBackground, 2, 110, 149, 255);
            newColorDictionary[NewColorArea.WindowBackground] = new MNColor(MNColorType.WindowBackground, 247, 247, 247, 255);
            newColorDictionary[NewColorArea.WindowForeground] = new MNColor(MNColorType.WindowForeground, 63, 63, 63, 255);
            newColorDictionary[NewColorArea.Separator] = new MNColor(MNColorType.Separator, 247, 247, 247, 255);
            newColorDictionary[NewColorArea.GroupSeparator] = new MNColor(MNColorType.GroupSeparator, 247, 247, 247, 255);
            newColorDictionary[NewColorArea.HighlightForeground] = new MNColor(MNColorType.HighlightForeground, 255, 255, 255, 255);
            newColorDictionary[NewColorArea.DisableButtonForeground] = new MNColor(MNColorType.DisabledButtonForeground, 255, 255, 255, 255);
            newColorDictionary[NewColorArea.DisabledButtonBackground] = new MNColor(MNColorType.DisabledButtonBackground, 170, 170, 170, 255);

            newColorDictionary[NewColorArea.CardDisabledCaption] = new MNColor(MNColorType.CardDisabledCaption, 170, 170, 170, 255);
            newColorDictionary[NewColorArea.CardMandatoryCaption] = new MNColor(MNColorType.CardMandatoryCaption, 160, 13, 20, 255);
            newColorDictionary[NewColorArea.CardValidatedCaption] = new MNColor(MNColorType.CardValidatedCaption, 0, 128, 0, 255);
            // The two light variants are derived from entries set just above, so these lines must
            // stay after the CardValidatedCaption and CardMandatoryCaption assignments, or the
            // indexer read throws KeyNotFoundException.
            newColorDictionary[NewColorArea.CardValidatedCaptionLight] = newColorDictionary[NewColorArea.CardValidatedCaption].GetLighter(1.2f);
            newColorDictionary[NewColorArea.CardMandatoryCaptionLight] = newColorDictionary[NewColorArea.CardMandatoryCaption].GetLighter(1.2f);
            newColorDictionary[NewColorArea.FirstLine] = new MNColor(MNColorType.FirstLine, 34, 125, 175, 255);
            // Unlike the other entries, this one uses the constructor without an MNColorType and
            // with three numbers only.
            newColorDictionary[NewColorArea.DisabledFilterBackground] = new MNColor(211, 211, 211); // light gray
            newColorDictionary[NewColorArea.PageBackground] = new MNColor(MNColorType.PageBackground, 255, 255, 255, 255);
            newColorDictionary[NewColorArea.PageForeground] = new MNColor(MNColorType.PageForeground, 63, 63, 63, 255);
            newColorDictionary[NewColorArea.TitleToolbarBackground] = new MNColor(MNColorType.TitleToolbarBackground, 255, 255, 255, 255);
            newColorDictionary[NewColorArea.TitleToolbarForeground] = new MNColor(MNColorType.TitleToolbarForeground, 63, 63, 63, 255);

            return newColorDictionary;
        }
    }
}
