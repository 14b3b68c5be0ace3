/*
 * Assembles Visual Basic source for a script unit, compiles it through
 * ScriptUnitCompilationService and loads the result as an IScriptUnit. The constructor first
 * collects metadata references from the assemblies of a fixed type list and from files beside the
 * interface assembly. It then seeds a DynamicQuestionBuilder, either with the text of a provided
 * code file or with imports, a namespace and a class for the host application. AddScript and Build
 * forward to that builder, and the compile overloads read its code through CodeString. Each
 * compile replaces EmitDiagnostics, and GetInstance turns the compiled bytes or file into an
 * instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObviVan.Smse.Interface;
using Microsoft.CodeAnalysis;
using Microsoft.Win32;
using NetOffice.AccessApi.Enums;
using NetOffice.ExcelApi.Enums;
using NetOffice.OutlookApi.Enums;
using NetOffice.PowerPointApi.Enums;
using NetOffice.WordApi.Enums;

namespace ObviVan.Smse.CodeAnalysis
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets callers in another AppDomain use an instance through a
    /// proxy instead of a copy.
    /// </summary>
    public class ScriptUnitCodeAnaylsis : MarshalByRefObject, IScriptUnitCodeAnalysis
    {
        /// <summary>
        /// Picks which host-specific imports InitializeBuilder adds and which NetOffice Application
        /// type becomes the base class's generic argument.
        /// </summary>
        private readonly ESoftwareApplicaiton _hostApplication;
        /// <summary>
        /// LoadAllAssemblyRefs reads only the type of each entry and takes its assembly's file
        /// location. Entries that repeat a type, such as the aliased pairs, therefore collapse into
        /// the same reference.
        /// </summary>
        private readonly List<(Type type, string assemblyAlias)> _assembliesTypes =
            new List<(Type, string)>
            {
                (typeof (string), null),
                (typeof(ScriptUnitCodeAnaylsis), null),
                (typeof(System.Xml.Serialization.XmlAnyAttributeAttribute), null),
                (typeof(System.IO.FileLoadException), null),
                (typeof(System.Linq.Enumerable), null),
                (typeof(System.Reflection.AmbiguousMatchException), null),
                (typeof(System.Diagnostics.Trace), null),
                (typeof(System.Collections.Generic.KeyNotFoundException), null),
                (typeof(System.Text.RegularExpressions.Regex), null),
                (typeof(System.Runtime.Serialization.Formatter), null),
                (typeof(Tuple), null),
                (typeof(Microsoft.VisualBasic.Constants), null),
                (typeof(ESoftwareApplicaiton), null),
                (typeof(NetOffice.COMObject), null),
                (typeof(NetOffice.OfficeApi.Enums.MsoAlignCmd), null),
                
                (typeof(NetOffice.WordApi.Application), null),
                (typeof(NetOffice.WordApi.Application), "Word"),
                (typeof(NetOffice.WordApi.Enums.WdColor), null),
                (typeof(NetOffice.WordApi.Enums.WdColor), "WordEnums"),
                
                (typeof(NetOffice.ExcelApi.Application), null),
                (typeof(NetOffice.ExcelApi.Application), "Excel"),
                (typeof(NetOffice.ExcelApi.Enums.Constants), null),
                (typeof(NetOffice.ExcelApi.Enums.Constants), "ExcelEnums"),
                
                (typeof(NetOffice.PowerPointApi.Application), null), 
                (typeof(NetOffice.PowerPointApi.Application), "PowerPoint"),
                (typeof(NetOffice.PowerPointApi.Enums.PpActionType), null),
                (typeof(NetOffice.PowerPointApi.Enums.PpActionType), "PowerPointEnums"),
                
                (typeof(NetOffice.OutlookApi.Application), null),
                (typeof(NetOffice.OutlookApi.Application), "Outlook"),
                (typeof(NetOffice.OutlookApi.Enums.OlAlign), null),
                (typeof(NetOffice.OutlookApi.Enums.OlAlign), "OutlookEnums"),
                
                (typeof(NetOffice.AccessApi.Application), null),
                (typeof(NetOffice.AccessApi.Application), "Access"),
                
                (typeof(NetOffice.AccessApi.Enums.AcView), null),
                (typeof(NetOffice.AccessApi.Enums.AcView), "AccessEnums"),
                
                (typeof(NetOffice.DAOApi.Error), "DAO")
            };

        /// <summary>
        /// Passed to the compiler as the assembly name; CompileV2 also strips ".dll" from it to get
        /// the type name to instantiate.
        /// </summary>
        private readonly string _generatedAssemblyName;


        private readonly string _generatedClassName;
        private readonly string _generatedNamespaceName;

        /// <summary>
        /// Set once by InitializeBuilder during construction; CodeString, Diagnostics, AddScript
        /// and Build all go through it.
        /// </summary>
        private DynamicQuestionBuilder _builder;

        /// <summary>
        /// Fields are assigned before InitializeBuilder runs because it reads the host application,
        /// namespace and class name. References are loaded first, while MetadataAssemblyReferences
        /// is still null, so their guard does not return early.
        /// </summary>
        public ScriptUnitCodeAnaylsis(
            ESoftwareApplicaiton application,
            string generatedAssemblyName,
            string generatedNamespaceName,
            string generatedClassName,
            string scriptUnitBaseClass = "ScriptUnitBase",
            string providedAssemblyCodeFile = null
        )
        {
            
            _hostApplication = application;
            _generatedAssemblyName = generatedAssemblyName; 
            _generatedNamespaceName = generatedNamespaceName;
            _generatedClassName = generatedClassName;

            // Starts empty so that PrintEmitDiagnostics prints nothing before the first compile.
            EmitDiagnostics = new List<IDiagnosticInfo>();

            LoadAllAssemblyRefs();
            
            InitializeBuilder(scriptUnitBaseClass, providedAssemblyCodeFile);
        }
        
        /// <summary>
        /// Read at each compile call, so methods added later only appear in later compiles.
        /// </summary>
        public string CodeString => _builder.Code;

        public IEnumerable<IDiagnosticInfo> Diagnostics => _builder.Diagnostics;

        /// <summary>
        /// Each compile replaces this list instead of appending to it, so it only holds the
        /// diagnostics of the most recent compile.
        /// </summary>
        public List<IDiagnosticInfo> EmitDiagnostics { get; private set; }

        public List<PortableExecutableReference> MetadataAssemblyReferences { get; private set; }

        /// <summary>
        /// Forwards each (int, string) pair to the builder in argument order. An empty call adds
        /// nothing, and the method returns this so calls can be chained.
        /// </summary>
        public IScriptUnitCodeAnalysis AddScript(params (int, string)[] args)
        {
            foreach (var (i, s) in args)
            {
                _builder.AddAuthorMethod(i, s);
            }
            return this;
        }

        public void Build()
        {
            _builder.Build();
        }

        /// <summary>
        /// Uses neither CodeString nor MetadataAssemblyReferences: the wrapper class supplies both
        /// the source and the references, compiler errors are appended to messages, and the
        /// resulting instance is returned directly.
        /// </summary>
        public IScriptUnit CompileCodeStringV2(ref List<string> messages, HardcodedWrapperClassHelper wrapperClass, bool trace = false)
        {
            var service = new ScriptUnitCompilationService(wrapperClass);
            var unit = service.CompileV2(_generatedAssemblyName, ref messages);
            EmitDiagnostics = service.GetEmitDiagnosticInfos();
            return unit;
        }
       
        /// <summary>
        /// Returns null when there are no references, and a pair of null arrays when the emit
        /// failed. In that case trace prints 0 as the length.
        /// </summary>
        public (byte[] AssemblyBytes, byte[] PdbBytes)? CompileCodeString(bool trace = false)
        {
            var service = new ScriptUnitCompilationService(CodeString, MetadataAssemblyReferences);
            var bytes = service.Compile(_generatedAssemblyName); 
            EmitDiagnostics = service.GetEmitDiagnosticInfos();
            if(trace) Console.WriteLine($@"compiled bytes: {bytes?.AssemblyBytes?.Length ?? 0}");
            return bytes;
        }
        
        /// <summary>
        /// Writes the assembly plus .pdb and .xml files beside the given path. It returns that path
        /// on success and null on failure or when the path is empty.
        /// </summary>
        public String CompileCodeString(String generatedAssemblyPath, bool trace = false)
        {
            var service = new ScriptUnitCompilationService(CodeString, MetadataAssemblyReferences);
            var compiledPath = service.Compile(_generatedAssemblyName, generatedAssemblyPath);
            EmitDiagnostics = service.GetEmitDiagnosticInfos();
            if(trace) Console.WriteLine(@"compiled path: " + compiledPath);
            return compiledPath;
        }

        /// <summary>
        /// Bytes take priority over the path. Loading failures, type enumeration failures and the
        /// four handled construction failures are written to the console and give null. The
        /// instance is created from the first type the assembly reports.
        /// </summary>
        public IScriptUnit GetInstance((byte[] AssemblyBytes, byte[] PdbBytes)? assemblyBytes = null, string path = null)
        {
            // With neither bytes nor a path, for example (null, ""), there is nothing to load, so
            // the method returns at once without logging.
            if (assemblyBytes == null && string.IsNullOrEmpty(path)) return null;
            System.Reflection.Assembly assembly = null;
            try
            {
                

                // A pair holding null arrays, as Compile returns after a failed build, falls
                // through to the path.
                if ((assemblyBytes?.AssemblyBytes?.Length ?? 0) != 0)
                {
                    // The PDB bytes are loaded along with the assembly so that its debug symbols
                    // are available.
                    assembly = System.Reflection.Assembly.Load(assemblyBytes?.AssemblyBytes,
                        assemblyBytes?.PdbBytes);
                }
                else if(!String.IsNullOrEmpty(path))
                {
                    // LoadFile loads from the exact path given.
                    assembly = System.Reflection.Assembly.LoadFile(path);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            // Covers a load that threw, and a bytes pair with empty arrays together with an empty
            // path, where neither branch ran.
            if (assembly == null)
            {
                Console.WriteLine("cannot load assembly");
                return null;
            }
            
            
            //Collect metadata for all the types defined in that assembly
            Type[] types = null;
            try
            {
                // GetTypes throws, for example ReflectionTypeLoadException, when some types cannot
                // be loaded. The exception is logged and types stays null.
                types = assembly.GetTypes();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            if (types == null || types.Length < 1)
            {
                Console.WriteLine("cant find type in loaded assembly");
                return null;
            }
            
            // With a single generated class, that class is types[0]; with more types, the order
            // GetTypes returns decides. The as cast yields null without throwing when the type
            // does not implement IScriptUnit.
            try
            {
                //Create an instance of the first type in the assembly
                return Activator.CreateInstance(types[0]) as IScriptUnit;
            }
            catch (MissingMethodException)
            {
                // Only these four exception types are turned into null; any other exception from
                // CreateInstance reaches the caller.
                Console.WriteLine("No matching constructor was found.");
                return null;
            }
            catch (System.IO.FileNotFoundException)
            {
                Console.WriteLine("<paramref name=\"typeName\" /> requires a dependent assembly that could not be found.");
                return null;
            }
            catch (System.IO.FileLoadException)
            {
                Console.WriteLine(
                    "<paramref name=\"typeName\" /> requires a dependent assembly that was found but could not be loaded." +
                    "-or-The current assembly was loaded into the reflection-only context, and <paramref name=\"typeName\" /> " +
                    "requires a dependent assembly that was not preloaded.");
                return null;
            }
            catch (System.BadImageFormatException)
            {
                Console.WriteLine("<paramref name=\"typeName\" /> requires a dependent assembly, but the file is not a valid assembly. " +
                                  "-or- <paramref name=\"typeName\" /> requires a dependent assembly that was compiled for a version of the runtime " +
                                  "that is later than the currently loaded version.");
                return null;
            }
        }

        public void PrintDiagnostics()
        {
            // Prints each builder diagnostic through its ToString.
            if (Diagnostics == null) return;
            foreach (var d in Diagnostics)
            {
                Console.WriteLine(d);
            }
        }

        /// <summary>
        /// Unless showHidden is set, entries whose DescriptorSeverity string equals "Hidden" are
        /// skipped; the comparison is exact and case-sensitive.
        /// </summary>
        public void PrintEmitDiagnostics(bool showHidden = false)
        {
            if (EmitDiagnostics == null) return;
            var ds = showHidden
                ? EmitDiagnostics
                : EmitDiagnostics.Where(d => d.DescriptorSeverity != "Hidden");
            foreach (var d in ds)
            {
                Console.WriteLine(d);
            }
        }

        /// <summary>
        /// An existing file is used verbatim, so none of the imports, namespace or class below are
        /// added to it. File.Exists returns false for null, so the default null parameter leads to
        /// the generated path.
        /// </summary>
        private void InitializeBuilder(string baseClass, string providedAssemblyCodeFile)
        {
            if (File.Exists(providedAssemblyCodeFile))
            {
                _builder = new DynamicQuestionBuilder(File.ReadAllText(providedAssemblyCodeFile));
            }
            else
            {
                // Imports shared by every host application. The last one aliases Exception to
                // System.Exception.
                _builder = new DynamicQuestionBuilder(null)
                    .AddUsing("System")
                    .AddUsing("System.Linq")
                    .AddUsing("System.Reflection")
                    .AddUsing("System.Diagnostics")
                    .AddUsing("System.Text")
                    .AddUsing("System.Text.RegularExpressions")
                    .AddUsing("System.IO")
                    .AddUsing("System.Environment")
                    .AddUsing("System.Xml")
                    .AddUsing("System.Runtime.Serialization")
                    .AddUsing("System.Xml.Serialization")
                    .AddUsing("System.Collections.Generic")
                    .AddUsing("System.Windows.Forms")
                    .AddUsing("Microsoft.VisualBasic")
                    .AddUsing("Microsoft.Win32")
                    .AddUsing("ObviVan.Smse.Interface")
                    .AddUsing("ObviVan.Smse.CodeAnalysis")
                    .AddUsing("NetOffice")
                    .AddUsing("NetOffice.OfficeApi.Enums")
                    .AddUsing("Exception = System.Exception");
                    
                // Adds both plain and aliased imports, so scripts can name Word types directly or
                // as Word.X and WordEnums.Y. Access additionally gets a DAO alias, and any other
                // enum value adds no host imports.
                switch (_hostApplication)
                {
                    case ESoftwareApplicaiton.WORD:
                        _builder.AddUsing("Word = NetOffice.WordApi")
                            .AddUsing("NetOffice.WordApi")
                            .AddUsing("WordEnums = NetOffice.WordApi.Enums")
                            .AddUsing("NetOffice.WordApi.Enums");
                        break;
                    case ESoftwareApplicaiton.EXCEL:
                        _builder.AddUsing("Excel = NetOffice.ExcelApi")
                            .AddUsing("NetOffice.ExcelApi")
                            .AddUsing("ExcelEnums = NetOffice.ExcelApi.Enums")
                            .AddUsing("NetOffice.ExcelApi.Enums");
                        break;
                    case ESoftwareApplicaiton.OUTLOOK:
                        _builder.AddUsing("Outlook = NetOffice.OutlookApi")
                            .AddUsing("NetOffice.OutlookApi")
                            .AddUsing("OutlookEnums = NetOffice.OutlookApi.Enums")
                            .AddUsing("NetOffice.OutlookApi.Enums");
                        break;
                    case ESoftwareApplicaiton.POWERPOINT:
                        _builder.AddUsing("PowerPoint = NetOffice.PowerPointApi") 
                            .AddUsing("NetOffice.PowerPointApi")
                            .AddUsing("PowerPointEnums = NetOffice.PowerPointApi.Enums")
                            .AddUsing("NetOffice.PowerPointApi.Enums");
                        break;
                    case ESoftwareApplicaiton.ACCESS:
                        _builder.AddUsing("Access = NetOffice.AccessApi")
                            .AddUsing("NetOffice.AccessApi") 
                            .AddUsing("AccessEnums = NetOffice.AccessApi.Enums")
                            .AddUsing("NetOffice.AccessApi.Enums")
                            .AddUsing("DAO = NetOffice.DAOApi");
                        break;
                }
                // The namespace and class are added after all imports are in place.
                _builder.AddNamespace(_generatedNamespaceName);
                // Uses Visual Basic generic syntax: a namespace N returned by GetNetOfficeNs with
                // the default base gives "ScriptUnitBase(Of N.Application)".
                _builder.AddClass(_generatedClassName, baseClass + $"(Of {_hostApplication.GetNetOfficeNs()}.Application)");
            }
        }

        /// <summary>
        /// Returns early if references already exist. Otherwise it builds a de-duplicated set of
        /// file paths and turns each one into a metadata reference. A path that does not exist
        /// makes CreateFromFile throw, which fails the constructor.
        /// </summary>
        private void LoadAllAssemblyRefs()
        {
            if (MetadataAssemblyReferences?.Any() == true) return;
            
            // Blank locations, which assemblies loaded without a file report, are dropped. The
            // fixed core assemblies are appended after the de-duplication step, so they may repeat
            // entries.
            IEnumerable<string> allLocationsRequired = _assembliesTypes
                .Select(a => a.type.Assembly.Location)
                .Distinct()
                .Where(loc=> !string.IsNullOrWhiteSpace(loc))
                .Concat(new[]
                {
                    // mscorlib
                    typeof(System.Runtime.AssemblyTargetedPatchBandAttribute).Assembly.Location,
                    
                    
                    // System.Object
                    typeof(object).Assembly.Location,
                    
                    // System.Windows.Forms.MessageBox
                    typeof(System.Windows.Forms.MessageBox).Assembly.Location,
                    
                    typeof(Microsoft.Win32.Registry).Assembly.Location
                });
            // The HashSet removes any duplicates that the appended core locations reintroduced.
            var allHashedLocations = new HashSet<string>(allLocationsRequired);

            // Finds the interface assembly's file; its folder is where the extra dependency files
            // are looked up.
            var inter = allHashedLocations.FirstOrDefault(location => location.EndsWith("ObviVan.Smse.Interface.dll"));

            // If the interface assembly is not among the locations, none of the extra files below
            // are added.
            if (!string.IsNullOrEmpty(inter))
            {
            

                var root = Path.GetDirectoryName(inter);

                if (root != null)
                {
                    // These files are not reachable through the type list, so they are resolved by
                    // name in the interface assembly's folder. The set ignores any path that is
                    // already present.
                    allHashedLocations.Add(Path.Combine(root,"ObviVan.Smse.CodeAnalysis.dll"));
                    allHashedLocations.Add(Path.Combine(root,"MSComctlLibApi.dll"));
                    allHashedLocations.Add(Path.Combine(root,"MSDATASRCApi.dll"));
                    allHashedLocations.Add(Path.Combine(root,"OfficeApi.dll"));
                    allHashedLocations.Add(Path.Combine(root,"VBIDEApi.dll"));
                    allHashedLocations.Add(Path.Combine(root,"JetBrains.Annotations.dll"));
                    allHashedLocations.Add(Path.Combine(root,"OWC10Api.dll"));
                    allHashedLocations.Add(Path.Combine(root,"stdole.dll"));
                    
                    allHashedLocations.Add(Path.Combine(root, "System.Collections.Immutable.dll"));
                    allHashedLocations.Add(Path.Combine(root, "System.Composition.AttributedModel.dll"));
                    allHashedLocations.Add(Path.Combine(root, "System.Composition.Convention.dll"));
                    allHashedLocations.Add(Path.Combine(root, "System.Composition.Hosting.dll"));
                    allHashedLocations.Add(Path.Combine(root, "System.Composition.Runtime.dll"));
                    allHashedLocations.Add(Path.Combine(root, "System.Composition.TypedParts.dll"));
                    allHashedLocations.Add(Path.Combine(root, "System.Reflection.Metadata.dll"));
                    allHashedLocations.Add(Path.Combine(root, "System.Text.Encoding.CodePages.dll"));
                    allHashedLocations.Add(Path.Combine( root, "System.Threading.Tasks.Extensions.dll"));
                }
            }
            
            
            
            // Each path becomes one PortableExecutableReference; the order follows the HashSet's
            // enumeration.
            MetadataAssemblyReferences = allHashedLocations.Select(s => MetadataReference.CreateFromFile(s))
                .ToList();
        }
    }
}
