namespace AldeLin.WebService.Caller
{
    /// <summary>
    /// The Windows (NTLM) credential of the login configuration, handed to the platform's HTTP
    /// caller for the SOAP calls.
    /// </summary>
    public class NTLMCredential
    {
        public NTLMCredential(string userName, string password, string domain)
        {
            UserName = userName;
            Password = password;
            Domain = domain;
        }

        public string UserName { get; private set; }
        public string Password { get; private set; }
        public string Domain { get; private set; }
    }
}
