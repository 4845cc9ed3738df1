/*
 * Declares local type-equivalent COM interfaces for a project's references, holding only the
 * References collection and each reference's Path.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace VSLangProj {
	#region Interfaces

	[ComImport, TypeIdentifier, Guid("2CFB826F-F6BF-480D-A546-95A0381CC411")]
	public interface VSProject {
		[DispId(1)]
		References References { [return: MarshalAs(UnmanagedType.Interface)] [DispId(1)] get; }
	}

	[ComImport, TypeIdentifier, DefaultMember("Item"), Guid("B8758EE4-0553-4BC9-8432-440449D35C14")]
	public interface References : IEnumerable {
		/// <summary>
		/// DispId -4 is the standard enumerator member. The custom marshaler wraps the returned
		/// IEnumVARIANT as an IEnumerator, so foreach works over References.
		/// </summary>
		[DispId(-4)]
		 [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
         new IEnumerator GetEnumerator();
    }

	[ComImport, TypeIdentifier, Guid("35D6FB50-35B6-4C81-B91C-3930B0D95386")]
	public interface Reference {
		[DispId(8)]
		string Path { [return: MarshalAs(UnmanagedType.BStr)] [DispId(8)] get; }
	}


	#endregion
}
