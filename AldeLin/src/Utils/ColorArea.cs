/*
 * Names the areas a color can apply to, valued zero to five.
 */
namespace AldeLin.Utils
{
    public enum ColorArea
    {
        Normal = 0, // or Foreground
        Background = 1,
        Border = 2,
        Dark = 3,
        FirstLine = 4,
        Title = 5
    }
}
