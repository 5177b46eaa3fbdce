/*
 * Subclasses Editor without adding any members or behavior of its own.
 */
using Xamarin.Forms;

namespace AldeLin.Controls
{
    public class SelectableLabel : Editor
    {
        public SelectableLabel() {
        }
    }
}
