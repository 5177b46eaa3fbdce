/*
 * Wraps a Java class built from a policy handle and a managed array of SID objects. A Java array
 * cannot point at managed memory, so the constructor makes a Java copy of the array and passes
 * that. In the finally block it copies the Java array back into the managed one, so changes made
 * by the Java constructor show up in the caller's array.
 */
using Android.Runtime;
using Java.Interop;
using Java.Lang;
using System;

namespace Jcifs.Dcerpc.Msrpc {
	[global::Android.Runtime.Register ("jcifs/dcerpc/msrpc/MsrpcLookupSids", DoNotGenerateAcw=true)]
	public class MsrpcLookupSids : global::Jcifs.Dcerpc.Msrpc.Lsarpc.LsarLookupSids {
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

		protected MsrpcLookupSids (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		[global::Android.Runtime.Register (".ctor", "(Ljcifs/dcerpc/msrpc/LsaPolicyHandle;[Ljcifs/smb/SID;)V", "")]
		public unsafe MsrpcLookupSids (global::Jcifs.Dcerpc.Msrpc.LsaPolicyHandle policyHandle, global::Jcifs.Smb.SID[] sids)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			// Allocates a new Java array holding the elements' Java handles. It is a local
			// reference that must be deleted.
			var native_sids = JNIEnv.NewArray (sids);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (policyHandle == null ? IntPtr.Zero : ((global::Java.Lang.Object) policyHandle).Handle);
				__args [1] = new JniArgumentValue (native_sids);
				var __r = _members.InstanceMethods.StartCreateInstance ("(Ljcifs/dcerpc/msrpc/LsaPolicyHandle;[Ljcifs/smb/SID;)V", GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Ljcifs/dcerpc/msrpc/LsaPolicyHandle;[Ljcifs/smb/SID;)V", this, __args);
			} finally {
				// Runs even when construction throws. A null sids skips both the copy-back and the
				// delete.
				if (sids != null) {
					JNIEnv.CopyArray (native_sids, sids);
					JNIEnv.DeleteLocalRef (native_sids);
				}
				GC.KeepAlive (policyHandle);
				GC.KeepAlive (sids);
			}
		}

		internal static readonly JniPeerMembers _members = new XAPeerMembers ("jcifs/dcerpc/msrpc/MsrpcLookupSids", typeof (MsrpcLookupSids));
	}
}
