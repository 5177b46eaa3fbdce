using Android.Runtime;

namespace Jcifs.Smb
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='jcifs.smb']/interface[@name='SmbFileFilter']"
	[Register ("jcifs/smb/SmbFileFilter", "", "Jcifs.Smb.ISmbFileFilterInvoker")]
	public interface ISmbFileFilter : global::Android.Runtime.IJavaObject {
		/// <java-name>
		/// accept
		/// </java-name>
		[Register ("accept", "(Ljcifs/smb/SmbFile;)Z", "GetAccept_Ljcifs_smb_SmbFile_Handler:Jcifs.Smb.ISmbFileFilterInvoker, AldeLin.X.And.NativeBinding")]
		bool Accept (global::Jcifs.Smb.SmbFile p0);

	} // Jcifs.Smb.ISmbFileFilter
}
