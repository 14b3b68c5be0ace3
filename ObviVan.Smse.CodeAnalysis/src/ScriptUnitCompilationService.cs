/*
 * Compiles Visual Basic source in one of two ways. Compile parses the stored code with Roslyn and
 * emits it against the stored metadata references, either into memory or to a file. CompileV2
 * compiles the wrapper class's code with the CodeDom VBCodeProvider and instantiates it. Compile
 * needs the code-and-references constructor and CompileV2 needs the wrapper constructor, since
 * each constructor fills only the fields its own path reads. The Roslyn paths record diagnostics
 * for GetEmitDiagnosticInfos, while CompileV2 reports through the messages list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObviVan.Smse.Interface;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;
using NetOffice.WordApi;

namespace ObviVan.Smse.CodeAnalysis
{
    public class ScriptUnitCompilationService
    {
        private readonly IEnumerable<PortableExecutableReference> _includedAssemblyRefs;
        private readonly string _code;
        /// <summary>
        /// Set only by the Roslyn Compile overloads, so it stays null after CompileV2.
        /// </summary>
        private List<IDiagnosticInfo> _emitDiagnostics;
        private HardcodedWrapperClassHelper _wrapperClass;

        public ScriptUnitCompilationService(HardcodedWrapperClassHelper wrapperClass)
        {
            _wrapperClass = wrapperClass;
        }
        
        public ScriptUnitCompilationService(string code,
            IEnumerable<PortableExecutableReference> includedAssemblyLocations)
        {
            _code = code;
            _includedAssemblyRefs = includedAssemblyLocations;
        }
        
        /// <summary>
        /// Compiles in memory with the wrapper's references. Only errors, not warnings, are added
        /// to messages. Instantiation is still attempted after errors, and any exception there
        /// becomes a message with a null result.
        /// </summary>
        public IScriptUnit CompileV2(string assemblyName, ref List<string> messages)
        {

            IScriptUnit result = null;
            using (var provider = new Microsoft.VisualBasic.VBCodeProvider())
            {
                var param = new System.CodeDom.Compiler.CompilerParameters {GenerateInMemory = true};
                foreach (var reference in _wrapperClass.References)
                {
                    param.ReferencedAssemblies.Add(reference);
                }
                
                var compilerResults = provider.CompileAssemblyFromSource(
                    param,
                    _wrapperClass.FullValidationCode
                    );

                if (compilerResults?.Errors.HasErrors == true)
                {
                    foreach (System.CodeDom.Compiler.CompilerError cerr in compilerResults.Errors)
                    {
                        if(!cerr.IsWarning)messages.Add(cerr.ErrorText);
                    }
                }

                try
                {
                    // For example, "Script.Unit.dll" becomes "Script.Unit", which is then used as
                    // a full type name. A name without ".dll" makes LastIndexOf return -1,
                    // Substring throws, and the catch records the message.
                    var dllNameTrimmed = assemblyName.Substring(0, assemblyName.LastIndexOf(".dll"));
                    result = compilerResults?.CompiledAssembly.CreateInstance(dllNameTrimmed) as IScriptUnit;
                }
                catch (Exception e)
                {
                    messages.Add(e.Message);
                }
            }

            return result;
        }
         
        public (byte[] AssemblyBytes, byte[] PdbBytes)? Compile(string assemblyName)
        {
            byte[] assemblyBytes = null;
            byte[] pdbBytes = null;

            // An empty reference list returns null instead of a pair, so callers can tell it apart
            // from a failed emit.
            if (!_includedAssemblyRefs.Any()) return null;
            

            var syntaxTree = VisualBasicSyntaxTree.ParseText(
                _code,
                new Microsoft.CodeAnalysis.VisualBasic.VisualBasicParseOptions(Microsoft.CodeAnalysis.VisualBasic.LanguageVersion.Latest));

            var compilation = VisualBasicCompilation.Create(assemblyName, new[] {syntaxTree},
                _includedAssemblyRefs,
                new VisualBasicCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

            using (var assemblyMemoryStream = new MemoryStream())
            {
                using (var pdbMemoryStream = new MemoryStream())
                {
                    var result =
                        compilation.Emit(assemblyMemoryStream, pdbMemoryStream);

                    // Diagnostics are recorded whether or not the emit succeeded.
                    _emitDiagnostics =
                        result.Diagnostics
                            .Select(d => d.AsDiagnostic())
                            .ToList();

                    // The arrays are filled only on success, so a failed emit returns a pair of
                    // nulls.
                    if (result.Success)
                    {
                        assemblyMemoryStream.Seek(0, SeekOrigin.Begin);
                        pdbMemoryStream.Seek(0, SeekOrigin.Begin);

                        pdbBytes = pdbMemoryStream.ToArray();
                        assemblyBytes = assemblyMemoryStream.ToArray();
                    }
                }
            }

            return (assemblyBytes, pdbBytes);
        }

        public String Compile(string assemblyName, String path)
        {
            if (!_includedAssemblyRefs.Any()) return null;
            

            SyntaxTree syntaxTree = VisualBasicSyntaxTree.ParseText(
                _code,
                new Microsoft.CodeAnalysis.VisualBasic.VisualBasicParseOptions(Microsoft.CodeAnalysis.VisualBasic.LanguageVersion.Latest));

            Microsoft.CodeAnalysis.VisualBasic.VisualBasicCompilation compilation = VisualBasicCompilation.Create(assemblyName, new[] {syntaxTree},
                _includedAssemblyRefs,
                new VisualBasicCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

            // For example, "out/a.dll" gives "out/a.pdb" and "out/a.xml"; the PDB and XML
            // documentation are written beside the assembly.
            var pdbPath = Path.ChangeExtension(path, "pdb");
            var xmlPath = Path.ChangeExtension(path, "xml");
            // An empty path returns null without emitting, and the diagnostics from any earlier
            // call are left in place.
            if (!String.IsNullOrEmpty(path))
            {
                // The path is returned only when the emit succeeded; otherwise null, and the
                // diagnostics tell why.
                var result =
                    compilation.Emit(
                    path,
                        pdbPath, xmlPath);

                _emitDiagnostics =
                    result.Diagnostics
                        .Select(d => d.AsDiagnostic())
                        .ToList();
                return result.Success ? path : null;
            }

            return null;
        }
        
        

        public List<IDiagnosticInfo> GetEmitDiagnosticInfos()
        {
            // Never returns null: before any Roslyn compile it returns an empty list.
            return _emitDiagnostics ?? new List<IDiagnosticInfo>();
        }
    }
}
