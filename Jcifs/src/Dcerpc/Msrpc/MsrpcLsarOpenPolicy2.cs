/*
 * Wraps a Java class whose constructor takes a server name, an access integer and a policy handle.
 * The string is converted to a temporary Java string, and the three values are passed to the Java
 * constructor. The temporary is released whether or not construction succeeds.
 */
using Android.Runtime;
using Java.Interop;
using Java.Lang;
using System;

namespace Jcifs.Dcerpc.Msrpc {
	[global::Android.Runtime.Register ("jcifs/dcerpc/msrpc/MsrpcLsarOpenPolicy2", DoNotGenerateAcw=true)]
	public class MsrpcLsarOpenPolicy2 : global::Jcifs.Dcerpc.Msrpc.Lsarpc.LsarOpenPolicy2 {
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

		protected MsrpcLsarOpenPolicy2 (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		[global::Android.Runtime.Register (".ctor", "(Ljava/lang/String;ILjcifs/dcerpc/msrpc/LsaPolicyHandle;)V", "")]
		public unsafe MsrpcLsarOpenPolicy2 (string server, int access, global::Jcifs.Dcerpc.Msrpc.LsaPolicyHandle policyHandle)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			// JNIEnv.NewString returns a local reference. It is deleted in finally so that
			// repeated construction does not fill the JNI local reference table.
			var native_server = JNIEnv.NewString (server);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (native_server);
				__args [1] = new JniArgumentValue (access);
				// The policy handle is passed as is, so the Java constructor receives the same
				// Java object the caller holds.
				__args [2] = new JniArgumentValue (policyHandle == null ? IntPtr.Zero : ((global::Java.Lang.Object) policyHandle).Handle);
				var __r = _members.InstanceMethods.StartCreateInstance ("(Ljava/lang/String;ILjcifs/dcerpc/msrpc/LsaPolicyHandle;)V", GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Ljava/lang/String;ILjcifs/dcerpc/msrpc/LsaPolicyHandle;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_server);
				// Keeps policyHandle's peer alive until the JNI call is done.
				GC.KeepAlive (policyHandle);
			}
		}

		internal static readonly JniPeerMembers _members = new XAPeerMembers ("jcifs/dcerpc/msrpc/MsrpcLsarOpenPolicy2", typeof (MsrpcLsarOpenPolicy2));
	}
}
