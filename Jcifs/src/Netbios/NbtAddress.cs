/*
 * Exposes the Java class jcifs.netbios.NbtAddress to .NET by forwarding each property and method
 * through JNI to the underlying Java object or class. Every call looks up its Java target in the
 * shared static _members table using a "name.signature" string. Arguments are passed as a
 * stackalloc'd JniArgumentValue array. The returned local reference is turned into a managed
 * string, array, bool, int or wrapper, and TransferLocalRef hands ownership of that reference to
 * the conversion. String arguments become Java strings before the call, and their local references
 * are deleted in finally blocks. Object arguments are passed by Handle, with IntPtr.Zero for null,
 * and are held with GC.KeepAlive until the call has returned. The nested CacheEntry type wraps a
 * Java inner class the same way but exposes no members of its own.
 */
using Android.Runtime;
using Java.Interop;
using Java.Lang;
using Java.Net;
using System;

namespace Jcifs.Netbios
{
    /// <summary>Managed View of Java object jcifs.netbios.NbtAddress.</summary>
    [global::Android.Runtime.Register("jcifs/netbios/NbtAddress", DoNotGenerateAcw = true)]
    public sealed class NbtAddress : global::Java.Lang.Object
    {
        /// <summary>B node</summary>
        /// <summary>Java field value.</summary>
        [global::Android.Runtime.Register("B_NODE")]
        public const int BNode = 0;

        /// <summary>H node (hybrid)</summary>
        /// <summary>Java field value.</summary>
        [global::Android.Runtime.Register("H_NODE")]
        public const int HNode = 3;

        /// <summary>Constant representing the master browser name "\1\2__MSBROWSE__\2".</summary>
        /// <summary>Java field value.</summary>
        [global::Android.Runtime.Register("MASTER_BROWSER_NAME")]
        public const string MasterBrowserName = "\u0001\u0002__MSBROWSE__\u0002";

        /// <summary>M node</summary>
        /// <summary>Java field value.</summary>
        [global::Android.Runtime.Register("M_NODE")]
        public const int MNode = 2;

        /// <summary>P node</summary>
        /// <summary>Java field value.</summary>
        [global::Android.Runtime.Register("P_NODE")]
        public const int PNode = 1;

        /// <summary>Constant representing the server name "*SMBSERVER     "</summary>
        /// <summary>Java field value.</summary>
        [global::Android.Runtime.Register("SMBSERVER_NAME")]
        public const string SmbserverName = "*SMBSERVER     ";

        /// <summary>
        /// Wraps the Java inner class NbtAddress$CacheEntry ("$" is the JNI spelling of a nested
        /// class). It carries only the peer plumbing, so instances can be received from Java and
        /// passed around but offer no managed operations here.
        /// </summary>
        [global::Android.Runtime.Register("jcifs/netbios/NbtAddress$CacheEntry", DoNotGenerateAcw = true)]
        public sealed class CacheEntry : global::Java.Lang.Object
        {
            /// <summary>
            /// Hides the base class_ref with "new" so that this type reports its own Java class
            /// handle, taken from the peer table, rather than java.lang.Object's.
            /// </summary>
            internal static new IntPtr class_ref
            {
                get
                {
                    // Reads the handle held by the JniPeerType in _members, so it depends on
                    // _members being initialised first.
                    return _members.JniPeerType.PeerReference.Handle;
                }
            }

            /// <summary>
            /// Points the runtime's member lookups at this type's own table instead of the one
            /// inherited from Java.Lang.Object.
            /// </summary>
            public override global::Java.Interop.JniPeerMembers JniPeerMembers
            {
                get
                {
                    // Returns the same static instance for every CacheEntry, so all wrappers share
                    // one lookup cache.
                    return _members;
                }
            }

            /// <summary>
            /// Together with ThresholdType, tells the binding runtime which Java class and managed
            /// type this wrapper stands for, so it can tell calls on this exact type apart from
            /// calls made through a subclass.
            /// </summary>
            protected override IntPtr ThresholdClass
            {
                get
                {
                    // Same class handle as class_ref.
                    return _members.JniPeerType.PeerReference.Handle;
                }
            }

