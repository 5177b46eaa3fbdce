using System;
using Android.Runtime;

namespace Jcifs.Smb
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='jcifs.smb']/interface[@name='FileEntry']"
	[Register ("jcifs/smb/FileEntry", "", "Jcifs.Smb.IFileEntryInvoker")]
	public interface IFileEntry : global::Android.Runtime.IJavaObject {

		/// <summary>
		/// Attributes, CreateTime, LastModified and Length come through the binding as raw Java int
		/// and long values with no conversion, so callers must interpret the bits and time units
		/// themselves.
		/// </summary>
		int Attributes {
			// Metadata.xml XPath method reference: path="/api/package[@name='jcifs.smb']/interface[@name='FileEntry']/method[@name='getAttributes' and count(parameter)=0]"
			[Register ("getAttributes", "()I", "GetGetAttributesHandler:Jcifs.Smb.IFileEntryInvoker, AldeLin.X.And.NativeBinding")]
			get;
		}

		/// <summary>
		/// Name maps to the Java String return, which the binding marshals to a C# string.
		/// </summary>
		string Name {
			// Metadata.xml XPath method reference: path="/api/package[@name='jcifs.smb']/interface[@name='FileEntry']/method[@name='getName' and count(parameter)=0]"
			[Register ("getName", "()Ljava/lang/String;", "GetGetNameHandler:Jcifs.Smb.IFileEntryInvoker, AldeLin.X.And.NativeBinding")]
			get;
		}

		/// <java-name>
		/// createTime
		/// </java-name>
		[Register ("createTime", "()J", "GetCreateTimeHandler:Jcifs.Smb.IFileEntryInvoker, AldeLin.X.And.NativeBinding")]
		long CreateTime ();

		/// <java-name>
		/// getType
		/// </java-name>
		[Register ("getType", "()I", "GetGetTypeHandler:Jcifs.Smb.IFileEntryInvoker, AldeLin.X.And.NativeBinding")]
		int GetType ();

		/// <java-name>
		/// lastModified
		/// </java-name>
		[Register ("lastModified", "()J", "GetLastModifiedHandler:Jcifs.Smb.IFileEntryInvoker, AldeLin.X.And.NativeBinding")]
		long LastModified ();

		/// <java-name>
		/// length
		/// </java-name>
		[Register ("length", "()J", "GetLengthHandler:Jcifs.Smb.IFileEntryInvoker, AldeLin.X.And.NativeBinding")]
		long Length ();

	} // Jcifs.Smb.IFileEntry
}
