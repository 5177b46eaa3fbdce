/*
 * Gen2 inventory sessions S0 to S3, each coded by its session number.
 */
using Com.Zebra.Rfid.Api3;

namespace RentaLix
{
	public enum Session
	{
		SESSION_S0 = 0,
		SESSION_S1 = 1,
		SESSION_S2 = 2,
		SESSION_S3 = 3
	}
}
