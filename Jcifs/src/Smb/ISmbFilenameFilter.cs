using System;
using Android.Runtime;

namespace Jcifs.Smb
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='jcifs.smb']/interface[@name='SmbFilenameFilter']"
	[Register ("jcifs/smb/SmbFilenameFilter", "", "Jcifs.Smb.ISmbFilenameFilterInvoker")]
	public interface ISmbFilenameFilter : global::Android.Runtime.IJavaObject {
		/// <java-name>
		/// accept
		/// </java-name>
		[Register ("accept", "(Ljcifs/smb/SmbFile;Ljava/lang/String;)Z", "GetAccept_Ljcifs_smb_SmbFile_Ljava_lang_String_Handler:Jcifs.Smb.ISmbFilenameFilterInvoker, AldeLin.X.And.NativeBinding")]
		bool Accept (global::Jcifs.Smb.SmbFile p0, string p1);

	} // Jcifs.Smb.ISmbFilenameFilter
}
