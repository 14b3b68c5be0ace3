/*
 * Compiles collected script source into an assembly and creates an IScriptUnit from the result,
 * collecting diagnostics along the way.
 */
using System.Collections.Generic;

using Microsoft.CodeAnalysis;


namespace ObviVan.Smse.Interface
{
	public interface IScriptUnitCodeAnalysis
	{
		string CodeString { get; }

		IEnumerable<IDiagnosticInfo> Diagnostics { get; }

		List<IDiagnosticInfo> EmitDiagnostics { get; }

		List<PortableExecutableReference> MetadataAssemblyReferences { get; }

		/// <summary>
		/// Returns the same interface, so several calls can be chained; each tuple pairs an ID with
		/// its script source.
		/// </summary>
		IScriptUnitCodeAnalysis AddScript( params (int ID, string ScriptToProcess)[] args );

		void Build();

		(byte[] AssemblyBytes, byte[] PdbBytes)? CompileCodeString( bool trace = false );

		/// <summary>
		/// This overload takes an output path and returns a string, while the parameterless-path
		/// overload returns the assembly and PDB bytes, or null.
		/// </summary>
		string CompileCodeString( string generatedAssemblyPath, bool trace = false );

		/// <summary>
		/// Accepts either the byte pair or a path, matching the two CompileCodeString overloads.
		/// </summary>
		IScriptUnit GetInstance( ( byte[] AssemblyBytes, byte[] PdbBytes )? assemblyBytes = default, string path = default );

		void PrintDiagnostics();

		void PrintEmitDiagnostics( bool showHidden = false );
	}
}
