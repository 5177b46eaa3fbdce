/*
 * Operating modes; OPMODE_ALL (3) equals OPMODE_MFI (1) ORed with OPMODE_BTLE (2).
 */
using Com.Zebra.Rfid.Api3;

namespace RentaLix
{
	public enum OpMode
	{
		OPMODE_MFI = 1,
		OPMODE_BTLE = 2,
		OPMODE_ALL = 3
	}
}
