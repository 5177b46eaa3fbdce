/*
 * Wraps a Java class built from a domain handle, an access integer, a rid integer and an alias
 * handle. The constructor places the four values in a stack array in the order the Java
 * constructor's descriptor lists them. It keeps the two handle objects alive until the call
 * returns.
 */
using Android.Runtime;
using Java.Interop;
using Java.Lang;
using System;

namespace Jcifs.Dcerpc.Msrpc {
	[global::Android.Runtime.Register ("jcifs/dcerpc/msrpc/MsrpcSamrOpenAlias", DoNotGenerateAcw=true)]
	public class MsrpcSamrOpenAlias : global::Jcifs.Dcerpc.Msrpc.Samr.SamrOpenAlias {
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

		protected MsrpcSamrOpenAlias (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		[global::Android.Runtime.Register (".ctor", "(Ljcifs/dcerpc/msrpc/SamrDomainHandle;IILjcifs/dcerpc/msrpc/SamrAliasHandle;)V", "")]
		public unsafe MsrpcSamrOpenAlias (global::Jcifs.Dcerpc.Msrpc.SamrDomainHandle handle, int access, int rid, global::Jcifs.Dcerpc.Msrpc.SamrAliasHandle aliasHandle)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			// stackalloc keeps the argument array off the heap. It is only valid inside this
			// constructor, which is why the method is unsafe.
			JniArgumentValue* __args = stackalloc JniArgumentValue [4];
			__args [0] = new JniArgumentValue (handle == null ? IntPtr.Zero : ((global::Java.Lang.Object) handle).Handle);
			__args [1] = new JniArgumentValue (access);
			__args [2] = new JniArgumentValue (rid);
			__args [3] = new JniArgumentValue (aliasHandle == null ? IntPtr.Zero : ((global::Java.Lang.Object) aliasHandle).Handle);
			var __r = _members.InstanceMethods.StartCreateInstance ("(Ljcifs/dcerpc/msrpc/SamrDomainHandle;IILjcifs/dcerpc/msrpc/SamrAliasHandle;)V", GetType (), __args);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(Ljcifs/dcerpc/msrpc/SamrDomainHandle;IILjcifs/dcerpc/msrpc/SamrAliasHandle;)V", this, __args);
			GC.KeepAlive (handle);
			GC.KeepAlive (aliasHandle);
		}

		internal static readonly JniPeerMembers _members = new XAPeerMembers ("jcifs/dcerpc/msrpc/MsrpcSamrOpenAlias", typeof (MsrpcSamrOpenAlias));
	}
}
