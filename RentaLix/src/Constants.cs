/*
 * Shared constants; Reader compares each engine result string with STATUS_SUCCESS and throws that
 * string as the exception message otherwise.
 */
namespace RentaLix
{
    public class Constants
    {
        public const string STATUS_SUCCESS = "Success";

        public const string STATUS_FAILURE = "Failure";

        public const bool ENABLED = true;

        public const bool DISABLED = false;

        public const int TAG_FIELD_COUNT_MAX = 7;

        public const bool IS_HOPPING_ON_DEFAULT = true;
    }
}
