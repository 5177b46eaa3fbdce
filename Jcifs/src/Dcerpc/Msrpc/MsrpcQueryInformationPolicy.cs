/*
 * Wraps a Java class built from a policy handle, a level number and an NdrObject. The constructor
 * passes the two objects by their Java handles and the level as a Java short.
 */
using Android.Runtime;
using Java.Interop;
using Java.Lang;
using System;

namespace Jcifs.Dcerpc.Msrpc {
	[global::Android.Runtime.Register ("jcifs/dcerpc/msrpc/MsrpcQueryInformationPolicy", DoNotGenerateAcw=true)]
	public class MsrpcQueryInformationPolicy : global::Jcifs.Dcerpc.Msrpc.Lsarpc.LsarQueryInformationPolicy {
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

		protected MsrpcQueryInformationPolicy (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// The S in the descriptor is a Java short, matching the short level parameter. Widening
		/// the C# parameter to int would no longer match this constructor.
		/// </summary>
		[global::Android.Runtime.Register (".ctor", "(Ljcifs/dcerpc/msrpc/LsaPolicyHandle;SLjcifs/dcerpc/ndr/NdrObject;)V", "")]
		public unsafe MsrpcQueryInformationPolicy (global::Jcifs.Dcerpc.Msrpc.LsaPolicyHandle policyHandle, short level, global::Jcifs.Dcerpc.Ndr.NdrObject info)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Returns early when a Java object is already attached, leaving that object in place.
			if (Handle != IntPtr.Zero)
				return;

			JniArgumentValue* __args = stackalloc JniArgumentValue [3];
			__args [0] = new JniArgumentValue (policyHandle == null ? IntPtr.Zero : ((global::Java.Lang.Object) policyHandle).Handle);
			__args [1] = new JniArgumentValue (level);
			__args [2] = new JniArgumentValue (info == null ? IntPtr.Zero : ((global::Java.Lang.Object) info).Handle);
			var __r = _members.InstanceMethods.StartCreateInstance ("(Ljcifs/dcerpc/msrpc/LsaPolicyHandle;SLjcifs/dcerpc/ndr/NdrObject;)V", GetType (), __args);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(Ljcifs/dcerpc/msrpc/LsaPolicyHandle;SLjcifs/dcerpc/ndr/NdrObject;)V", this, __args);
			// Both object arguments stay reachable until here so the Java constructor sees valid
			// handles. The level needs no such care because it is a value.
			GC.KeepAlive (policyHandle);
			GC.KeepAlive (info);
		}

		/// <summary>
		/// Resolves and caches the Java class and its member IDs for this managed type.
		/// </summary>
		internal static readonly JniPeerMembers _members = new XAPeerMembers ("jcifs/dcerpc/msrpc/MsrpcQueryInformationPolicy", typeof (MsrpcQueryInformationPolicy));
	}
}
