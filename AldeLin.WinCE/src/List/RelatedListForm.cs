/*
 * A ListForm whose header is hidden from construction onward.
 */
namespace AldeLin.List
{
    public class RelatedListForm : ListForm
    {
        public RelatedListForm()
        {
            _Header.Visible = false;
        }
    }
}
