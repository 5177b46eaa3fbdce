/*
 * Exception type with no members of its own; each constructor passes its arguments straight to
 * System.Exception.
 */
using System;

namespace AldeLin.WebService.Exceptions
{
	public class AldeLinException : Exception
	{
		public AldeLinException () : base()
		{
		}

		public AldeLinException (string message) : base(message)
		{
		}

		/// <summary>
		/// Keeps the causing exception as InnerException.
		/// </summary>
		public AldeLinException (string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
