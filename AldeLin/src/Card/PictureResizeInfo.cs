/*
 * Carries an image for resizing: its source stream, original path, and target size and path.
 * PictureImportInfo adds the decoded bitmap and original dimensions, and derives the orientation
 * and the long and short sides from them.
 */
namespace AldeLin.Card
{
	public class PictureResizeInfo
	{
		public object ImageAsStream { get; protected set; }
        public string OriginalFilePath { get; set; }
        public int NewWidth { get; set; }
		public int NewHeight { get; set; }
		public string NewFilePath { get; set; }

		public PictureResizeInfo(object imageAsStream)
		{
			ImageAsStream = imageAsStream;
		}
	}

	public class PictureImportInfo : PictureResizeInfo
	{
		public object ImageAsBitmap { get; private set; }
		public int OriginalWidth { get; private set; }
		public int OriginalHeight { get; private set; }
		
		public PictureImportInfo(object imageAsStream, object imageAsBitmap, int originalWidth, int originalHeight, string originalFilePath) : base(imageAsStream)
		{
			ImageAsStream = imageAsStream;
			ImageAsBitmap = imageAsBitmap;
			OriginalWidth = originalWidth;
			OriginalHeight = originalHeight;
			OriginalFilePath = originalFilePath;
		}

		/// <summary>
		/// A square image is not landscape, so LongSize returns its height and ShortSize its width.
		/// For 1200x800, LongSize is 1200 and ShortSize is 800.
		/// </summary>
		public bool IsLandscape
		{
			get { return OriginalWidth > OriginalHeight; }
		}
		public int LongSize
		{
			get { return IsLandscape ? OriginalWidth : OriginalHeight; }
		}
		public int ShortSize
		{
			get { return IsLandscape ? OriginalHeight : OriginalWidth; }
		}
	}
}
