// Stand-in for the Java class jcifs.netbios.NbtAddress (JCIFS) behind Jcifs's NbtAddress binding: a NetBIOS name with its
// IP address. There is no NetBIOS name service here: a name is resolved on this machine only (an IPv4 address as
// text, "localhost" or this machine's name, at 127.0.0.1); the WINS server is the one JCIFS_NETBIOS_WINS names, if any.
using System;
using System.Net;
using System.Net.Sockets;
using Java.Interop;

namespace Jcifs.Netbios
{
    internal sealed class NbtAddressClass : JavaClass
    {
        const string NbtAddressSig = "Ljcifs/netbios/NbtAddress;";
        const string SmbServerName = "*SMBSERVER     ";
        const int FileServerType = 0x20;
        const int BNode = 0;

        sealed class Address
        {
            public string Name;
            public int NameType;
            public IPAddress IP;
            public string CalledName;
            public bool NameIsIP => IPAddress.TryParse(Name, out _);
        }

        public NbtAddressClass()
            : base("jcifs/netbios/NbtAddress")
        {
            StaticMethod("getByName.(Ljava/lang/String;)" + NbtAddressSig, a => GetByName((string)a[0], FileServerType));
            StaticMethod("getByName.(Ljava/lang/String;ILjava/lang/String;)" + NbtAddressSig, a => GetByName((string)a[0], (int)a[1]));
            StaticMethod("getByName.(Ljava/lang/String;ILjava/lang/String;Ljava/net/InetAddress;)" + NbtAddressSig, a => GetByName((string)a[0], (int)a[1]));
            StaticMethod("getAllByName.(Ljava/lang/String;ILjava/lang/String;Ljava/net/InetAddress;)[" + NbtAddressSig, a => new object[] { GetByName((string)a[0], (int)a[1]) });
            StaticMethod("getAllByAddress.(Ljava/lang/String;)[" + NbtAddressSig, a => AllByAddress(GetByName((string)a[0], FileServerType)));
            StaticMethod("getAllByAddress.(Ljava/lang/String;ILjava/lang/String;)[" + NbtAddressSig, a => AllByAddress(GetByName((string)a[0], (int)a[1])));
            StaticMethod("getAllByAddress.(" + NbtAddressSig + ")[" + NbtAddressSig, a => AllByAddress((Address)a[0]));
            StaticMethod("getLocalHost.()" + NbtAddressSig, a => new Address { Name = Dns.GetHostName().ToUpperInvariant(), NameType = FileServerType, IP = IPAddress.Loopback });
            StaticMethod("getWINSAddress.()Ljava/net/InetAddress;", a => Wins());
            StaticMethod("isWINS.(Ljava/net/InetAddress;)Z", a => a[0] != null && a[0].Equals(Wins()));

            Method("getHostAddress.()Ljava/lang/String;", (self, a) => ((Address)self).IP.ToString());
            Method("getHostName.()Ljava/lang/String;", (self, a) => ((Address)self).Name);
            Method("getInetAddress.()Ljava/net/InetAddress;", (self, a) => ((Address)self).IP);
            Method("getAddress.()[B", (self, a) => ((Address)self).IP.GetAddressBytes());
            Method("getMacAddress.()[B", (self, a) => new byte[6]);
            Method("getNameType.()I", (self, a) => ((Address)self).NameType);
            Method("getNodeType.()I", (self, a) => BNode);
            Method("isActive.()Z", (self, a) => true);
            Method("isBeingDeleted.()Z", (self, a) => false);
            Method("isGroupAddress.()Z", (self, a) => false);
            Method("isInConflict.()Z", (self, a) => false);
            Method("isPermanent.()Z", (self, a) => false);
            // The name to call a session with: the host's own name first (for an address given as text, the generic
            // server name), then the generic server name, then none.
            Method("firstCalledName.()Ljava/lang/String;", (self, a) =>
            {
                var address = (Address)self;
                return address.CalledName = address.NameIsIP ? SmbServerName : address.Name;
            });
            Method("nextCalledName.()Ljava/lang/String;", (self, a) =>
            {
                var address = (Address)self;
                return address.CalledName = address.CalledName == address.Name && !address.NameIsIP ? SmbServerName : null;
            });
        }

        static Address GetByName(string host, int type)
        {
            if (!string.IsNullOrEmpty(host))
            {
                if (IPAddress.TryParse(host, out IPAddress ip) && ip.AddressFamily == AddressFamily.InterNetwork)
                    return new Address { Name = host, NameType = type, IP = ip };
                if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || host.Equals(Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
                    return new Address { Name = host.ToUpperInvariant(), NameType = type, IP = IPAddress.Loopback };
            }
            throw new Java.Net.UnknownHostException(host);
        }

        /// <summary>The names registered at an address (a node status query): on this machine, its own name.</summary>
        static object[] AllByAddress(Address address)
        {
            if (!IPAddress.IsLoopback(address.IP))
                throw new Java.Net.UnknownHostException(address.IP.ToString());
            return new object[] { new Address { Name = Dns.GetHostName().ToUpperInvariant(), NameType = address.NameType, IP = address.IP } };
        }

        static IPAddress Wins()
        {
            string wins = Environment.GetEnvironmentVariable("JCIFS_NETBIOS_WINS");
            return string.IsNullOrEmpty(wins) ? null : IPAddress.Parse(wins);
        }
    }
}
