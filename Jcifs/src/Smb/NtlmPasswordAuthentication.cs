/*
 * Wraps a Java credential object holding a domain, user name and password, and exposes static
 * helpers that turn passwords, challenges and keys into byte arrays, all by forwarding across JNI
 * through the shared _members table. Calls with arguments follow one path: managed strings and
 * byte arrays become Java local references, are packed into a stack-allocated block in the order
 * of a JNI signature string, and the Java result is converted back to a managed value. A finally
 * block then deletes those references and copies each non-null Java array back into the caller's
 * array. Instance members need the Java object bound by a constructor; static ones need only the
 * class.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Jcifs.Smb
{
	// Metadata.xml XPath class reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']"
	[global::Android.Runtime.Register ("jcifs/smb/NtlmPasswordAuthentication", DoNotGenerateAcw=true)]
	public sealed class NtlmPasswordAuthentication : global::Java.Lang.Object, global::Java.IO.ISerializable, global::Java.Security.IPrincipal {
		// Metadata.xml XPath field reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/field[@name='ANONYMOUS']"
		[Register ("ANONYMOUS")]
		public static global::Jcifs.Smb.NtlmPasswordAuthentication Anonymous {
			// The field id is the field name, a dot, then its JNI type descriptor, here an object
			// of this same Java class.
			get {
				// GetObject wraps the field's local reference in a managed peer and, with
				// TransferLocalRef, takes ownership of that reference so it is released once
				// wrapped. Every read goes back to the Java static field; nothing is cached in
				// this class.
				return global::Java.Lang.Object.GetObject<global::Jcifs.Smb.NtlmPasswordAuthentication> (_members.StaticFields.GetObjectValue ("ANONYMOUS.Ljcifs/smb/NtlmPasswordAuthentication;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		
		/// <summary>
		/// JNI reference to the Java class, read from the shared _members table; the new modifier
		/// hides the base member of the same name.
		/// </summary>
		internal static new IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Hands the runtime the same _members table that the constructors, properties and methods
		/// below use for their lookups.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Together with ThresholdType, tells the base class which Java class and managed type this
		/// binding corresponds to; both come from _members.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Created once for the type and shared by every instance and static call; it pairs the
		/// Java class name with this managed type and resolves members from the name-dot-signature
		/// ids used below, so each of those lookups depends on this Java class name being exact.
		/// </summary>
		internal static readonly JniPeerMembers _members = new XAPeerMembers ("jcifs/smb/NtlmPasswordAuthentication", typeof (NtlmPasswordAuthentication));

		/// <summary>
		/// Wraps an existing Java object reference instead of creating a new one; transfer states
		/// whether this peer takes ownership of that reference or leaves it with the caller.
		/// </summary>
		internal NtlmPasswordAuthentication (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/constructor[@name='NtlmPasswordAuthentication' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register (".ctor", "(Ljava/lang/String;)V", "")]
		public unsafe NtlmPasswordAuthentication (string userInfo) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// The base call leaves Handle zero, so a non-zero handle here means a Java peer was
			// already bound to this instance, and creating a second Java object must be skipped.
			if (Handle != IntPtr.Zero)
				return;

			// Makes a Java string local reference from the managed string; it must be deleted in
			// the finally block below.
			IntPtr native_userInfo = JNIEnv.NewString (userInfo);
			try {
				// One slot per Java parameter in signature order; the memory lives on the stack
				// and is reclaimed when the constructor returns.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_userInfo);
				// Constructor signature is parenthesised parameter types then V for a void return,
				// so (Ljava/lang/String;)V takes one String. StartCreateInstance yields the new
				// Java object, SetHandle binds it to this peer, and FinishCreateInstance completes
				// construction with the same signature and arguments, so all three signature
				// strings, including the one in the Register attribute, must stay identical.
				var __r = _members.InstanceMethods.StartCreateInstance ("(Ljava/lang/String;)V", GetType (), __args);
				// The handle has to be set before FinishCreateInstance, which is given this and
				// needs its Java reference.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Ljava/lang/String;)V", this, __args);
			} finally {
				// Runs on success and on exception alike; the Java constructor has already
				// received the string, so this local reference is no longer needed.
				JNIEnv.DeleteLocalRef (native_userInfo);
			}
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/constructor[@name='NtlmPasswordAuthentication' and count(parameter)=5 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='byte[]'] and parameter[4][@type='byte[]'] and parameter[5][@type='byte[]']]"
		[Register (".ctor", "(Ljava/lang/String;Ljava/lang/String;[B[B[B)V", "")]
		public unsafe NtlmPasswordAuthentication (string domain, string username, byte[] challenge, byte[] ansiHash, byte[] unicodeHash) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Same early return as the one-string constructor when a Java peer is already bound.
			if (Handle != IntPtr.Zero)
				return;

			IntPtr native_domain = JNIEnv.NewString (domain);
			IntPtr native_username = JNIEnv.NewString (username);
			// Each byte array is copied into a new Java array; the Java constructor sees those
			// copies, not the managed arrays themselves.
			IntPtr native_challenge = JNIEnv.NewArray (challenge);
			IntPtr native_ansiHash = JNIEnv.NewArray (ansiHash);
			IntPtr native_unicodeHash = JNIEnv.NewArray (unicodeHash);
			try {
				// Signature (Ljava/lang/String;Ljava/lang/String;[B[B[B)V means two Strings
				// followed by three byte arrays, where [B is byte[]; slots 0 to 4 must follow
				// exactly that order.
				JniArgumentValue* __args = stackalloc JniArgumentValue [5];
				__args [0] = new JniArgumentValue (native_domain);
				__args [1] = new JniArgumentValue (native_username);
				__args [2] = new JniArgumentValue (native_challenge);
				__args [3] = new JniArgumentValue (native_ansiHash);
				__args [4] = new JniArgumentValue (native_unicodeHash);
				var __r = _members.InstanceMethods.StartCreateInstance ("(Ljava/lang/String;Ljava/lang/String;[B[B[B)V", GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Ljava/lang/String;Ljava/lang/String;[B[B[B)V", this, __args);
			} finally {
				// String references are always deleted; each array reference is handled only when
				// the matching managed array was non-null.
				JNIEnv.DeleteLocalRef (native_domain);
				JNIEnv.DeleteLocalRef (native_username);
				if (challenge != null) {
					// Copies the Java array's contents back into the caller's array, so any change
					// the Java side made to this argument is visible to the caller after
					// construction.
					JNIEnv.CopyArray (native_challenge, challenge);
					JNIEnv.DeleteLocalRef (native_challenge);
				}
				if (ansiHash != null) {
					JNIEnv.CopyArray (native_ansiHash, ansiHash);
					JNIEnv.DeleteLocalRef (native_ansiHash);
				}
				if (unicodeHash != null) {
					JNIEnv.CopyArray (native_unicodeHash, unicodeHash);
					JNIEnv.DeleteLocalRef (native_unicodeHash);
					GC.KeepAlive (challenge);
					GC.KeepAlive (ansiHash);
					GC.KeepAlive (unicodeHash);
				}
			}
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/constructor[@name='NtlmPasswordAuthentication' and count(parameter)=3 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='java.lang.String']]"
		[Register (".ctor", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V", "")]
		public unsafe NtlmPasswordAuthentication (string domain, string username, string password) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Three-string form; the same bind-once check, marshalling order and cleanup apply as
			// in the one-string constructor.
			if (Handle != IntPtr.Zero)
				return;

			IntPtr native_domain = JNIEnv.NewString (domain);
			IntPtr native_username = JNIEnv.NewString (username);
			// Deleting this local reference in finally only drops the reference held here; the
			// Java constructor may keep its own reference to the string.
			IntPtr native_password = JNIEnv.NewString (password);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (native_domain);
				__args [1] = new JniArgumentValue (native_username);
				__args [2] = new JniArgumentValue (native_password);
				var __r = _members.InstanceMethods.StartCreateInstance ("(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V", GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_domain);
				JNIEnv.DeleteLocalRef (native_username);
				JNIEnv.DeleteLocalRef (native_password);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/method[@name='getDomain' and count(parameter)=0]"
		public unsafe string Domain {
			[Register ("getDomain", "()Ljava/lang/String;", "GetGetDomainHandler")]
			get {
				// The id is the Java method name, a dot, then its JNI signature: no parameters,
				// returns a String.
				const string __id = "getDomain.()Ljava/lang/String;";
				// InvokeAbstractObjectMethod dispatches virtually on the Java object, with null
				// because getDomain takes no arguments; it needs the Handle set by a constructor.
				var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null);
				// GetString builds a .NET string from the returned reference and, with
				// TransferLocalRef, deletes that reference afterwards.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/method[@name='getName' and count(parameter)=0]"
		public unsafe string Name {
			[Register ("getName", "()Ljava/lang/String;", "GetGetNameHandler")]
			get {
				// getName is the java.security.Principal method, so this property also serves the
				// IPrincipal interface declared on the class.
				const string __id = "getName.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/method[@name='getPassword' and count(parameter)=0]"
		public unsafe string Password {
			[Register ("getPassword", "()Ljava/lang/String;", "GetGetPasswordHandler")]
			get {
				// Same invoke-and-convert path as Domain, reading the password through
				// getPassword.
				const string __id = "getPassword.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/method[@name='getUsername' and count(parameter)=0]"
		public unsafe string Username {
			[Register ("getUsername", "()Ljava/lang/String;", "GetGetUsernameHandler")]
			get {
				// Same invoke-and-convert path as Domain, reading getUsername.
				const string __id = "getUsername.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/method[@name='getAnsiHash' and count(parameter)=1 and parameter[1][@type='byte[]']]"
		[Register ("getAnsiHash", "([B)[B", "")]
		public unsafe byte[] GetAnsiHash (byte[] challenge)
		{
			// Instance call: it needs this object's Handle, passes the challenge as a Java byte
			// array, and a null challenge skips copy-back and deletion in finally.
			IntPtr native_challenge = JNIEnv.NewArray (challenge);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_challenge);
				// Signature ([B)[B reads as one byte array in and one byte array out.
				var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod ("getAnsiHash.([B)[B", this, __args);
				// GetArray copies the Java result into a new managed byte array and releases the
				// local reference; the cast is needed because GetArray returns Array.
				return (byte[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
				if (challenge != null) {
					JNIEnv.CopyArray (native_challenge, challenge);
					JNIEnv.DeleteLocalRef (native_challenge);
				}
				// Keeps the managed array reachable until the JNI work involving it has finished.
				GC.KeepAlive (challenge);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/method[@name='getLMv2Response' and count(parameter)=3 and parameter[1][@type='byte[]'] and parameter[2][@type='byte[]'] and parameter[3][@type='byte[]']]"
		[Register ("getLMv2Response", "([B[B[B)[B", "")]
		public static unsafe byte[] GetLMv2Response (byte[] responseKeyLM, byte[] serverChallenge, byte[] clientChallenge)
		{
			IntPtr native_responseKeyLM = JNIEnv.NewArray (responseKeyLM);
			IntPtr native_serverChallenge = JNIEnv.NewArray (serverChallenge);
			IntPtr native_clientChallenge = JNIEnv.NewArray (clientChallenge);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (native_responseKeyLM);
				__args [1] = new JniArgumentValue (native_serverChallenge);
				__args [2] = new JniArgumentValue (native_clientChallenge);
				// Static call: no instance or Handle is needed, only the Java class resolved
				// through _members.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getLMv2Response.([B[B[B)[B", __args);
				return (byte[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
				// Each of the three arrays is copied back and freed on its own, so a null argument
				// in one slot does not affect cleanup of the others.
				if (responseKeyLM != null) {
					JNIEnv.CopyArray (native_responseKeyLM, responseKeyLM);
					JNIEnv.DeleteLocalRef (native_responseKeyLM);
				}
				if (serverChallenge != null) {
					JNIEnv.CopyArray (native_serverChallenge, serverChallenge);
					JNIEnv.DeleteLocalRef (native_serverChallenge);
				}
				if (clientChallenge != null) {
					JNIEnv.CopyArray (native_clientChallenge, clientChallenge);
					JNIEnv.DeleteLocalRef (native_clientChallenge);
				}
				GC.KeepAlive (responseKeyLM);
				GC.KeepAlive (serverChallenge);
				GC.KeepAlive (clientChallenge);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/method[@name='getLMv2Response' and count(parameter)=5 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='byte[]'] and parameter[5][@type='byte[]']]"
		[Register ("getLMv2Response", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;[B[B)[B", "")]
		public static unsafe byte[] GetLMv2Response (string domain, string user, string password, byte[] challenge, byte[] clientChallenge)
		{
			// Mixed form: the three strings are only freed afterwards, while the two arrays are
			// also copied back when non-null.
			IntPtr native_domain = JNIEnv.NewString (domain);
			IntPtr native_user = JNIEnv.NewString (user);
			IntPtr native_password = JNIEnv.NewString (password);
			IntPtr native_challenge = JNIEnv.NewArray (challenge);
			IntPtr native_clientChallenge = JNIEnv.NewArray (clientChallenge);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [5];
				__args [0] = new JniArgumentValue (native_domain);
				__args [1] = new JniArgumentValue (native_user);
				__args [2] = new JniArgumentValue (native_password);
				__args [3] = new JniArgumentValue (native_challenge);
				__args [4] = new JniArgumentValue (native_clientChallenge);
				// The signature lists domain, user, password as Strings, then challenge and
				// clientChallenge as byte arrays, returning byte[]; the five slots above follow
				// that order.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getLMv2Response.(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;[B[B)[B", __args);
				return (byte[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
				JNIEnv.DeleteLocalRef (native_domain);
				JNIEnv.DeleteLocalRef (native_user);
				JNIEnv.DeleteLocalRef (native_password);
				if (challenge != null) {
					JNIEnv.CopyArray (native_challenge, challenge);
					JNIEnv.DeleteLocalRef (native_challenge);
				}
				if (clientChallenge != null) {
					JNIEnv.CopyArray (native_clientChallenge, clientChallenge);
					JNIEnv.DeleteLocalRef (native_clientChallenge);
				}
				GC.KeepAlive (challenge);
				GC.KeepAlive (clientChallenge);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/method[@name='getNTLM2Response' and count(parameter)=3 and parameter[1][@type='byte[]'] and parameter[2][@type='byte[]'] and parameter[3][@type='byte[]']]"
		[Register ("getNTLM2Response", "([B[B[B)[B", "")]
		public static unsafe byte[] GetNTLM2Response (byte[] nTOWFv1, byte[] serverChallenge, byte[] clientChallenge)
		{
			// Same three-array static path as the byte-array form of GetLMv2Response, here calling
			// getNTLM2Response.
			IntPtr native_nTOWFv1 = JNIEnv.NewArray (nTOWFv1);
			IntPtr native_serverChallenge = JNIEnv.NewArray (serverChallenge);
			IntPtr native_clientChallenge = JNIEnv.NewArray (clientChallenge);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (native_nTOWFv1);
				__args [1] = new JniArgumentValue (native_serverChallenge);
				__args [2] = new JniArgumentValue (native_clientChallenge);
				// Static dispatch on the class with the three array references; the result is
				// converted to a managed byte array below.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getNTLM2Response.([B[B[B)[B", __args);
				return (byte[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
				if (nTOWFv1 != null) {
					JNIEnv.CopyArray (native_nTOWFv1, nTOWFv1);
					JNIEnv.DeleteLocalRef (native_nTOWFv1);
				}
				if (serverChallenge != null) {
					JNIEnv.CopyArray (native_serverChallenge, serverChallenge);
					JNIEnv.DeleteLocalRef (native_serverChallenge);
				}
				if (clientChallenge != null) {
					JNIEnv.CopyArray (native_clientChallenge, clientChallenge);
					JNIEnv.DeleteLocalRef (native_clientChallenge);
				}
				GC.KeepAlive (nTOWFv1);
				GC.KeepAlive (serverChallenge);
				GC.KeepAlive (clientChallenge);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/method[@name='getNTLMResponse' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='byte[]']]"
		[Register ("getNTLMResponse", "(Ljava/lang/String;[B)[B", "")]
		public static unsafe byte[] GetNTLMResponse (string password, byte[] challenge)
		{
			// The password string needs no copy-back, so finally only deletes it, while the
			// challenge array is copied back when non-null.
			IntPtr native_password = JNIEnv.NewString (password);
			IntPtr native_challenge = JNIEnv.NewArray (challenge);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (native_password);
				__args [1] = new JniArgumentValue (native_challenge);
				// Signature (Ljava/lang/String;[B)[B takes a String and a byte array and returns a
				// byte array.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getNTLMResponse.(Ljava/lang/String;[B)[B", __args);
				return (byte[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
				JNIEnv.DeleteLocalRef (native_password);
				if (challenge != null) {
					JNIEnv.CopyArray (native_challenge, challenge);
					JNIEnv.DeleteLocalRef (native_challenge);
				}
				GC.KeepAlive (challenge);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/method[@name='getNTLMv2Response' and count(parameter)=5 and parameter[1][@type='byte[]'] and parameter[2][@type='byte[]'] and parameter[3][@type='byte[]'] and parameter[4][@type='long'] and parameter[5][@type='byte[]']]"
		[Register ("getNTLMv2Response", "([B[B[BJ[B)[B", "")]
		public static unsafe byte[] GetNTLMv2Response (byte[] responseKeyNT, byte[] serverChallenge, byte[] clientChallenge, long nanos1601, byte[] targetInfo)
		{
			// Four arrays are marshalled; nanos1601 is a primitive and goes straight into its
			// slot, so it has no reference to free.
			IntPtr native_responseKeyNT = JNIEnv.NewArray (responseKeyNT);
			IntPtr native_serverChallenge = JNIEnv.NewArray (serverChallenge);
			IntPtr native_clientChallenge = JNIEnv.NewArray (clientChallenge);
			IntPtr native_targetInfo = JNIEnv.NewArray (targetInfo);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [5];
				__args [0] = new JniArgumentValue (native_responseKeyNT);
				__args [1] = new JniArgumentValue (native_serverChallenge);
				__args [2] = new JniArgumentValue (native_clientChallenge);
				// J in the signature is a Java long, which matches the 64-bit C# long, so the
				// value passes through unchanged.
				__args [3] = new JniArgumentValue (nanos1601);
				__args [4] = new JniArgumentValue (native_targetInfo);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getNTLMv2Response.([B[B[BJ[B)[B", __args);
				// The result becomes a new managed byte array; the argument arrays are then copied
				// back in finally in the same order they were created.
				return (byte[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
				if (responseKeyNT != null) {
					JNIEnv.CopyArray (native_responseKeyNT, responseKeyNT);
					JNIEnv.DeleteLocalRef (native_responseKeyNT);
				}
				if (serverChallenge != null) {
					JNIEnv.CopyArray (native_serverChallenge, serverChallenge);
					JNIEnv.DeleteLocalRef (native_serverChallenge);
				}
				if (clientChallenge != null) {
					JNIEnv.CopyArray (native_clientChallenge, clientChallenge);
					JNIEnv.DeleteLocalRef (native_clientChallenge);
				}
				if (targetInfo != null) {
					JNIEnv.CopyArray (native_targetInfo, targetInfo);
					JNIEnv.DeleteLocalRef (native_targetInfo);
				}
				GC.KeepAlive (responseKeyNT);
				GC.KeepAlive (serverChallenge);
				GC.KeepAlive (clientChallenge);
				GC.KeepAlive (targetInfo);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/method[@name='getPreNTLMResponse' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='byte[]']]"
		[Register ("getPreNTLMResponse", "(Ljava/lang/String;[B)[B", "")]
		public static unsafe byte[] GetPreNTLMResponse (string password, byte[] challenge)
		{
			// Same password-plus-challenge static path as GetNTLMResponse, here calling
			// getPreNTLMResponse.
			IntPtr native_password = JNIEnv.NewString (password);
			IntPtr native_challenge = JNIEnv.NewArray (challenge);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (native_password);
				__args [1] = new JniArgumentValue (native_challenge);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("getPreNTLMResponse.(Ljava/lang/String;[B)[B", __args);
				return (byte[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
				// Only the reference is deleted here; the string itself needs no copy-back because
				// Java strings cannot be changed by the callee.
				JNIEnv.DeleteLocalRef (native_password);
				if (challenge != null) {
					JNIEnv.CopyArray (native_challenge, challenge);
					JNIEnv.DeleteLocalRef (native_challenge);
				}
				GC.KeepAlive (challenge);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/method[@name='getSigningKey' and count(parameter)=1 and parameter[1][@type='byte[]']]"
		[Register ("getSigningKey", "([B)[B", "")]
		public unsafe byte[] GetSigningKey (byte[] challenge)
		{
			// Instance call like GetAnsiHash: needs this object's Handle, sends the challenge, and
			// returns a new managed byte array.
			IntPtr native_challenge = JNIEnv.NewArray (challenge);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_challenge);
				// Virtual dispatch on this Java object with the one-slot argument block.
				var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod ("getSigningKey.([B)[B", this, __args);
				return (byte[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
				if (challenge != null) {
					JNIEnv.CopyArray (native_challenge, challenge);
					JNIEnv.DeleteLocalRef (native_challenge);
				}
				GC.KeepAlive (challenge);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/method[@name='getUnicodeHash' and count(parameter)=1 and parameter[1][@type='byte[]']]"
		[Register ("getUnicodeHash", "([B)[B", "")]
		public unsafe byte[] GetUnicodeHash (byte[] challenge)
		{
			// Same instance path as GetAnsiHash, calling getUnicodeHash with the challenge.
			IntPtr native_challenge = JNIEnv.NewArray (challenge);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_challenge);
				var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod ("getUnicodeHash.([B)[B", this, __args);
				return (byte[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
				if (challenge != null) {
					JNIEnv.CopyArray (native_challenge, challenge);
					JNIEnv.DeleteLocalRef (native_challenge);
				}
				GC.KeepAlive (challenge);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/method[@name='getUserSessionKey' and count(parameter)=1 and parameter[1][@type='byte[]']]"
		[Register ("getUserSessionKey", "([B)[B", "")]
		public unsafe byte[] GetUserSessionKey (byte[] challenge)
		{
			// Same instance path as GetAnsiHash, calling getUserSessionKey with the challenge.
			IntPtr native_challenge = JNIEnv.NewArray (challenge);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_challenge);
				var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod ("getUserSessionKey.([B)[B", this, __args);
				return (byte[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
				if (challenge != null) {
					JNIEnv.CopyArray (native_challenge, challenge);
					JNIEnv.DeleteLocalRef (native_challenge);
				}
				GC.KeepAlive (challenge);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/method[@name='nTOWFv1' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("nTOWFv1", "(Ljava/lang/String;)[B", "")]
		public static unsafe byte[] NTOWFv1 (string password)
		{
			// Takes only a string, so there is no array to copy back and finally just deletes the
			// one reference.
			IntPtr native_password = JNIEnv.NewString (password);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_password);
				// Signature (Ljava/lang/String;)[B: one String in, a byte array out.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("nTOWFv1.(Ljava/lang/String;)[B", __args);
				return (byte[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
				JNIEnv.DeleteLocalRef (native_password);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='jcifs.smb']/class[@name='NtlmPasswordAuthentication']/method[@name='nTOWFv2' and count(parameter)=3 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='java.lang.String']]"
		[Register ("nTOWFv2", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)[B", "")]
		public static unsafe byte[] NTOWFv2 (string domain, string username, string password)
		{
			// Three strings are created in parameter order and all three are freed in finally
			// whether or not the call throws.
			IntPtr native_domain = JNIEnv.NewString (domain);
			IntPtr native_username = JNIEnv.NewString (username);
			IntPtr native_password = JNIEnv.NewString (password);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (native_domain);
				__args [1] = new JniArgumentValue (native_username);
				__args [2] = new JniArgumentValue (native_password);
				// Static call on the class; the slot order domain, username, password matches the
				// three Strings in the signature.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("nTOWFv2.(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)[B", __args);
				return (byte[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
				JNIEnv.DeleteLocalRef (native_domain);
				JNIEnv.DeleteLocalRef (native_username);
				JNIEnv.DeleteLocalRef (native_password);
			}
		}

	}
}
