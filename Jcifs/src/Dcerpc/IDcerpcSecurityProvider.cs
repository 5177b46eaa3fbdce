using Android.Runtime;

namespace Jcifs.Dcerpc
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='jcifs.dcerpc']/interface[@name='DcerpcSecurityProvider']"
	[Register ("jcifs/dcerpc/DcerpcSecurityProvider", "", "Jcifs.Dcerpc.IDcerpcSecurityProviderInvoker")]
	public interface IDcerpcSecurityProvider : global::Android.Runtime.IJavaObject {
		/// <java-name>
		/// unwrap
		/// </java-name>
		[Register ("unwrap", "(Ljcifs/dcerpc/ndr/NdrBuffer;)V", "GetUnwrap_Ljcifs_dcerpc_ndr_NdrBuffer_Handler:Jcifs.Dcerpc.IDcerpcSecurityProviderInvoker, AldeLin.X.And.NativeBinding")]
		void Unwrap (global::Jcifs.Dcerpc.Ndr.NdrBuffer p0);

		/// <java-name>
		/// wrap
		/// </java-name>
		[Register ("wrap", "(Ljcifs/dcerpc/ndr/NdrBuffer;)V", "GetWrap_Ljcifs_dcerpc_ndr_NdrBuffer_Handler:Jcifs.Dcerpc.IDcerpcSecurityProviderInvoker, AldeLin.X.And.NativeBinding")]
		void Wrap (global::Jcifs.Dcerpc.Ndr.NdrBuffer p0);

	} // Jcifs.Dcerpc.IDcerpcSecurityProvider

}
