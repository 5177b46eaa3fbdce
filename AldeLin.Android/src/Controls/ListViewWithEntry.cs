using Xamarin.Forms;

namespace AldeLin.Controls
{
    /// <summary>
    /// A list whose rows hold entries (the filter criteria).
    /// </summary>
    public class ListViewWithEntry : ListView
    {
    }
}
