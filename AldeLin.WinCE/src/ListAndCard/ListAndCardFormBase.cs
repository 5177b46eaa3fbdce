using Resco.UIElements;

namespace AldeLin.ListAndCard
{
	/// <summary>
	/// The part of the list and card page base that the forms override: the header's menu button,
	/// which shows the page image, and the toolbar's visibility.
	/// </summary>
	public partial class ListAndCardFormBase
	{
		/// <summary>
		/// The header button that shows the page image; every list and card form returns its own.
		/// </summary>
		protected virtual UIButton ImageMenu
		{
			get { return null; }
		}

		/// <summary>
		/// The toolbar captions have one length on this platform.
		/// </summary>
		public void SetToolbarVisibility(bool visible, bool longerCaptionDisplayNeeded)
		{
			GetToolbar().Visible = visible;
		}

		/// <summary>
		/// The toolbar is always laid out with its page, so there is nothing to do when it shows.
		/// </summary>
		public void HandleToolbarShow()
		{
		}
	}
}
