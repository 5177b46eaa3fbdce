/*
 * Handles keys for a message box with a checkbox. When shortcuts are enabled, the lock shortcut is
 * checked first, then the checkbox shortcut toggles IsChecked. Any other key goes to the base
 * controller.
 */
using AldeLin.Utils.Modal;
using AldeLin.Shortcut;
using AldeLin.ViewModelController;


namespace AldeLin.Utils
{
	public class MessageBoxController : ControllerWithViewBase
	{
		public MessageBoxWithCheckboxViewModel VM { get { return (MessageBoxWithCheckboxViewModel)View; } }

		public MessageBoxController(MessageBoxWithCheckboxViewModel vm) : base(vm)
		{
		}

		/// <summary>
		/// Returning true marks the key as handled.
		/// </summary>
		public override bool OnKeyUp(int key)
		{
			if (!ShortcutHelper.IsAnyShortcutEnabled)
				return false;

			if (ShortcutHelper.HandleLockShortcut(this, key))
				return true;

			if (ShortcutHelper.IsCheckBoxOnMessageBoxShortcut(key))
			{
				VM.IsChecked = !VM.IsChecked;
				return true;
			}
			return base.OnKeyUp(key);
		}
	}
}
