/*
 * A barcode extra action whose image switches between a focused and an unfocused path when
 * IsFocused changes, and each switch is recorded as an ExtraActions barcode-image change.
 */
using System.Collections.Generic;
using AldeLin.Style;

namespace AldeLin.Card
{
	public class ExtraActionItemBarcode: ExtraActionItem
	{
		private bool _IsFocused;
		private string _FocusedImageNameOrPath;
		private string _NotFocusedImageNameOrPath;

		public bool IsFocused
		{
			get { return _IsFocused; }
			set
			{
				if (_IsFocused == value)
					return;
				_IsFocused = value;
				SetImageNameOrPath();
        StorePropertyChange(CardItemRowProperty.ExtraActions, CardItemRowCollectionItemProperty.BarcodeImagePath);
			}
		}
		
		public ExtraActionItemBarcode(int rowIndex, int itemIndex, bool isFocused, string focusedImageNameOrPath, string notFocusedImageNameOrPath, Dictionary<int, List<CardItemRowPropertyChangeInfo>> changes)
			: base(rowIndex, itemIndex, ExtraActionItem.EXAC_ID_BARCODE, null, changes)
		{
			// The setter runs before the paths are stored, so the later call assigns the real
			// image. When isFocused is false the setter returns early; when it is true it also
			// records a change.
			IsFocused = isFocused;
			_FocusedImageNameOrPath = focusedImageNameOrPath;
			_NotFocusedImageNameOrPath = notFocusedImageNameOrPath;
			SetImageNameOrPath();
		}

		private void SetImageNameOrPath()
		{
			ImageNameOrPath = _IsFocused ? _FocusedImageNameOrPath : _NotFocusedImageNameOrPath;
		}
	}
}
