/*
 * Wraps a Java class built from an alias handle and an array of SIDs. The constructor forwards
 * both as Java handles and adopts the new Java object as this instance's peer.
 */
using Android.Runtime;
using Java.Interop;
using Java.Lang;
using System;

namespace Jcifs.Dcerpc.Msrpc {
	[global::Android.Runtime.Register ("jcifs/dcerpc/msrpc/MsrpcGetMembersInAlias", DoNotGenerateAcw=true)]
	public class MsrpcGetMembersInAlias : global::Jcifs.Dcerpc.Msrpc.Samr.SamrGetMembersInAlias {
		internal new static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// JniPeerMembers and the two threshold members all report this class's entries, so member
		/// lookups resolve at this level of the hierarchy rather than at the base class's.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		protected MsrpcGetMembersInAlias (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		[global::Android.Runtime.Register (".ctor", "(Ljcifs/dcerpc/msrpc/SamrAliasHandle;Ljcifs/dcerpc/msrpc/lsarpc$LsarSidArray;)V", "")]
		public unsafe MsrpcGetMembersInAlias (global::Jcifs.Dcerpc.Msrpc.SamrAliasHandle aliasHandle, global::Jcifs.Dcerpc.Msrpc.Lsarpc.LsarSidArray sids)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// If a Java object is already attached to this peer, no second one is created.
			if (Handle != IntPtr.Zero)
				return;

			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue (aliasHandle == null ? IntPtr.Zero : ((global::Java.Lang.Object) aliasHandle).Handle);
			__args [1] = new JniArgumentValue (sids == null ? IntPtr.Zero : ((global::Java.Lang.Object) sids).Handle);
			var __r = _members.InstanceMethods.StartCreateInstance ("(Ljcifs/dcerpc/msrpc/SamrAliasHandle;Ljcifs/dcerpc/msrpc/lsarpc$LsarSidArray;)V", GetType (), __args);
			// TransferLocalRef hands the local reference from StartCreateInstance to this object,
			// which then owns it.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(Ljcifs/dcerpc/msrpc/SamrAliasHandle;Ljcifs/dcerpc/msrpc/lsarpc$LsarSidArray;)V", this, __args);
			// Nothing is freed here. Both arguments were passed by their existing handles and are
			// only kept alive until the call is done.
			GC.KeepAlive (aliasHandle);
			GC.KeepAlive (sids);
		}

		internal static readonly JniPeerMembers _members = new XAPeerMembers ("jcifs/dcerpc/msrpc/MsrpcGetMembersInAlias", typeof (MsrpcGetMembersInAlias));
	}
}
