/*
 * Exposes a read-only IsShiftEnterShortcutUsed flag for implementers to report.
 */
namespace AldeLin.Utils.Modal
{
	public interface IShiftEnterShortcutHandling
	{
		bool IsShiftEnterShortcutUsed { get; }
	}
}
