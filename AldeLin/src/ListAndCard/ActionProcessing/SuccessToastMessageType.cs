/*
 * Kinds of successful operation for which a toast message is chosen.
 */
namespace AldeLin.ListAndCard.ActionProcessing
{
    public enum SuccessToastMessageType
    {
        Update,
        Deletion,
        FunctionCall,
        BlobDeletion,
        BlobUpload
    }
}