            protected override global::System.Type ThresholdType
            {
                get
                {
                    // The managed type registered in _members, here typeof(NbtAddress.CacheEntry).
                    return _members.ManagedPeerType;
                }
            }

            /// <summary>
            /// Used by the runtime to wrap an existing Java reference; transfer decides whether the
            /// wrapper takes over the handle (TransferLocalRef, TransferGlobalRef) or leaves the
            /// caller's reference untouched (DoNotTransfer).
            /// </summary>
            internal CacheEntry(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            /// <summary>
            /// The JNI class name must match the Java class exactly, inner-class "$" included, or
            /// lookups through this table fail.
            /// </summary>
            internal static readonly JniPeerMembers _members = new XAPeerMembers("jcifs/netbios/NbtAddress$CacheEntry", typeof(NbtAddress.CacheEntry));
        }

            /// <summary>
            /// Same role as CacheEntry.class_ref, but for jcifs/netbios/NbtAddress.
            /// </summary>
            internal static new IntPtr class_ref
            {
                get
                {
                    // Resolved through _members, which is declared further down but is a static
                    // readonly field initialised before any instance member can run.
                    return _members.JniPeerType.PeerReference.Handle;
                }
            }

            /// <summary>
            /// Routes the Invoke calls below to NbtAddress's own table.
            /// </summary>
            public override global::Java.Interop.JniPeerMembers JniPeerMembers
            {
                get
                {
                    // One table is shared by all NbtAddress wrappers and by the static members.
                    return _members;
                }
            }

            /// <summary>
            /// Pairs with ThresholdType to identify the exact Java class and managed type this
            /// wrapper binds.
            /// </summary>
            protected override IntPtr ThresholdClass
            {
                get
                {
                    // Same handle as class_ref.
                    return _members.JniPeerType.PeerReference.Handle;
                }
            }

            protected override global::System.Type ThresholdType
            {
                get
                {
                    // Returns typeof(NbtAddress), as registered in _members.
                    return _members.ManagedPeerType;
                }
            }

