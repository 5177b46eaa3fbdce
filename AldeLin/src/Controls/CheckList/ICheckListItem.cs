/*
 * One check list row: read-only text plus settable id, checked state, index and image path.
 */
namespace AldeLin.Controls.CheckList
{
    public interface ICheckListItem
    {
        string Text { get; }

        string Id { get; set; }

        bool Checked { get; set; }

        int Index { get; set; }

        string SelectedImagePath { get; set; }
    }
}
