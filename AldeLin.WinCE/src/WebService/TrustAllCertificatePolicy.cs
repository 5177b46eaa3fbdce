/*
 * Accepts a server certificate only when the reported problem code is zero, rejecting every other
 * problem.
 */
namespace AldeLin.WebService
{
	using System.Net;
	using System.Security.Cryptography.X509Certificates;

	public class TrustAllCertificatePolicy : ICertificatePolicy
	{
		public TrustAllCertificatePolicy()
		{
		}

		public bool CheckValidationResult(ServicePoint sp, X509Certificate cert, WebRequest req, int problem)
		{
			return problem == 0;
		}
	}
}
