/*
 * Contract for getting an O365AuthResult by account, either a fresh token from an email address or
 * a refreshed one from a user.
 */
using AldeLin.Pages;
using AldeLin.Utils;
using AldeLin.Validation;
using AldeLin.ViewModelController;
using AldeLin.Resources;
using AldeLin.Network;
using Org.Json;
using Microsoft.Identity.Client;

namespace AldeLin.Login
{
	public interface IADAuthenticator
	{
		O365AuthResult GetToken(string o365Email);
		O365AuthResult RefreshToken(string user);
	}
}
