/*
 * Defines the identifiers of a card row's extra actions, and an item that holds one action's id
 * and image and passes its row index, item index and changes dictionary to its base.
 */
using System.Collections.Generic;

namespace AldeLin.Card
{
	public class ExtraActionItem: CardItemRowCollectionPropertyItem
	{
		public const string EXAC_ID_BARCODE = "EXAC_ID_BARCODE";
		public const string EXAC_ID_IMAGE = "EXAC_ID_IMAGE";
		public const string EXAC_ID_SIGNATURE = "EXAC_ID_SIGNATURE";
		public const string EXAC_ID_PDF = "EXAC_ID_PDF";
		public const string EXAC_ID_EMAIL = "EXAC_ID_EMAIL";
		public const string EXAC_ID_PHONE = "EXAC_ID_PHONE";
		public const string EXAC_ID_HYPERLINK = "EXAC_ID_HYPERLINK";
		public const string EXAC_ID_MAP = "EXAC_ID_MAP";
		public string ImageNameOrPath { get; protected set; }
		public string Id { get; private set; }

		/// <summary>
		/// The image is assigned after the shorter constructor has set the id; that constructor
		/// alone leaves ImageNameOrPath null.
		/// </summary>
		public ExtraActionItem(int rowIndex, int itemIndex, string id, string imageNameOrPath,
			Dictionary<int, List<CardItemRowPropertyChangeInfo>> changes)
			: this(rowIndex, itemIndex, id, changes)
		{
			ImageNameOrPath = imageNameOrPath;
		}

		public ExtraActionItem(int rowIndex, int itemIndex, string id, Dictionary<int, List<CardItemRowPropertyChangeInfo>> changes)
			: base(rowIndex, itemIndex, changes)
		{
			Id = id;
		}
	}
}
