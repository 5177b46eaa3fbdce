/*
 * Picks RFID or barcode mode; without explicit values, RFID is 0 and BARCODE is 1.
 */
namespace RentaLix
{
	public enum DeviceMode
	{
		RFID,
		BARCODE
	}
}
