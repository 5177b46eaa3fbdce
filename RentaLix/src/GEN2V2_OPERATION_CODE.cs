/*
 * Four Gen2v2 tag operations, coded consecutively from 0 to 3.
 */
using Com.Zebra.Rfid.Api3;

namespace RentaLix
{
	public enum GEN2V2_OPERATION_CODE
	{
		GEN2V2_OPERATION_AUTHENTICATE = 0,
		GEN2V2_OPERATION_CRYPTO = 1,
		GEN2V2_OPERATION_READBUFFER = 2,
		GEN2V2_OPERATION_UNTRACEBLE = 3
	}
}
