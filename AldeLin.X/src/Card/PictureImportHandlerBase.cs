using AldeLin.ViewModelController;
using System;
using System.Runtime.CompilerServices;

namespace AldeLin.Card
{
	/// <summary>
	/// Default implementation of the <see cref="IPictureImportHandler"/>.
	/// </summary>
	public class PictureImportHandlerBase : IPictureImportHandler
	{
		/// <inheritdoc />
		bool IPictureImportHandler.CanTakePicture => true;

		/// <inheritdoc />
		public bool IsDialogVisible { get; private set; } = false;

		/// <inheritdoc />
		public virtual void SavePictureToJpg(PictureResizeInfo info, bool useExternalStorage)
		{
		}

		/// <inheritdoc />
		public virtual void SelectPicture(Action<PictureImportInfo> pictureTakenDel, MNRect rect)
		{
		}

		/// <inheritdoc />
		public virtual void TakePicture(Action<PictureImportInfo> pictureTakenDel)
		{
		}
	}
}
