/*
 * Exposes a Java class to managed code as a peer object. The public constructor builds the Java
 * instance from a server string. GetEntries calls the Java getEntries method and turns the
 * returned Java array into a managed IFileEntry array. Calls also flow the other way through
 * n_GetEntries, which the runtime binds through GetGetEntriesHandler so Java can reach a managed
 * override. All JNI lookups go through the shared _members table.
 */
using Android.Runtime;
using Java.Interop;
using Java.Lang;
using System;

namespace Jcifs.Dcerpc.Msrpc {
	[global::Android.Runtime.Register ("jcifs/dcerpc/msrpc/MsrpcDfsRootEnum", DoNotGenerateAcw=true)]
	public class MsrpcDfsRootEnum : global::Jcifs.Dcerpc.Msrpc.Netdfs.NetrDfsEnumEx {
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

		/// <summary>
		/// Used by the runtime to wrap a Java object that already exists instead of creating a new
		/// one.
		/// </summary>
		protected MsrpcDfsRootEnum (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		[global::Android.Runtime.Register (".ctor", "(Ljava/lang/String;)V", "")]
		public unsafe MsrpcDfsRootEnum (string server)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A nonzero handle means a Java object is already attached to this peer, so no second
			// one is created.
			if (Handle != IntPtr.Zero)
				return;

			var native_server = JNIEnv.NewString (server);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_server);
				// Passing GetType() lets a managed subclass be matched to its own Java type.
				// SetHandle adopts the new reference before FinishCreateInstance completes
				// construction on that same handle.
				var __r = _members.InstanceMethods.StartCreateInstance ("(Ljava/lang/String;)V", GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Ljava/lang/String;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_server);
			}
		}

		static Delegate cb_getEntries;
		static Delegate GetGetEntriesHandler ()
		{
			if (cb_getEntries == null)
				cb_getEntries = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetEntries);
			return cb_getEntries;
		}

		/// <summary>
		/// Entry point for Java callers. It finds the managed peer without taking ownership of the
		/// reference, then copies the managed result into a new Java array.
		/// </summary>
		static IntPtr n_GetEntries (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Jcifs.Dcerpc.Msrpc.MsrpcDfsRootEnum> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewArray<global::Jcifs.Smb.IFileEntry> (__this.GetEntries ());
		}

		[global::Android.Runtime.Register ("getEntries", "()[Ljcifs/smb/FileEntry;", "GetGetEntriesHandler")]
		public virtual unsafe global::Jcifs.Smb.IFileEntry[] GetEntries ()
		{
			const string __id = "getEntries.()[Ljcifs/smb/FileEntry;";
			
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
			return (global::Jcifs.Smb.IFileEntry[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Jcifs.Smb.IFileEntry));
		}

		internal static readonly JniPeerMembers _members = new XAPeerMembers ("jcifs/dcerpc/msrpc/MsrpcDfsRootEnum", typeof (MsrpcDfsRootEnum));
	}
}
