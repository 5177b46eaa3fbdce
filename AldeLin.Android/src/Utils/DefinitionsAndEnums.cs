/*
 * Shared small enums and the compression contract. Decompress works stream to stream using the
 * chosen CompressionMethod, while Compress works on folder paths and a zip file name.
 */
using System;
using AldeLin.Model;
using AldeLin.Validation;
using AldeLin.Navigation;
using AldeLin.Barcode;
using AldeLin.Restriction;
using AldeLin.Model.Configuration;
using AldeLin.Resources;
using AldeLin.ViewModelController;
using AldeLin.Model.Card;

namespace AldeLin.Utils
{
	/// <summary>
	/// NOT_SET is 0, so an unset AnswerStored value means not answered.
	/// </summary>
	public enum AnswerStored { NOT_SET, NO, YES }
	public enum CompressionMethod { GZip, Zip }
	public enum ColorArea { Normal, Background, Border, Dark, FirstLine, Title }

	public interface ICompressionHelper
	{
		void Decompress(System.IO.Stream inputStream, System.IO.Stream outputStream, CompressionMethod method);
		/// <summary>
		/// Unlike Decompress, this takes no CompressionMethod.
		/// </summary>
		void Compress(String srcFolderPath, String dstFolderPath, String zipFileName);
	}
}
