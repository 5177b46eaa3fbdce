/*
 * Registers Java packages with the type manager, here passing empty package and converter arrays,
 * and resolves Java type names to managed types through a mapping table.
 */
using System;
using Android.Runtime;

namespace Java.Interop
{
	internal class __TypeRegistrations {

		public static void RegisterPackages ()
		{
			global::Java.Interop.TypeManager.RegisterPackages (
				new string[]{
				},
				new global::System.Converter<string, global::System.Type>[]{
				}
			);
		}

		static global::System.Type Lookup (string[] mappings, string javaType)
		{
			var managedType = global::Java.Interop.TypeManager.LookupTypeMapping (mappings, javaType);
			// A Java name missing from the mappings returns null.
			if (managedType == null)
				return null;
			return global::System.Type.GetType (managedType);
		}
	}
}
