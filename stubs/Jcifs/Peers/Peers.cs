// Stand-in for the JCIFS binding peers that Jcifs derives from or takes as arguments (generated binding classes that are
// not in Jcifs): the managed peers of jcifs.dcerpc.*, jcifs.dcerpc.msrpc.* and jcifs.smb classes. None of their own
// members is called; they wrap a Java object from JavaVM like any peer.
using System;
using Android.Runtime;

namespace Jcifs.Dcerpc.Ndr
{
    /// <summary>
    /// JCIFS's NdrObject declares abstract encode(NdrBuffer) and decode(NdrBuffer) methods, which a
    /// binding would expose; this stub binds neither, so code here cannot encode or decode through
    /// it.
    /// </summary>
    [Register("jcifs/dcerpc/ndr/NdrObject", DoNotGenerateAcw = true)]
    public abstract class NdrObject : Java.Lang.Object
    {
        protected NdrObject(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Register("jcifs/dcerpc/ndr/NdrBuffer", DoNotGenerateAcw = true)]
    public class NdrBuffer : Java.Lang.Object
    {
        protected NdrBuffer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}

namespace Jcifs.Dcerpc
{
    [Register("jcifs/dcerpc/DcerpcMessage", DoNotGenerateAcw = true)]
    public abstract class DcerpcMessage : Ndr.NdrObject
    {
        protected DcerpcMessage(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Register("jcifs/dcerpc/rpc", DoNotGenerateAcw = true)]
    public class Rpc : Java.Lang.Object
    {
        protected Rpc(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        [Register("jcifs/dcerpc/rpc$sid_t", DoNotGenerateAcw = true)]
        public class Sid_t : Ndr.NdrObject
        {
            protected Sid_t(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        }

        [Register("jcifs/dcerpc/rpc$policy_handle", DoNotGenerateAcw = true)]
        public class Policy_handle : Ndr.NdrObject
        {
            protected Policy_handle(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        }
    }
}

namespace Jcifs.Dcerpc.Msrpc
{
    [Register("jcifs/dcerpc/msrpc/SamrPolicyHandle", DoNotGenerateAcw = true)]
    public class SamrPolicyHandle : Rpc.Policy_handle
    {
        protected SamrPolicyHandle(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Register("jcifs/dcerpc/msrpc/SamrDomainHandle", DoNotGenerateAcw = true)]
    public class SamrDomainHandle : Rpc.Policy_handle
    {
        protected SamrDomainHandle(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Register("jcifs/dcerpc/msrpc/SamrAliasHandle", DoNotGenerateAcw = true)]
    public class SamrAliasHandle : Rpc.Policy_handle
    {
        protected SamrAliasHandle(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Register("jcifs/dcerpc/msrpc/LsaPolicyHandle", DoNotGenerateAcw = true)]
    public class LsaPolicyHandle : Rpc.Policy_handle
    {
        protected LsaPolicyHandle(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Register("jcifs/dcerpc/msrpc/samr", DoNotGenerateAcw = true)]
    public class Samr : Java.Lang.Object
    {
        protected Samr(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        [Register("jcifs/dcerpc/msrpc/samr$SamrConnect2", DoNotGenerateAcw = true)]
        public class SamrConnect2 : DcerpcMessage
        {
            protected SamrConnect2(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        }

        [Register("jcifs/dcerpc/msrpc/samr$SamrConnect4", DoNotGenerateAcw = true)]
        public class SamrConnect4 : DcerpcMessage
        {
            protected SamrConnect4(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        }

        [Register("jcifs/dcerpc/msrpc/samr$SamrOpenDomain", DoNotGenerateAcw = true)]
        public class SamrOpenDomain : DcerpcMessage
        {
            protected SamrOpenDomain(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        }

        [Register("jcifs/dcerpc/msrpc/samr$SamrOpenAlias", DoNotGenerateAcw = true)]
        public class SamrOpenAlias : DcerpcMessage
        {
            protected SamrOpenAlias(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        }

        [Register("jcifs/dcerpc/msrpc/samr$SamrGetMembersInAlias", DoNotGenerateAcw = true)]
        public class SamrGetMembersInAlias : DcerpcMessage
        {
            protected SamrGetMembersInAlias(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        }

        [Register("jcifs/dcerpc/msrpc/samr$SamrEnumerateAliasesInDomain", DoNotGenerateAcw = true)]
        public class SamrEnumerateAliasesInDomain : DcerpcMessage
        {
            protected SamrEnumerateAliasesInDomain(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        }

        [Register("jcifs/dcerpc/msrpc/samr$SamrSamArray", DoNotGenerateAcw = true)]
        public class SamrSamArray : Ndr.NdrObject
        {
            protected SamrSamArray(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        }
    }

    [Register("jcifs/dcerpc/msrpc/lsarpc", DoNotGenerateAcw = true)]
    public class Lsarpc : Java.Lang.Object
    {
        protected Lsarpc(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        [Register("jcifs/dcerpc/msrpc/lsarpc$LsarOpenPolicy2", DoNotGenerateAcw = true)]
        public class LsarOpenPolicy2 : DcerpcMessage
        {
            protected LsarOpenPolicy2(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        }

        [Register("jcifs/dcerpc/msrpc/lsarpc$LsarQueryInformationPolicy", DoNotGenerateAcw = true)]
        public class LsarQueryInformationPolicy : DcerpcMessage
        {
            protected LsarQueryInformationPolicy(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        }

        [Register("jcifs/dcerpc/msrpc/lsarpc$LsarLookupSids", DoNotGenerateAcw = true)]
        public class LsarLookupSids : DcerpcMessage
        {
            protected LsarLookupSids(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        }

        [Register("jcifs/dcerpc/msrpc/lsarpc$LsarSidArray", DoNotGenerateAcw = true)]
        public class LsarSidArray : Ndr.NdrObject
        {
            protected LsarSidArray(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        }
    }

    [Register("jcifs/dcerpc/msrpc/netdfs", DoNotGenerateAcw = true)]
    public class Netdfs : Java.Lang.Object
    {
        protected Netdfs(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        [Register("jcifs/dcerpc/msrpc/netdfs$NetrDfsEnumEx", DoNotGenerateAcw = true)]
        public class NetrDfsEnumEx : DcerpcMessage
        {
            protected NetrDfsEnumEx(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        }
    }
}

namespace Jcifs.Smb
{
    /// <summary>
    /// JCIFS's SmbFile has public constructors that take a URL, which a binding would offer; this
    /// stub has only the handle constructor, so an SmbFile here can only wrap a Java reference that
    /// already exists.
    /// </summary>
    [Register("jcifs/smb/SmbFile", DoNotGenerateAcw = true)]
    public class SmbFile : Java.Lang.Object
    {
        protected SmbFile(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Register("jcifs/smb/SID", DoNotGenerateAcw = true)]
    public class SID : Jcifs.Dcerpc.Rpc.Sid_t
    {
        protected SID(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
