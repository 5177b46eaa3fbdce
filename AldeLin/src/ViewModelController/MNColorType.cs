/*
 * Defines two enums, one naming colour roles and one naming kinds of text input; values follow
 * declaration order from zero.
 */
namespace AldeLin.ViewModelController
{
    /// <summary>
    /// Custom means an explicit colour value, not a theme colour.
    /// </summary>
    public enum MNColorType
    {
        /// <summary>
        /// Custom is zero, so an unset or default MNColorType field reads as Custom.
        /// </summary>
        Custom,
        Black,
        White,
        FirstLine,
        CardMandatoryCaption,
        CardValidatedCaption,
        CardDisabledCaption,
        CardMandatoryCaptionLight,
        CardValidatedCaptionLight,
        HighlightBackground,
        HighlightForeground,
        WindowBackground,
        WindowForeground,
        ButtonTitleBackground,
        ButtonTitleForeground,
        Transparent,
        DialogBorder,
        Separator,
        GroupSeparator,
        DisabledButtonBackground,
        DisabledButtonForeground,
        PageBackground,
        TitleToolbarBackground,
        TitleToolbarForeground,
        PageForeground,
        ExtraActionColor,
        Primary,
        PrimaryDark,
        PrimaryText,
        MainText,
        FunctionbarFont,
        FunctionbarFontDisabled
    }

    /// <summary>
    /// NumberFloat is zero and therefore the default; Text is last at five.
    /// </summary>
    public enum MNInputScope
    {
        NumberFloat,
        NumberInteger,
        Url,
        Email,
        Telephone,
        Text
    }
}
