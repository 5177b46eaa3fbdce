/*
 * Kinds of status event, coded 0 to 7 with no gaps; STATUS_OPERATION_START, value 0, is the
 * default.
 */
using Com.Zebra.Rfid.Api3;

namespace RentaLix
{
	public enum EventStatus
	{
		STATUS_OPERATION_START = 0,
		STATUS_OPERATION_STOP = 1,
		STATUS_OPERATION_BATCHMODE = 2,
		STATUS_OPERATION_END_SUMMARY = 3,
		STATUS_TEMPERATURE = 4,
		STATUS_POWER = 5,
		STATUS_DATABASE = 6,
		STATUS_RADIOERROR = 7
	}
}
