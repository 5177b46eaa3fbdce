/*
 * SL flag states coded 0 to 2; SLFLAG_ASSERTED, value 0, is the default.
 */
using Com.Zebra.Rfid.Api3;

namespace RentaLix
{
	public enum SLFlag
	{
		SLFLAG_ASSERTED = 0,
		SLFLAG_DEASSERTED = 1,
		SLFLAG_ALL = 2
		
	}
}
