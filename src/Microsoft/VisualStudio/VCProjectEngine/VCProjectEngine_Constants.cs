/*
 * Declares local COM interop interfaces for project configurations, projects, references and
 * collections, carrying only the members that are read. TypeIdentifier with the matching Guid
 * makes each one type-equivalent to the engine's own interface. Each DispId names the dispatch
 * member a call resolves to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.VCProjectEngine {
	#region Interfaces

	[ComImport, Guid("ABE753ED-6BC6-47C2-9741-631AB73C0FA9"), TypeIdentifier]
	public interface VCConfiguration {
		[DispId(721)]
		string PrimaryOutput { [return: MarshalAs(UnmanagedType.BStr)] [DispId(721)] get; }
	}

	[ComImport, TypeIdentifier, Guid("0BBF7245-57DC-45DD-804F-B337A15D1418")]
	public interface VCProject : VCProjectItem {
		[DispId(808)]
		object Configurations { [return: MarshalAs(UnmanagedType.IDispatch)] [DispId(808)] get; }

		[DispId(835)]
		object VCReferences { [return: MarshalAs(UnmanagedType.IDispatch)] [DispId(835)] get; }
	}

	[ComImport, TypeIdentifier, Guid("DADFB59B-2C43-4743-B40E-38EA666147EF")]
	public interface VCReference : VCProjectItem {
		[DispId(2005)]
		string FullPath { [return: MarshalAs(UnmanagedType.BStr)] [DispId(2005)] get; }
	}

	[ComImport, TypeIdentifier, DefaultMember("Item"), Guid("BA03D89E-872B-4E4F-A186-61BA51119AC0")]
	public interface IVCCollection : IEnumerable {
	    /// <summary>
	    /// As the default member, Item lets the collection be indexed, and the index is marshalled
	    /// as a VARIANT.
	    /// </summary>
	    [DispId(0)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Item([MarshalAs(UnmanagedType.Struct)][In] object Index);
    }

	#endregion
}
