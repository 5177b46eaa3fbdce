/*
 * Three hopping settings; 0 is HOPPINGCONFIG_DEFAULT, so an unset value is neither enabled nor
 * disabled.
 */
namespace RentaLix
{
	public enum HoppingConfig
	{
		HOPPINGCONFIG_DEFAULT = 0,
		HOPPINGCONFIG_ENABLED = 1,
		HOPPINGCONFIG_DISABLED = 2
	}
}
