/*
 * Names the color slots of the interface, mostly background and foreground pairs for title
 * buttons, highlight, window, disabled buttons, page and title toolbar, plus border, separators,
 * filter and card caption states. Values are implicit, so inserting a member shifts every later
 * number.
 */
using System;

namespace AldeLin.Utils
{
    public enum NewColorArea
    {
        ButtonTitleBackground, //BackgroundColor-TitleBar-Button-Action-BackgroundColor
        ButtonTitleForeground, //ForegroundColor-TitleBar-Button-Action-BackgroundColor
        HighlightBackground,
        HighlightForeground,
        DialogBorder,
        GroupSeparator,
        Separator,
        WindowBackground,
        WindowForeground,
        DisabledButtonBackground, //BackgroundColor-Action-Disabled-Button-BackgroundColor
        DisableButtonForeground, //ForegroundColor-Action-Disabled-Button-BackgroundColor
        CardDisabledCaption,
        CardMandatoryCaption,
        CardValidatedCaption,
        CardMandatoryCaptionLight,
        CardValidatedCaptionLight,
        FirstLine,
        DisabledFilterBackground,
        PageBackground, // like title caption in browser
        PageForeground, // like title caption in browser
        TitleToolbarBackground,
        TitleToolbarForeground
    }
}
