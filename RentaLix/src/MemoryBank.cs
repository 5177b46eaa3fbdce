/*
 * Tag memory banks numbered from 1. The later members count up implicitly, TID 2 through KILL 7,
 * so 0 matches no member.
 */
using Com.Zebra.Rfid.Api3;

namespace RentaLix
{
	public enum MemoryBank
	{
		MEMORYBANK_EPC = 1,
		MEMORYBANK_TID,
		MEMORYBANK_USER,
		MEMORYBANK_RESV,
		MEMORYBANK_NONE,
		MEMORYBANK_ACCESS,
		MEMORYBANK_KILL

	}
}
