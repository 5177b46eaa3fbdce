/*
 * Tag access operations, each with a fixed integer code. The codes are not contiguous, so convert
 * them by value and not by position.
 */
using Com.Zebra.Rfid.Api3;

namespace RentaLix
{
	public enum AccessOperation
	{
		ACCESSOPERATIONCODE_READ = 0,
		ACCESSOPERATIONCODE_WRITE = 1,
		ACCESSOPERATIONCODE_LOCK = 2,
		ACCESSOPERATIONCODE_KILL = 3,
		ACCESSOPERATIONCODE_BLOCK_WRITE = 4,
		ACCESSOPERATIONCODE_BLOCK_ERASE = 5,
		ACCESSOPERATIONCODE_RECOMMISSION = 6,
		ACCESSOPERATIONCODE_BLOCK_PERMALOCK = 7,
		ACCESSOPERATIONCODE_NXP_SET_EAS = 8,
		ACCESSOPERATIONCODE_NXP_READ_PROTECT = 9,
		ACCESSOPERATIONCODE_NXP_RESET_READ_PROTECT = 10,
		/// <summary>
		/// Codes 20 to 22 run opposite to their declaration order: IMPINJ_QT_WRITE is 20 and
		/// NXP_CHANGE_CONFIG is 22.
		/// </summary>
		ACCESSOPERATIONCODE_NXP_CHANGE_CONFIG = 22,
		ACCESSOPERATIONCODE_IMPINJ_QT_READ = 21,
		ACCESSOPERATIONCODE_IMPINJ_QT_WRITE = 20,
		/// <summary>
		/// NONE is 255, the largest value a byte holds.
		/// </summary>
		ACCESSOPERATIONCODE_NONE = 255
	}
}
