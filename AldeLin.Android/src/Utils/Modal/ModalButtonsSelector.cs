/*
 * Picks one of five button-layout templates for a modal from its view model's two rounded flags
 * and from which of its extra buttons are null.
 */
using Xamarin.Forms;

namespace AldeLin.Utils.Modal
{
	public class ModalButtonsSelector : DataTemplateSelector
	{
		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			if (item == null)
				return null;

			// A null item returns no template; any other item must be a ModalViewModel.
			var viewModel = (ModalViewModel) item;

			// The checks run in order, so a rounded flag wins over the button checks. Any non-null
			// Button2 falls through to the three-button template.
			if (viewModel.is1RoundedButton)
				return OneRoundedButtonTemplate;
			else if (viewModel.is2RoundedButtons)
				return TwoRoundedButtonsTemplate;
			else if (viewModel.Button2 == null && viewModel.Button3 == null)
				return OneTextButtonTemplate;
			else if (viewModel.Button2 == null)
				return TwoTextButtonsTemplate;
			else
				return ThreeTextButtonsTemplate;
		}

		public DataTemplate OneRoundedButtonTemplate { get; set; }
		public DataTemplate TwoRoundedButtonsTemplate { get; set; }
		public DataTemplate OneTextButtonTemplate { get; set; }
		public DataTemplate TwoTextButtonsTemplate { get; set; }
		public DataTemplate ThreeTextButtonsTemplate { get; set; }
	}
}
