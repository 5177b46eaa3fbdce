/*
 * Builds Base64 NTLM handshake messages with jCIFS: a Type 1 message from domain and workstation,
 * then a Type 3 reply from the server's Base64 Type 2 challenge and the credentials. The calls
 * share no state.
 */
using System;
using Jcifs.Ntlmssp;
using Jcifs.Util;

namespace AldeLin.WebService
{
    public class JCIFSEngine
    {
        private static int TYPE_1_FLAGS = -1610055676;

        public string GenerateType1Msg(String domain, String workstation)
        {
            var o = new Type1Message(TYPE_1_FLAGS, domain, workstation);
            return Base64.Encode(o.ToByteArray());
        }

        public string GenerateType3Msg(String username, String password, String domain, String workstation, String challenge)
        {
            Type2Message t2m;
            try
            {
                t2m = new Type2Message(Base64.Decode(challenge));
            }
            catch (Java.IO.IOException ex)
            {
                // Rewrapped with the original as cause so callers can tell that the challenge
                // parsing failed.
                throw new Java.IO.IOException("Error in type2 message", ex);
            }
            int type2Flags = t2m.Flags;
            // XOR with -1 inverts the mask, clearing bits 0x10000 and 0x20000 and keeping all
            // others; for example, 0x30205 becomes 0x00205.
            int type3Flags = type2Flags
               & (-1 ^ 0x30000);
            var t3m = new Type3Message(t2m, password, domain, username, workstation, type3Flags);
            return Base64.Encode(t3m.ToByteArray());
        }
    }
}
