/*
 * A borderless, auto-resizing list cell that picks one of two images from its data value; Clone
 * uses the copy constructor, so copies keep the same image pair.
 */
using System.Drawing;
using Resco.Controls.AdvancedList;

namespace AldeLin.List
{
	public class CheckCell : ImageCell
	{
		private Image _SelectedImage;
		private Image _NotSelectedImage;

		public CheckCell(Image selectedImage, Image notSelectedImage, Color backColor)
		{
			Border = BorderType.None;
			BackColor = backColor;
			AutoResize = true;
			this._SelectedImage = selectedImage;
			this._NotSelectedImage = notSelectedImage;
		}

		public CheckCell(CheckCell cell) : base(cell)
		{
			// Copies reference the same Image objects as the source.
			this._SelectedImage = cell._SelectedImage;
			this._NotSelectedImage = cell._NotSelectedImage;
		}

		public override Cell Clone()
		{
			return new CheckCell(this);
		}

		protected override Image GetImage(object data)
		{
			// Only a boxed true selects the first image; false, null or any non-bool value shows
			// the other.
			if (data is bool && (bool)data)
				return _SelectedImage;
			else
				return _NotSelectedImage;
		}
		
		public override BorderType Border
		{
			get
			{
				// We want this to be always set to none
				return BorderType.None;
			}
			set
			{
				// Ignore any attempt to set border
			}
		}
	}
}
