/*
 * Inventory target states A, B and AB_FLIP, coded 0 to 2.
 */
namespace RentaLix
{
	using Com.Zebra.Rfid.Api3;

	public enum InventoryState
	{
		INVENTORYSTATE_A = 0,
		INVENTORYSTATE_B = 1,
		INVENTORYSTATE_AB_FLIP = 2
	}
}
