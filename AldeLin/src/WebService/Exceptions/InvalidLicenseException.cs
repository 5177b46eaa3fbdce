using System;
using AldeLin.Resources.Strings;

namespace AldeLin.WebService.Exceptions
{
	/// <summary>
	/// Exception that is thrown when the license is not valid.
	/// </summary>
	public class InvalidLicenseException : Exception
	{
        /// <summary>
        /// Set by callers to tell an expired licence apart from one still in its grace period.
        /// </summary>
        public bool IsGracePeriod { get; set; }

        /// <summary>
        /// Read once when the type is first used, so the default text keeps the language active at
        /// that time.
        /// </summary>
        private static string _DefaultErrorMessage = Strings.LICENSE_FAILED;

		public InvalidLicenseException() : base(_DefaultErrorMessage) { }

		public InvalidLicenseException(string message) : base(message) { }

		public InvalidLicenseException(string message, Exception innerException) : base(message, innerException) { }

		public InvalidLicenseException(Exception innerException) : base(_DefaultErrorMessage, innerException) { }
	}
}
