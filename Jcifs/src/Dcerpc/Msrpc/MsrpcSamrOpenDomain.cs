/*
 * Wraps a Java class built from a policy handle, an access integer, a sid_t object and a domain
 * handle. The constructor passes the three objects by Java handle, with null becoming Java null,
 * and passes the integer by value.
 */
using Android.Runtime;
using Java.Interop;
using Java.Lang;
using System;

namespace Jcifs.Dcerpc.Msrpc {
	[global::Android.Runtime.Register ("jcifs/dcerpc/msrpc/MsrpcSamrOpenDomain", DoNotGenerateAcw=true)]
	public class MsrpcSamrOpenDomain : global::Jcifs.Dcerpc.Msrpc.Samr.SamrOpenDomain {
		internal new static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		protected MsrpcSamrOpenDomain (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// The $ in rpc$sid_t names a nested Java class, which appears here as
		/// Jcifs.Dcerpc.Rpc.Sid_t.
		/// </summary>
		[global::Android.Runtime.Register (".ctor", "(Ljcifs/dcerpc/msrpc/SamrPolicyHandle;ILjcifs/dcerpc/rpc$sid_t;Ljcifs/dcerpc/msrpc/SamrDomainHandle;)V", "")]
		public unsafe MsrpcSamrOpenDomain (global::Jcifs.Dcerpc.Msrpc.SamrPolicyHandle handle, int access, global::Jcifs.Dcerpc.Rpc.Sid_t sid, global::Jcifs.Dcerpc.Msrpc.SamrDomainHandle domainHandle)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			JniArgumentValue* __args = stackalloc JniArgumentValue [4];
			__args [0] = new JniArgumentValue (handle == null ? IntPtr.Zero : ((global::Java.Lang.Object) handle).Handle);
			__args [1] = new JniArgumentValue (access);
			__args [2] = new JniArgumentValue (sid == null ? IntPtr.Zero : ((global::Java.Lang.Object) sid).Handle);
			__args [3] = new JniArgumentValue (domainHandle == null ? IntPtr.Zero : ((global::Java.Lang.Object) domainHandle).Handle);
			var __r = _members.InstanceMethods.StartCreateInstance ("(Ljcifs/dcerpc/msrpc/SamrPolicyHandle;ILjcifs/dcerpc/rpc$sid_t;Ljcifs/dcerpc/msrpc/SamrDomainHandle;)V", GetType (), __args);
			// From here the peer owns the new Java object's reference, so later calls on this
			// instance reach that object.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(Ljcifs/dcerpc/msrpc/SamrPolicyHandle;ILjcifs/dcerpc/rpc$sid_t;Ljcifs/dcerpc/msrpc/SamrDomainHandle;)V", this, __args);
			// All three object arguments are kept alive; access is a value and needs no such care.
			GC.KeepAlive (handle);
			GC.KeepAlive (sid);
			GC.KeepAlive (domainHandle);
		}

		/// <summary>
		/// Static and readonly, so the Java class lookup is shared by every instance of this type.
		/// </summary>
		internal static readonly JniPeerMembers _members = new XAPeerMembers ("jcifs/dcerpc/msrpc/MsrpcSamrOpenDomain", typeof (MsrpcSamrOpenDomain));
	}
}
