/*
 * Three batch settings; DISABLE is 0, so default(BatchMode) means disabled.
 */
using Com.Zebra.Rfid.Api3;

namespace RentaLix
{
	public enum BatchMode
	{
		DISABLE = 0,
		AUTO = 1,
		ENABLE = 2
	}
}