            /// <summary>
            /// Internal, so managed code cannot create an NbtAddress directly; instances only come
            /// from wrapping references returned by the Java methods below, for example through
            /// GetObject or GetArray.
            /// </summary>
            internal NbtAddress(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            /// <summary>
            /// InstanceMethods dispatches on the Java object behind "this", while StaticMethods
            /// calls on the class with no receiver; both cache method IDs by the "name.signature"
            /// key.
            /// </summary>
            internal static readonly JniPeerMembers _members = new XAPeerMembers ("jcifs/netbios/NbtAddress", typeof (NbtAddress));
            

        // Metadata.xml XPath interface reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='getHostAddress' and count(parameter)=0]"
        public unsafe string HostAddress
        {
            // Calls getHostAddress on the Java object and converts the returned java.lang.String
            // into a managed string; TransferLocalRef lets GetString release the local reference
            // once it has read it.
            [Register("getHostAddress", "()Ljava/lang/String;", "GetGetHostAddressHandler")]
            get { return JNIEnv.GetString (_members.InstanceMethods.InvokeAbstractObjectMethod  ("getHostAddress.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef); }
        }

        // Metadata.xml XPath interface reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='getHostName' and count(parameter)=0]"
        public unsafe string HostName
        {
            // Same pattern as HostAddress, calling getHostName.
            [Register("getHostName", "()Ljava/lang/String;", "GetGetHostNameHandler")]
            get { return JNIEnv.GetString (_members.InstanceMethods.InvokeAbstractObjectMethod ("getHostName.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef); }
        }

        // Metadata.xml XPath interface reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='getInetAddress' and count(parameter)=0]"
        public unsafe InetAddress InetAddress
        {
            // The signature string ties this property to the Java getter returning
            // java.net.InetAddress; changing either half breaks the lookup.
            [Register("getInetAddress", "()Ljava/net/InetAddress;", "GetGetInetAddressHandler")]
            get
            {
                // GetObject hands back a managed InetAddress wrapper for the returned reference
                // and takes over its local reference.
                return Java.Lang.Object.GetObject<InetAddress> (_members.InstanceMethods.InvokeAbstractObjectMethod ("getInetAddress.()Ljava/net/InetAddress;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
            }
        }

        // Metadata.xml XPath interface reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='isActive' and count(parameter)=0]"
        public unsafe bool IsActive
        {
            // A boolean comes back as a primitive, so there is no reference to release; null is
            // passed because the Java method has no parameters.
            [Register("isActive", "()Z", "GetIsActiveHandler")]
            get { return _members.InstanceMethods.InvokeAbstractBooleanMethod ("isActive.()Z", this, null); }
        }

        // Metadata.xml XPath interface reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='isBeingDeleted' and count(parameter)=0]"
        public unsafe bool IsBeingDeleted
        {
            // Same primitive-boolean pattern as IsActive, for isBeingDeleted.
            [Register("isBeingDeleted", "()Z", "GetIsBeingDeletedHandler")]
            get { return _members.InstanceMethods.InvokeAbstractBooleanMethod ("isBeingDeleted.()Z", this, null); }
        }

        // Metadata.xml XPath interface reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='isGroupAddress' and count(parameter)=0]"
        public unsafe bool IsGroupAddress
        {
            // Same pattern, for isGroupAddress.
            [Register("isGroupAddress", "()Z", "GetIsGroupAddressHandler")]
            get { return _members.InstanceMethods.InvokeAbstractBooleanMethod ("isGroupAddress.()Z", this, null); }
        }

        // Metadata.xml XPath interface reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='isInConflict' and count(parameter)=0]"
        public unsafe bool IsInConflict
        {
            // Same pattern, for isInConflict.
            [Register("isInConflict", "()Z", "GetIsInConflictHandler")]
            get { return _members.InstanceMethods.InvokeAbstractBooleanMethod ("isInConflict.()Z", this, null); }
        }

        // Metadata.xml XPath interface reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='isPermanent' and count(parameter)=0]"
        public unsafe bool IsPermanent
        {
            // Same pattern, for isPermanent.
            [Register("isPermanent", "()Z", "GetIsPermanentHandler")]
            get { return _members.InstanceMethods.InvokeAbstractBooleanMethod ("isPermanent.()Z", this, null); }
        }

        // Metadata.xml XPath interface reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='getLocalHost' and count(parameter)=0]"
        public static unsafe NbtAddress LocalHost
        {
            // A static property: it binds getLocalHost on the class itself, not on an instance.
            [Register("getLocalHost", "()Ljcifs/netbios/NbtAddress;", "GetGetLocalHostHandler")]
            get
            {
                // StaticMethods needs no receiver; the result is wrapped as an NbtAddress through
                // GetObject with TransferLocalRef.
                return Java.Lang.Object.GetObject<Jcifs.Netbios.NbtAddress> (_members.StaticMethods.InvokeObjectMethod ("getLocalHost.()Ljcifs/netbios/NbtAddress;", null).Handle, JniHandleOwnership.TransferLocalRef);
            }
        }

        // Metadata.xml XPath interface reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='getNameType' and count(parameter)=0]"
        public unsafe int NameType
        {
            // Returns the Java int unchanged; no conversion or cleanup is needed.
            [Register("getNameType", "()I", "GetGetNameTypeHandler")]
            get { return _members.InstanceMethods.InvokeAbstractInt32Method ("getNameType.()I", this, null); }
        }

        // Metadata.xml XPath interface reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='getNodeType' and count(parameter)=0]"
        public unsafe int NodeType
        {
            // Same as NameType, for getNodeType.
            [Register("getNodeType", "()I", "GetGetNodeTypeHandler")]
            get { return _members.InstanceMethods.InvokeAbstractInt32Method ("getNodeType.()I", this, null); }
        }

        // Metadata.xml XPath interface reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='getWINSAddress' and count(parameter)=0]"
        public static unsafe InetAddress WINSAddress
        {
            // Static, like LocalHost, so it is read from the class rather than from any
            // NbtAddress.
            [Register("getWINSAddress", "()Ljava/net/InetAddress;", "GetGetWINSAddressHandler")]
            get
            {
                // Wraps the static call's returned reference as a managed InetAddress.
                return Java.Lang.Object.GetObject<Java.Net.InetAddress> (_members.StaticMethods.InvokeObjectMethod ("getWINSAddress.()Ljava/net/InetAddress;", null).Handle, JniHandleOwnership.TransferLocalRef);
            }
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='firstCalledName' and count(parameter)=0]"
        [Register("firstCalledName", "()Ljava/lang/String;", "")]
        public unsafe string FirstCalledName()
        {
            // Calls firstCalledName on the Java object and returns the string it gives back;
            // NextCalledName is the companion call on the same object.
            return JNIEnv.GetString(_members.InstanceMethods.InvokeAbstractObjectMethod("firstCalledName.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='getAddress' and count(parameter)=0]"
        [Register("getAddress", "()[B", "")]
        public unsafe byte[] GetAddress()
        {
            // GetArray reads the returned Java byte[] into a managed byte[]; the cast matches the
            // element type passed as typeof(byte).
            return (byte[])JNIEnv.GetArray(_members.InstanceMethods.InvokeAbstractObjectMethod("getAddress.()[B", this, null).Handle, JniHandleOwnership.TransferLocalRef, typeof(byte));
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='getAllByAddress' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
        [Register("getAllByAddress", "(Ljava/lang/String;)[Ljcifs/netbios/NbtAddress;", "")]
        public static unsafe global::Jcifs.Netbios.NbtAddress[] GetAllByAddress(string host)
        {
            // Creates a Java string local reference that this method owns; it must be deleted
            // whatever happens, hence the try/finally.
            IntPtr native_host = JNIEnv.NewString (host);
            try {
                // One slot for the single argument; stackalloc memory lives only until the method
                // returns, which is why the method is unsafe.
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_host);
                // The overload is chosen by the full signature, so this key selects the one-String
                // getAllByAddress.
                var __rm = _members.StaticMethods.InvokeObjectMethod ("getAllByAddress.(Ljava/lang/String;)[Ljcifs/netbios/NbtAddress;", __args);
                // Each element of the Java array is wrapped as a managed NbtAddress, and the
                // array's local reference is released by the transfer.
                return (global::Jcifs.Netbios.NbtAddress[])JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Jcifs.Netbios.NbtAddress));
            } finally {
                // Runs after both success and a Java exception, so the string reference is not
                // left in the local-reference table.
                JNIEnv.DeleteLocalRef (native_host);
            }
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='getAllByAddress' and count(parameter)=3 and parameter[1][@type='java.lang.String'] and parameter[2][@type='int'] and parameter[3][@type='java.lang.String']]"
        [Register("getAllByAddress", "(Ljava/lang/String;ILjava/lang/String;)[Ljcifs/netbios/NbtAddress;", "")]
        public static unsafe global::Jcifs.Netbios.NbtAddress[] GetAllByAddress(string host, int type, string scope)
        {
            // Two Java strings are created before the try; if the second NewString throws, the
            // first is not covered by the finally.
            IntPtr native_host = JNIEnv.NewString (host);
            IntPtr native_scope = JNIEnv.NewString (scope);
            try {
                // Argument order must follow the signature: host, then the int type, then scope.
                JniArgumentValue* __args = stackalloc JniArgumentValue [3];
                __args [0] = new JniArgumentValue (native_host);
                // The int is passed by value and needs no cleanup.
                __args [1] = new JniArgumentValue (type);
                __args [2] = new JniArgumentValue (native_scope);
                // Selects the (String, int, String) overload by its signature.
                var __rm = _members.StaticMethods.InvokeObjectMethod ("getAllByAddress.(Ljava/lang/String;ILjava/lang/String;)[Ljcifs/netbios/NbtAddress;", __args);
                return (global::Jcifs.Netbios.NbtAddress[])JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Jcifs.Netbios.NbtAddress));
            } finally {
                // Both string references are released, in the order they were created.
                JNIEnv.DeleteLocalRef (native_host);
                JNIEnv.DeleteLocalRef (native_scope);
            }
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='getAllByAddress' and count(parameter)=1 and parameter[1][@type='jcifs.netbios.NbtAddress']]"
        [Register("getAllByAddress", "(Ljcifs/netbios/NbtAddress;)[Ljcifs/netbios/NbtAddress;", "")]
        public static unsafe global::Jcifs.Netbios.NbtAddress[] GetAllByAddress(global::Jcifs.Netbios.NbtAddress addr)
        {
            // No strings are created, so there is nothing to free and no try/finally is needed.
            JniArgumentValue* __args = stackalloc JniArgumentValue [1];
            // A null addr is passed to Java as a null reference (IntPtr.Zero) rather than failing
            // here.
            __args [0] = new JniArgumentValue (addr == null ? IntPtr.Zero : ((global::Java.Lang.Object) addr).Handle);
            var __rm = _members.StaticMethods.InvokeObjectMethod ("getAllByAddress.(Ljcifs/netbios/NbtAddress;)[Ljcifs/netbios/NbtAddress;", __args);
            // Wraps the returned Java array as managed NbtAddress objects.
            var __result = (global::Jcifs.Netbios.NbtAddress[])JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Jcifs.Netbios.NbtAddress));
            // Keeps addr reachable until the Java call has finished, so its handle cannot be
            // released by collection of the wrapper mid-call.
            GC.KeepAlive (addr);
            return __result;
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='getAllByName' and count(parameter)=4 and parameter[1][@type='java.lang.String'] and parameter[2][@type='int'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='java.net.InetAddress']]"
        [Register("getAllByName", "(Ljava/lang/String;ILjava/lang/String;Ljava/net/InetAddress;)[Ljcifs/netbios/NbtAddress;", "")]
        public static unsafe global::Jcifs.Netbios.NbtAddress[] GetAllByName(string host, int type, string scope, global::Java.Net.InetAddress svr)
        {
            // host and scope become Java strings owned by this method and are freed in the
            // finally.
            IntPtr native_host = JNIEnv.NewString (host);
            IntPtr native_scope = JNIEnv.NewString (scope);
            try {
                // Four slots, in signature order: host, type, scope, svr.
                JniArgumentValue* __args = stackalloc JniArgumentValue [4];
                __args [0] = new JniArgumentValue (native_host);
                __args [1] = new JniArgumentValue (type);
                __args [2] = new JniArgumentValue (native_scope);
                // svr may be null, which passes a Java null.
                __args [3] = new JniArgumentValue (svr == null ? IntPtr.Zero : ((global::Java.Lang.Object) svr).Handle);
                // Selects the four-parameter getAllByName by its exact signature.
                var __rm = _members.StaticMethods.InvokeObjectMethod ("getAllByName.(Ljava/lang/String;ILjava/lang/String;Ljava/net/InetAddress;)[Ljcifs/netbios/NbtAddress;", __args);
                var __result = (global::Jcifs.Netbios.NbtAddress[])JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Jcifs.Netbios.NbtAddress));
                return __result;
            } finally {
                // Placed in finally so that svr stays reachable until after the call, whether it
                // returns or throws.
                global::System.GC.KeepAlive (svr);
                JNIEnv.DeleteLocalRef (native_host);
                JNIEnv.DeleteLocalRef (native_scope);
            }
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='getByName' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
        [Register("getByName", "(Ljava/lang/String;)Ljcifs/netbios/NbtAddress;", "")]
        public static unsafe global::Jcifs.Netbios.NbtAddress GetByName(string host)
        {
            // Single-string lookup; its host reference is freed in the finally.
            IntPtr native_host = JNIEnv.NewString (host);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_host);
                // getByName returns one object, so GetObject is used instead of GetArray.
                var __rm = _members.StaticMethods.InvokeObjectMethod ("getByName.(Ljava/lang/String;)Ljcifs/netbios/NbtAddress;", __args);
                // Wraps the returned reference as an NbtAddress.
                return Java.Lang.Object.GetObject<global::Jcifs.Netbios.NbtAddress> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
                // Releases the host string even when getByName throws.
                JNIEnv.DeleteLocalRef (native_host);
            }
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='getByName' and count(parameter)=3 and parameter[1][@type='java.lang.String'] and parameter[2][@type='int'] and parameter[3][@type='java.lang.String']]"
        [Register("getByName", "(Ljava/lang/String;ILjava/lang/String;)Ljcifs/netbios/NbtAddress;", "")]
        public static unsafe global::Jcifs.Netbios.NbtAddress GetByName(string host, int type, string scope)
        {
            // Same resource pattern as GetAllByAddress(host, type, scope), but it returns a single
            // NbtAddress.
            IntPtr native_host = JNIEnv.NewString (host);
            IntPtr native_scope = JNIEnv.NewString (scope);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [3];
                __args [0] = new JniArgumentValue (native_host);
                __args [1] = new JniArgumentValue (type);
                __args [2] = new JniArgumentValue (native_scope);
                // Selects the (String, int, String) getByName overload.
                var __rm = _members.StaticMethods.InvokeObjectMethod ("getByName.(Ljava/lang/String;ILjava/lang/String;)Ljcifs/netbios/NbtAddress;", __args);
                return Java.Lang.Object.GetObject<global::Jcifs.Netbios.NbtAddress> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
                // Frees both string references whether or not the call throws.
                JNIEnv.DeleteLocalRef (native_host);
                JNIEnv.DeleteLocalRef (native_scope);
            }
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='getByName' and count(parameter)=4 and parameter[1][@type='java.lang.String'] and parameter[2][@type='int'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='java.net.InetAddress']]"
        [Register("getByName", "(Ljava/lang/String;ILjava/lang/String;Ljava/net/InetAddress;)Ljcifs/netbios/NbtAddress;", "")]
        public static unsafe global::Jcifs.Netbios.NbtAddress GetByName(string host, int type, string scope, global::Java.Net.InetAddress svr)
        {
            // host and scope are owned here and freed in the finally; svr is only borrowed by
            // Handle.
            IntPtr native_host = JNIEnv.NewString (host);
            IntPtr native_scope = JNIEnv.NewString (scope);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [4];
                __args [0] = new JniArgumentValue (native_host);
                __args [1] = new JniArgumentValue (type);
                __args [2] = new JniArgumentValue (native_scope);
                // A null svr becomes a Java null argument.
                __args [3] = new JniArgumentValue (svr == null ? IntPtr.Zero : ((global::Java.Lang.Object) svr).Handle);
                var __rm = _members.StaticMethods.InvokeObjectMethod ("getByName.(Ljava/lang/String;ILjava/lang/String;Ljava/net/InetAddress;)Ljcifs/netbios/NbtAddress;", __args);
                // Wraps the single returned reference as an NbtAddress.
                var __result = Java.Lang.Object.GetObject<global::Jcifs.Netbios.NbtAddress> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
                return __result;
            } finally {
                // Keeps svr alive through the call before the string references are released.
                global::System.GC.KeepAlive (svr);
                JNIEnv.DeleteLocalRef (native_host);
                JNIEnv.DeleteLocalRef (native_scope);
            }
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='getMacAddress' and count(parameter)=0]"
        [Register("getMacAddress", "()[B", "")]
        public unsafe byte[] GetMacAddress()
        {
            // Same array conversion as GetAddress, applied to the result of getMacAddress.
            return (byte[])JNIEnv.GetArray(_members.InstanceMethods.InvokeAbstractObjectMethod("getMacAddress.()[B", this, null).Handle, JniHandleOwnership.TransferLocalRef, typeof(byte));
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='isWINS' and count(parameter)=1 and parameter[1][@type='java.net.InetAddress']]"
        [Register("isWINS", "(Ljava/net/InetAddress;)Z", "")]
        public static unsafe bool IsWINS(global::Java.Net.InetAddress svr)
        {
            // One argument slot, for the InetAddress.
            JniArgumentValue* __args = stackalloc JniArgumentValue [1];
            // Passes svr's handle, or a Java null when svr is null.
            __args [0] = new JniArgumentValue (svr == null ? IntPtr.Zero : ((global::Java.Lang.Object) svr).Handle);
            // The boolean comes back directly as a primitive, with no reference to free.
            var __rm = _members.StaticMethods.InvokeBooleanMethod ("isWINS.(Ljava/net/InetAddress;)Z", __args);
            // Keeps svr reachable until the static call has returned.
            GC.KeepAlive (svr);
            return __rm;
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='jcifs.netbios']/class[@name='NbtAddress']/method[@name='nextCalledName' and count(parameter)=0]"
        [Register("nextCalledName", "()Ljava/lang/String;", "")]
        public unsafe string NextCalledName()
        {
            // Calls nextCalledName on the Java object and converts the returned string; like
            // FirstCalledName, it releases the local reference through TransferLocalRef.
            return JNIEnv.GetString(_members.InstanceMethods.InvokeAbstractObjectMethod("nextCalledName.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
        }
    }
}
