/*
 * Orders font sizes from ExtraSmall (0) up to TripleLarge (7), one step apart.
 */
namespace AldeLin.Style
{
    public enum FontSize
    {
        ExtraSmall = 0,
        VerySmall = 1,
        Small = 2,
        Normal = 3,
        Large = 4,
        VeryLarge = 5,
        ExtraLarge = 6,
        TripleLarge = 7,
    }
}
