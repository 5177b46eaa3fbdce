/*
 * Trigger events: press is 0 and release is 1, so default(TriggerType) is press.
 */
using Com.Zebra.Rfid.Api3;

namespace RentaLix
{
	public enum TriggerType
	{
		TRIGGERTYPE_PRESS = 0,
		TRIGGERTYPE_RELEASE = 1
		
	}
}
