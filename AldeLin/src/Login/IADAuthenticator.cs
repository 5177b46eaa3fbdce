/*
 * Obtains or refreshes an O365 token, both returning an O365AuthResult.
 */
namespace AldeLin.Login
{
    public interface IADAuthenticator
    {
        O365AuthResult GetToken(string o365Email);
        O365AuthResult RefreshToken(string user);
    }
}
