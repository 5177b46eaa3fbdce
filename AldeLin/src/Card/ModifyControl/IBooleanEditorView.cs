/*
 * Boolean editor view with labelled, readable and writable check state.
 */
namespace AldeLin.Card.ModifyControl
{
    public interface IBooleanEditorView : IViewBase
    {
        void Init(bool isChecked, string text);

        bool IsChecked { get; set; }
    }
}
