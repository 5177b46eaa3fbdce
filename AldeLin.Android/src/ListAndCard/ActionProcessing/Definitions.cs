/*
 * Result and mode codes for list and card actions. They cover whether an item was added and how,
 * what should follow a field action, what happened to a page, and which kind of workflow stage
 * change to apply.
 */
namespace AldeLin.ListAndCard.ActionProcessing
{
	public enum AddType
	{
		NotAdded,
		AddedNew,
		AddedExisting
	}

	public enum FieldControlResult
	{
		Nothing,
		Error,
		New,
		Next,
		Close,
		OpenNext,
		OpenReplaced,
		EditField,
		RefreshCurrent,
		MessageBox,
		CloseParent,
		CloseAndOpen
	}

	public enum ListItemAddResult
	{
		Added,
		NotAddedDelayedCreation,
		NotAddedDifferentPage
	}

	public enum PageModificationType
	{
		NotModified,
		Modified,
		Added,
		Closed
	}

	public enum StageManipulationType
	{
		Validate,
		ResetField,
		ResetStage,
		Reset,
		Finish,
		FinishStage
	}
}
