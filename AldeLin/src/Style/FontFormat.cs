/*
 * Four font formats; BoldItalic's value 3 equals Bold (1) OR Italic (2).
 */
namespace AldeLin.Style
{
    public enum FontFormat
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }
}
