/*
 * Lets a controller report whether it is an editor.
 */
namespace AldeLin.ViewModelController
{
    public interface IEditorContoller
    {
        bool IsEditor { get; }
    }
}
