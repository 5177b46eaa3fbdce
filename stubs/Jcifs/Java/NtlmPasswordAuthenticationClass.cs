// Stand-in for the Java class jcifs.smb.NtlmPasswordAuthentication (JCIFS) behind Jcifs's binding: a domain, user name and
// password (or precomputed hashes for one challenge) and the NTLM hashes and responses of [MS-NLMP] 3.3 (Ntlm.cs).
using System;
using System.Linq;
using Java.Interop;
using Jcifs.Ntlmssp;

namespace Jcifs.Smb
{
    internal sealed class NtlmPasswordAuthenticationClass : JavaClass
    {
        sealed class Credentials
        {
            public string Domain = "", Username = "", Password = "";
            public byte[] Challenge, AnsiHash, UnicodeHash;

            /// <summary>Hashes given for one challenge are the answer to that challenge only.</summary>
            public byte[] Given(byte[] hash, byte[] challenge)
            {
                if (Challenge == null)
                    return null;
                if (!Challenge.SequenceEqual(challenge))
                    throw new InvalidOperationException("The hashes were given for another challenge");
                return hash;
            }

            public byte[] Unicode(byte[] challenge) => Given(UnicodeHash, challenge) ?? Ntlm.NtlmResponse(Ntlm.NTOWFv1(Password), challenge);

            public byte[] SessionKey() => Ntlm.Md4(Ntlm.NTOWFv1(Password));
        }

        public NtlmPasswordAuthenticationClass()
            : base("jcifs/smb/NtlmPasswordAuthentication")
        {
            Constructor("(Ljava/lang/String;)V", a => FromUserInfo((string)a[0]));
            Constructor("(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V", a => new Credentials { Domain = (string)a[0] ?? "", Username = (string)a[1] ?? "", Password = (string)a[2] ?? "" });
            Constructor("(Ljava/lang/String;Ljava/lang/String;[B[B[B)V", a => new Credentials { Domain = (string)a[0] ?? "", Username = (string)a[1] ?? "", Challenge = (byte[])a[2], AnsiHash = (byte[])a[3], UnicodeHash = (byte[])a[4] });
            StaticField("ANONYMOUS.Ljcifs/smb/NtlmPasswordAuthentication;", () => anonymous);

            Method("getDomain.()Ljava/lang/String;", (self, a) => ((Credentials)self).Domain);
            Method("getUsername.()Ljava/lang/String;", (self, a) => ((Credentials)self).Username);
            Method("getPassword.()Ljava/lang/String;", (self, a) => ((Credentials)self).Password);
            Method("getName.()Ljava/lang/String;", (self, a) =>
            {
                var c = (Credentials)self;
                return c.Domain.Length > 0 ? c.Domain + "\\" + c.Username : c.Username;
            });
            // This always gives the LM response. JCIFS chooses by its jcifs.smb.lmCompatibility
            // setting: the LM response at levels 0 to 1, the NTLM response at 2 and an LMv2
            // response at 3 to 5. Its getUnicodeHash likewise gives an empty array at 3 to 5.
            Method("getAnsiHash.([B)[B", (self, a) =>
            {
                var c = (Credentials)self;
                return c.Given(c.AnsiHash, (byte[])a[0]) ?? Ntlm.NtlmResponse(Ntlm.LMOWFv1(c.Password), (byte[])a[0]);
            });
            Method("getUnicodeHash.([B)[B", (self, a) => ((Credentials)self).Unicode((byte[])a[0]));
            Method("getUserSessionKey.([B)[B", (self, a) => ((Credentials)self).SessionKey());
            // The SMB signing key: the session key followed by the NTLM response to the challenge.
            Method("getSigningKey.([B)[B", (self, a) => Ntlm.Concat(((Credentials)self).SessionKey(), ((Credentials)self).Unicode((byte[])a[0])));

            StaticMethod("getPreNTLMResponse.(Ljava/lang/String;[B)[B", a => Ntlm.NtlmResponse(Ntlm.LMOWFv1((string)a[0]), (byte[])a[1]));
            StaticMethod("getNTLMResponse.(Ljava/lang/String;[B)[B", a => Ntlm.NtlmResponse(Ntlm.NTOWFv1((string)a[0]), (byte[])a[1]));
            StaticMethod("getNTLM2Response.([B[B[B)[B", a => Ntlm.Ntlm2SessionResponse((byte[])a[0], (byte[])a[1], (byte[])a[2]));
            StaticMethod("getLMv2Response.([B[B[B)[B", a => Ntlm.LMv2Response((byte[])a[0], (byte[])a[1], (byte[])a[2]));
            StaticMethod("getLMv2Response.(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;[B[B)[B", a =>
                Ntlm.LMv2Response(Ntlm.NTOWFv2((string)a[0], (string)a[1], (string)a[2]), (byte[])a[3], (byte[])a[4]));
            StaticMethod("getNTLMv2Response.([B[B[BJ[B)[B", a => Ntlm.NTLMv2Response((byte[])a[0], (byte[])a[1], (byte[])a[2], (long)a[3], (byte[])a[4]));
            StaticMethod("nTOWFv1.(Ljava/lang/String;)[B", a => Ntlm.NTOWFv1((string)a[0]));
            StaticMethod("nTOWFv2.(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)[B", a => Ntlm.NTOWFv2((string)a[0], (string)a[1], (string)a[2]));
        }

        static readonly Credentials anonymous = new Credentials();

        /// <summary>The user information of an smb:// URL: "domain;user:password", each part optional.</summary>
        static Credentials FromUserInfo(string userInfo)
        {
            // Parts are kept as written, and missing ones stay empty. JCIFS also decodes %xx
            // escapes in them and fills a missing domain, user or password from its configured
            // defaults.
            var c = new Credentials();
            string rest = userInfo ?? "";
            int semicolon = rest.IndexOf(';');
            if (semicolon >= 0)
            {
                c.Domain = rest.Substring(0, semicolon);
                rest = rest.Substring(semicolon + 1);
            }
            int colon = rest.IndexOf(':');
            c.Username = colon >= 0 ? rest.Substring(0, colon) : rest;
            c.Password = colon >= 0 ? rest.Substring(colon + 1) : "";
            return c;
        }
    }
}
