// Stand-in for the Java classes jcifs.dcerpc.msrpc.Msrpc* (JCIFS) behind Jcifs's bindings: MSRPC request messages (SAMR,
// LSARPC, NETDFS). A constructor keeps the request's arguments; nothing here sends a message (there is no DCE/RPC pipe),
// so a message holds no response and MsrpcDfsRootEnum has no entries.
using System;
using Java.Interop;

namespace Jcifs.Dcerpc.Msrpc
{
    internal sealed class RpcRequest
    {
        public RpcRequest(object[] arguments)
        {
            Arguments = arguments;
        }

        public object[] Arguments { get; }
    }

    internal abstract class MsrpcClass : JavaClass
    {
        protected MsrpcClass(string name, string constructorSignature)
            : base("jcifs/dcerpc/msrpc/" + name)
        {
            Constructor(constructorSignature, a => new RpcRequest(a));
        }
    }

    internal sealed class MsrpcSamrConnect2Class : MsrpcClass { public MsrpcSamrConnect2Class() : base("MsrpcSamrConnect2", "(Ljava/lang/String;ILjcifs/dcerpc/msrpc/SamrPolicyHandle;)V") { } }
    internal sealed class MsrpcSamrConnect4Class : MsrpcClass { public MsrpcSamrConnect4Class() : base("MsrpcSamrConnect4", "(Ljava/lang/String;ILjcifs/dcerpc/msrpc/SamrPolicyHandle;)V") { } }
    internal sealed class MsrpcLsarOpenPolicy2Class : MsrpcClass { public MsrpcLsarOpenPolicy2Class() : base("MsrpcLsarOpenPolicy2", "(Ljava/lang/String;ILjcifs/dcerpc/msrpc/LsaPolicyHandle;)V") { } }
    internal sealed class MsrpcQueryInformationPolicyClass : MsrpcClass { public MsrpcQueryInformationPolicyClass() : base("MsrpcQueryInformationPolicy", "(Ljcifs/dcerpc/msrpc/LsaPolicyHandle;SLjcifs/dcerpc/ndr/NdrObject;)V") { } }
    internal sealed class MsrpcLookupSidsClass : MsrpcClass { public MsrpcLookupSidsClass() : base("MsrpcLookupSids", "(Ljcifs/dcerpc/msrpc/LsaPolicyHandle;[Ljcifs/smb/SID;)V") { } }
    internal sealed class MsrpcGetMembersInAliasClass : MsrpcClass { public MsrpcGetMembersInAliasClass() : base("MsrpcGetMembersInAlias", "(Ljcifs/dcerpc/msrpc/SamrAliasHandle;Ljcifs/dcerpc/msrpc/lsarpc$LsarSidArray;)V") { } }
    internal sealed class MsrpcSamrOpenAliasClass : MsrpcClass { public MsrpcSamrOpenAliasClass() : base("MsrpcSamrOpenAlias", "(Ljcifs/dcerpc/msrpc/SamrDomainHandle;IILjcifs/dcerpc/msrpc/SamrAliasHandle;)V") { } }
    internal sealed class MsrpcEnumerateAliasesInDomainClass : MsrpcClass { public MsrpcEnumerateAliasesInDomainClass() : base("MsrpcEnumerateAliasesInDomain", "(Ljcifs/dcerpc/msrpc/SamrDomainHandle;ILjcifs/dcerpc/msrpc/samr$SamrSamArray;)V") { } }
    internal sealed class MsrpcSamrOpenDomainClass : MsrpcClass { public MsrpcSamrOpenDomainClass() : base("MsrpcSamrOpenDomain", "(Ljcifs/dcerpc/msrpc/SamrPolicyHandle;ILjcifs/dcerpc/rpc$sid_t;Ljcifs/dcerpc/msrpc/SamrDomainHandle;)V") { } }

    internal sealed class MsrpcDfsRootEnumClass : MsrpcClass
    {
        public MsrpcDfsRootEnumClass()
            : base("MsrpcDfsRootEnum", "(Ljava/lang/String;)V")
        {
            // Always empty here, because no request is sent. In JCIFS, getEntries builds its file
            // entries from the DFS roots in the server's response.
            Method("getEntries.()[Ljcifs/smb/FileEntry;", (self, a) => Array.Empty<object>());
        }
    }
}
