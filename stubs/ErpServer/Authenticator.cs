// Stand-in for the ERP server's web services: checks the credentials the client sends against the
// users in users.xml. Basic is offered on a 401 (every client stack answers it with the
// NetworkCredential it holds); an NTLM handshake the client starts is carried through
// (negotiate -> challenge -> authenticate, NTLMv1, NTLM2 session and NTLMv2 responses checked
// against the user's password), and config.xml's Offer attribute can offer NTLM as well. An O365 login's Bearer
// token (from the sign-in stand-in, stubs/SignIn) is accepted for the user its account names.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace ErpServer
{
    /// <summary>
    /// Decides for each HTTP request whether its Authorization header names a user of the data
    /// store, and otherwise hands back the WWW-Authenticate lines that the constructor built from
    /// the config's Offer list. Authenticate splits the header into scheme and token, then sends
    /// Bearer to a JWT check, Basic to a password compare, and NTLM or Negotiate through a two-step
    /// handshake. NTLM state is keyed by the client's remote endpoint. A negotiate message stores a
    /// fresh challenge, and the authenticate message removes it and is checked against it. Success
    /// records the user, so later requests on that endpoint need no header.
    /// </summary>
    public class Authenticator
    {
        private const uint NEGOTIATE_UNICODE = 0x00000001;
        private const uint REQUEST_TARGET = 0x00000004;
        private const uint NEGOTIATE_NTLM = 0x00000200;
        private const uint NEGOTIATE_ALWAYS_SIGN = 0x00008000;
        private const uint TARGET_TYPE_DOMAIN = 0x00010000;
        private const uint NEGOTIATE_EXTENDED_SESSIONSECURITY = 0x00080000;
        private const uint NEGOTIATE_TARGET_INFO = 0x00800000;
        private const uint NEGOTIATE_128 = 0x20000000;
        private const uint NEGOTIATE_56 = 0x80000000;
        private const string SERVER_DOMAIN = "ERP";
        private const string SERVER_NAME = "ERPSERVER";

        private readonly DataStore _Store;
        private readonly string _Challenge;
        private readonly ConcurrentDictionary<string, NtlmState> _NtlmByConnection = new ConcurrentDictionary<string, NtlmState>();

        private class NtlmState
        {
            public byte[] ServerChallenge;
            public uint Flags;
            public string User;
        }

        public Authenticator(DataStore store)
        {
            _Store = store;
            var offer = ((string)store.Config.Attribute("Offer") ?? "Basic").Split(',').Select(s => s.Trim()).ToList();
            var challenges = new List<string>();
            if (offer.Contains("NTLM", StringComparer.OrdinalIgnoreCase))
                challenges.Add("NTLM");
            if (offer.Contains("Basic", StringComparer.OrdinalIgnoreCase))
                challenges.Add(string.Format("Basic realm=\"{0}\"", store.Instance));
            _Challenge = string.Join("\n", challenges);
        }

        /// <summary>
        /// True with the user's name when the request is authenticated; otherwise challenge holds
        /// the WWW-Authenticate values of the 401 answer (one per line).
        /// </summary>
        public bool Authenticate(HttpListenerRequest request, out string user, out string challenge)
        {
            user = null;
            challenge = _Challenge;
            var connection = request.RemoteEndPoint.ToString();
            var header = request.Headers["Authorization"];

            if (string.IsNullOrEmpty(header))
            {
                // A connection that passed NTLM stays authenticated, as with the real server.
                NtlmState done;
                if (_NtlmByConnection.TryGetValue(connection, out done) && done.User != null)
                {
                    user = done.User;
                    return true;
                }
                return false;
            }

            int space = header.IndexOf(' ');
            var scheme = space < 0 ? header : header.Substring(0, space);
            var token = space < 0 ? string.Empty : header.Substring(space + 1).Trim();
            if (scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase))
                return AuthenticateBearer(token, out user);
            byte[] data;
            try
            {
                data = Convert.FromBase64String(token);
            }
            catch (FormatException)
            {
                return false;
            }

            if (scheme.Equals("Basic", StringComparison.OrdinalIgnoreCase))
            {
                var pair = Encoding.UTF8.GetString(data);
                int colon = pair.IndexOf(':');
                if (colon < 0)
                    return false;
                var name = pair.Substring(0, colon);
                var password = pair.Substring(colon + 1);
                lock (_Store.Lock)
                {
                    var found = _Store.FindUser(name);
                    if (found == null || (string)found.Attribute("Password") != password)
                        return false;
                }
                user = name;
                return true;
            }

            if ((scheme.Equals("NTLM", StringComparison.OrdinalIgnoreCase) || scheme.Equals("Negotiate", StringComparison.OrdinalIgnoreCase))
                && data.Length >= 12 && Encoding.ASCII.GetString(data, 0, 8) == "NTLMSSP\0")
            {
                uint type = BitConverter.ToUInt32(data, 8);
                if (type == 1)
                {
                    var state = new NtlmState { ServerChallenge = RandomNumberGenerator.GetBytes(8) };
                    uint clientFlags = data.Length >= 16 ? BitConverter.ToUInt32(data, 12) : 0;
                    state.Flags = NEGOTIATE_UNICODE | REQUEST_TARGET | NEGOTIATE_NTLM | NEGOTIATE_ALWAYS_SIGN | TARGET_TYPE_DOMAIN | NEGOTIATE_TARGET_INFO
                        | (clientFlags & (NEGOTIATE_EXTENDED_SESSIONSECURITY | NEGOTIATE_128 | NEGOTIATE_56));
                    _NtlmByConnection[connection] = state;
                    challenge = scheme + " " + Convert.ToBase64String(CreateType2(state));
                    return false;
                }
                if (type == 3)
                {
                    NtlmState state;
                    if (_NtlmByConnection.TryRemove(connection, out state) && state.ServerChallenge != null)
                    {
                        string name;
                        if (CheckType3(data, state, out name))
                        {
                            _NtlmByConnection[connection] = new NtlmState { User = name };
                            user = name;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// An O365 access token (a JWT of the sign-in stand-in, stubs/SignIn): accepted while it has not expired, for
        /// the user of users.xml that its account names (FindUser: the account's name before the '@').
        /// </summary>
        private bool AuthenticateBearer(string token, out string user)
        {
            user = null;
            var parts = token.Split('.');
            if (parts.Length < 2)
                return false;
            try
            {
                var payload = parts[1].Replace('-', '+').Replace('_', '/');
                var claims = System.Text.Json.JsonDocument.Parse(Convert.FromBase64String(payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '='))).RootElement;
                if (claims.GetProperty("exp").GetInt64() < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                    return false;
                lock (_Store.Lock)
                {
                    var found = _Store.FindUser(claims.GetProperty("preferred_username").GetString());
                    user = found == null ? null : (string)found.Attribute("Name");
                }
                return user != null;
            }
            catch (Exception ex) when (ex is FormatException || ex is System.Text.Json.JsonException || ex is KeyNotFoundException || ex is InvalidOperationException)
            {
                return false;
            }
        }

        private static byte[] CreateType2(NtlmState state)
        {
            var target = Encoding.Unicode.GetBytes(SERVER_DOMAIN);
            var info = new List<byte>();
            AddAvPair(info, 2, Encoding.Unicode.GetBytes(SERVER_DOMAIN));
            AddAvPair(info, 1, Encoding.Unicode.GetBytes(SERVER_NAME));
            AddAvPair(info, 0, new byte[0]);

            const int headerLength = 48;
            var message = new List<byte>();
            message.AddRange(Encoding.ASCII.GetBytes("NTLMSSP\0"));
            message.AddRange(BitConverter.GetBytes(2u));
            AddSecurityBuffer(message, target.Length, headerLength);
            message.AddRange(BitConverter.GetBytes(state.Flags));
            message.AddRange(state.ServerChallenge);
            message.AddRange(new byte[8]);
            AddSecurityBuffer(message, info.Count, headerLength + target.Length);
            message.AddRange(target);
            message.AddRange(info);
            return message.ToArray();
        }

        private static void AddAvPair(List<byte> info, ushort id, byte[] value)
        {
            info.AddRange(BitConverter.GetBytes(id));
            info.AddRange(BitConverter.GetBytes((ushort)value.Length));
            info.AddRange(value);
        }

        private static void AddSecurityBuffer(List<byte> message, int length, int offset)
        {
            message.AddRange(BitConverter.GetBytes((ushort)length));
            message.AddRange(BitConverter.GetBytes((ushort)length));
            message.AddRange(BitConverter.GetBytes((uint)offset));
        }

        private static byte[] ReadSecurityBuffer(byte[] data, int at)
        {
            int length = BitConverter.ToUInt16(data, at);
            int offset = (int)BitConverter.ToUInt32(data, at + 4);
            if (length == 0 || offset + length > data.Length)
                return new byte[0];
            return data.Skip(offset).Take(length).ToArray();
        }

        /// <summary>
        /// Checks the NT response of an authenticate message against the password users.xml holds
        /// for the user it names.
        /// </summary>
        private bool CheckType3(byte[] data, NtlmState state, out string name)
        {
            name = null;
            if (data.Length < 52)
                return false;
            var lm = ReadSecurityBuffer(data, 12);
            var nt = ReadSecurityBuffer(data, 20);
            uint flags = data.Length >= 64 ? BitConverter.ToUInt32(data, 60) : state.Flags;
            var encoding = (flags & NEGOTIATE_UNICODE) != 0 ? Encoding.Unicode : Encoding.ASCII;
            var domain = encoding.GetString(ReadSecurityBuffer(data, 28));
            name = encoding.GetString(ReadSecurityBuffer(data, 36));

            string password;
            lock (_Store.Lock)
            {
                var found = _Store.FindUser(name);
                if (found == null)
                    return false;
                password = (string)found.Attribute("Password") ?? string.Empty;
            }
            var ntHash = Md4(Encoding.Unicode.GetBytes(password));

            if (nt.Length > 24 || (nt.Length == 0 && lm.Length == 24))
            {
                // NTLMv2 (or LMv2 alone): HMAC-MD5 over the server challenge and the client's
                // blob (or 8-byte client challenge), keyed with the user's NTOWFv2.
                var response = nt.Length > 0 ? nt : lm;
                byte[] ntowf2;
                using (var hmac = new HMACMD5(ntHash))
                {
                    ntowf2 = hmac.ComputeHash(Encoding.Unicode.GetBytes(name.ToUpperInvariant() + domain));
                }
                using (var hmac2 = new HMACMD5(ntowf2))
                {
                    var proof = hmac2.ComputeHash(state.ServerChallenge.Concat(response.Skip(16)).ToArray());
                    return proof.SequenceEqual(response.Take(16));
                }
            }
            if (nt.Length == 24)
            {
                var challenge = state.ServerChallenge;
                if ((flags & NEGOTIATE_EXTENDED_SESSIONSECURITY) != 0 && lm.Length == 24)
                {
                    // NTLM2 session response: the challenge is mixed with the client's nonce.
                    challenge = MD5.HashData(state.ServerChallenge.Concat(lm.Take(8)).ToArray()).Take(8).ToArray();
                }
                return Desl(ntHash, challenge).SequenceEqual(nt);
            }
            return false;
        }

        private static byte[] Desl(byte[] key16, byte[] data)
        {
            var key21 = key16.Concat(new byte[5]).ToArray();
            var result = new List<byte>();
            for (int i = 0; i < 3; i++)
            {
                using (var des = DES.Create())
                {
                    des.Key = DesKey(key21, i * 7);
                    result.AddRange(des.EncryptEcb(data, PaddingMode.None));
                }
            }
            return result.ToArray();
        }

        private static byte[] DesKey(byte[] source, int offset)
        {
            var k = source.Skip(offset).Take(7).ToArray();
            var key = new byte[8];
            key[0] = k[0];
            key[1] = (byte)((k[0] << 7) | (k[1] >> 1));
            key[2] = (byte)((k[1] << 6) | (k[2] >> 2));
            key[3] = (byte)((k[2] << 5) | (k[3] >> 3));
            key[4] = (byte)((k[3] << 4) | (k[4] >> 4));
            key[5] = (byte)((k[4] << 3) | (k[5] >> 5));
            key[6] = (byte)((k[5] << 2) | (k[6] >> 6));
            key[7] = (byte)(k[6] << 1);
            for (int i = 0; i < 8; i++)
            {
                int bits = 0;
                for (int b = 1; b < 8; b++)
                    bits += (key[i] >> b) & 1;
                key[i] = (byte)((key[i] & 0xFE) | (bits % 2 == 0 ? 1 : 0));
            }
            return key;
        }

        /// <summary>
        /// MD4 (RFC 1320), which the NT password hash is made with.
        /// </summary>
        private static byte[] Md4(byte[] input)
        {
            var message = new List<byte>(input) { 0x80 };
            while (message.Count % 64 != 56)
                message.Add(0);
            message.AddRange(BitConverter.GetBytes((ulong)input.Length * 8));

            uint a = 0x67452301, b = 0xefcdab89, c = 0x98badcfe, d = 0x10325476;
            var x = new uint[16];
            for (int chunk = 0; chunk < message.Count; chunk += 64)
            {
                for (int i = 0; i < 16; i++)
                    x[i] = BitConverter.ToUInt32(message.GetRange(chunk + i * 4, 4).ToArray(), 0);
                uint aa = a, bb = b, cc = c, dd = d;
                int[] s1 = { 3, 7, 11, 19 }, s2 = { 3, 5, 9, 13 }, s3 = { 3, 9, 11, 15 };
                for (int i = 0; i < 16; i++)
                {
                    uint t = a + ((b & c) | (~b & d)) + x[i];
                    a = d; d = c; c = b; b = Rotl(t, s1[i % 4]);
                }
                for (int i = 0; i < 16; i++)
                {
                    int k = (i % 4) * 4 + i / 4;
                    uint t = a + ((b & c) | (b & d) | (c & d)) + x[k] + 0x5a827999;
                    a = d; d = c; c = b; b = Rotl(t, s2[i % 4]);
                }
                int[] order = { 0, 8, 4, 12, 2, 10, 6, 14, 1, 9, 5, 13, 3, 11, 7, 15 };
                for (int i = 0; i < 16; i++)
                {
                    uint t = a + (b ^ c ^ d) + x[order[i]] + 0x6ed9eba1;
                    a = d; d = c; c = b; b = Rotl(t, s3[i % 4]);
                }
                a += aa; b += bb; c += cc; d += dd;
            }
            return BitConverter.GetBytes(a).Concat(BitConverter.GetBytes(b)).Concat(BitConverter.GetBytes(c)).Concat(BitConverter.GetBytes(d)).ToArray();
        }

        private static uint Rotl(uint value, int shift)
        {
            return (value << shift) | (value >> (32 - shift));
        }
    }
}
