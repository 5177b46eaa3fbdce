/*
 * Wraps a Java class whose only public constructor here takes a domain handle, an account-flags
 * integer and an array object, and passes each one to the Java constructor through JNI. Object
 * arguments travel as their Java handles, and a null argument becomes a Java null.
 */
using Android.Runtime;
using Java.Interop;
using Java.Lang;
using System;

namespace Jcifs.Dcerpc.Msrpc {
	[global::Android.Runtime.Register ("jcifs/dcerpc/msrpc/MsrpcEnumerateAliasesInDomain", DoNotGenerateAcw=true)]
	public class MsrpcEnumerateAliasesInDomain : global::Jcifs.Dcerpc.Msrpc.Samr.SamrEnumerateAliasesInDomain {
		/// <summary>
		/// Returns the JNI reference to the Java class, resolved once through _members.
		/// </summary>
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

		protected MsrpcEnumerateAliasesInDomain (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// The descriptor string names the exact Java constructor. The order and types of the three
		/// entries in __args must match it, and both create calls must use the same string.
		/// </summary>
		[global::Android.Runtime.Register (".ctor", "(Ljcifs/dcerpc/msrpc/SamrDomainHandle;ILjcifs/dcerpc/msrpc/samr$SamrSamArray;)V", "")]
		public unsafe MsrpcEnumerateAliasesInDomain (global::Jcifs.Dcerpc.Msrpc.SamrDomainHandle domainHandle, int acct_flags, global::Jcifs.Dcerpc.Msrpc.Samr.SamrSamArray sam)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			JniArgumentValue* __args = stackalloc JniArgumentValue [3];
			__args [0] = new JniArgumentValue (domainHandle == null ? IntPtr.Zero : ((global::Java.Lang.Object) domainHandle).Handle);
			__args [1] = new JniArgumentValue (acct_flags);
			__args [2] = new JniArgumentValue (sam == null ? IntPtr.Zero : ((global::Java.Lang.Object) sam).Handle);
			var __r = _members.InstanceMethods.StartCreateInstance ("(Ljcifs/dcerpc/msrpc/SamrDomainHandle;ILjcifs/dcerpc/msrpc/samr$SamrSamArray;)V", GetType (), __args);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(Ljcifs/dcerpc/msrpc/SamrDomainHandle;ILjcifs/dcerpc/msrpc/samr$SamrSamArray;)V", this, __args);
			// Keeps the argument peers reachable until the Java constructor has returned, so their
			// handles stay valid during the call.
			GC.KeepAlive (domainHandle);
			GC.KeepAlive (sam);
		}

		internal static readonly JniPeerMembers _members = new XAPeerMembers ("jcifs/dcerpc/msrpc/MsrpcEnumerateAliasesInDomain", typeof (MsrpcEnumerateAliasesInDomain));
	}
}
