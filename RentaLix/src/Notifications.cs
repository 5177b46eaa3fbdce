/*
 * Notification kinds, each a distinct power of two from 2 to 16384, so several can be joined with
 * bitwise OR and tested by masking. For example, MASK_READ | MASK_TRIGGER is 288.
 */
using Com.Zebra.Rfid.Api3;

namespace RentaLix
{
	public enum Notifications
	{
		READER_APPEARANCE = 2,
		READER_DISAPPEARANCE = 4,
		SESSION_ESTABLISHMENT = 8,
		SESSION_TERMINATION = 16,
		MASK_READ = 32,
		MASK_STATUS = 64,
		MASK_PROXIMITY = 128,
		MASK_TRIGGER = 256,
		MASK_BATTERY = 512,
		MASK_STATUS_OPERENDSUMMARY = 1024,
		MASK_TEMPERATURE = 2048,
		MASK_POWER = 4096,
		MASK_DATABASE = 8192,
		MASK_RADIOERROR = 16384
	}
}
