/*
 * Key event phases: KeyDown is 0, KeyUp 1 and KeyPress 2.
 */
namespace AldeLin.Common.ViewModelController
{
    public enum MNKeyEventType
	{
		KeyDown,
		KeyUp,
		KeyPress,
	}
}
