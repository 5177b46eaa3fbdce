/*
 * Signature capture view: Init takes a clear-image path, and SaveSignature saves to a path with a
 * callback.
 */
namespace AldeLin.Card.Signature
{
    public interface ISignatureView : IViewBase
    {
        void Init(string clearImagePath);
        void SaveSignature(string path, System.Action savedCallback);

        void OnReShow();
    }
}
