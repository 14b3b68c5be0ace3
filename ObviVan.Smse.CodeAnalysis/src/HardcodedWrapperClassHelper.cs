/*
 * Builds the full Visual Basic source of a validation class by joining fixed text pieces, and
 * collects the assembly paths needed to compile it. The constructor runs the steps in a fixed
 * order: reference paths, shared Imports, application Imports, the class header with its base
 * type, a constructor that registers each question, one function per question, and finally the
 * joined and cleaned text. The results are read back from the public fields FullValidationCode and
 * References. Question ids come from QuestionIds, and each function body is the first script in
 * _scripts carrying the same id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using ObviVan.Smse.Interface;
using Microsoft.CodeAnalysis;
using System.IO;
using NetOffice;
using NetOffice.OfficeApi.Enums;
using NetOffice.AccessApi;
using NetOffice.DAOApi;
using NetOffice.ExcelApi;
using NetOffice.OutlookApi;
using NetOffice.PowerPointApi;
using NetOffice.WordApi;
using static System.Environment;
using Exception = System.Exception;
using Word = NetOffice.WordApi;
using Excel = NetOffice.ExcelApi;
using Outlook = NetOffice.OutlookApi;
using PowerPoint = NetOffice.PowerPointApi;
using Access = NetOffice.AccessApi;
using DAO = NetOffice.DAOApi;


namespace ObviVan.Smse.CodeAnalysis
{
    public class HardcodedWrapperClassHelper
    {
        /// <summary>
        /// Each type is listed only so that its assembly's location lands in References. The alias
        /// column is never read here, so the repeated Word, Excel and other entries with aliases
        /// add no extra paths.
        /// </summary>
        private readonly List<(Type type, string assemblyAlias)> _assembliesTypes = new List<(Type type, string assemblyAlias)>
        {
            (typeof(String), null),
            (typeof(ScriptUnitCodeAnaylsis), null),
            (typeof(XmlAnyAttributeAttribute), null),
            (typeof(FileLoadException), null),
            (typeof(Enumerable), null),
            (typeof(AmbiguousMatchException), null),
            (typeof(System.Diagnostics.Trace), null),
            (typeof(KeyNotFoundException), null),
            (typeof(System.Text.RegularExpressions.Regex), null),
            (typeof(System.Runtime.Serialization.Formatter), null),
            (typeof(System.Tuple), null),
            (typeof(Microsoft.VisualBasic.Constants), null),
            (typeof(ObviVan.Smse.Interface.ESoftwareApplicaiton), null),
            (typeof(COMObject), null),
            (typeof(MsoAlignCmd), null),

            (typeof(Word.Application), null),
            (typeof(Word.Application), "Word"),
            (typeof(Word.Enums.WdColor), null),
            (typeof(Word.Enums.WdColor), "WordEnums"),
            (typeof(Excel.Application), null),
            (typeof(Excel.Application), "Excel"),
            (typeof(Excel.Enums.Constants), null),
            (typeof(Excel.Enums.Constants), "ExcelEnums"),
            (typeof(PowerPoint.Application), null),
            (typeof(PowerPoint.Application), "PowerPoint"),
            (typeof(PowerPoint.Enums.PpActionType), null),
            (typeof(PowerPoint.Enums.PpActionType), "PowerPointEnums"),
            (typeof(Outlook.Application), null),
            (typeof(Outlook.Application), "Outlook"),
            (typeof(Outlook.Enums.OlAlign), null),
            (typeof(Outlook.Enums.OlAlign), "OutlookEnums"),
            (typeof(Access.Application), null),
            (typeof(Access.Application), "Access"),
            (typeof(Access.Enums.AcView), null),
            (typeof(Access.Enums.AcView), "AccessEnums"),
            (typeof(DAO.Error), "DAO")
        };

        /// <summary>
        /// Set by LoadFullValidationCode at the end of the constructor and holds the joined,
        /// cleaned source.
        /// </summary>
        public string FullValidationCode;
        /// <summary>
        /// Stays null unless a collected path ends with ObviVan.Smse.Interface.dll and its folder
        /// can be found.
        /// </summary>
        public List<string> References;
        /// <summary>
        /// Names the class: a TestId of 42 gives DynamicTest42, which is also the replacement text
        /// for DynamicQuestion.
        /// </summary>
        public long TestId = 0;

        public List<long> QuestionIds;

        public ESoftwareApplicaiton _app;
        /// <summary>
        /// Pairs a question id with the VB lines that become that question's function body.
        /// </summary>
        public readonly (int id, string script)[] _scripts;
        private string _commonImports;
        private string _applicationImports;
        private string _classDeclaration;
        private string _constructor;
        /// <summary>
        /// Each piece starts null and is filled once by its Load method; the final join follows the
        /// declaration order of these fields.
        /// </summary>
        private string _questionFunctions;

        /// <summary>
        /// The order matters: the class declaration, constructor and question functions read
        /// TestId, _app, QuestionIds and _scripts, so these must be assigned before the Load calls.
        /// All five pieces must exist before LoadFullValidationCode joins them and cleans them up.
        /// </summary>
        public HardcodedWrapperClassHelper(ESoftwareApplicaiton app, long testId, List<long> questionIds, (int id, string script)[] scripts)
        {
            _app = app;
            TestId = testId;
            // The caller's list is the one held. A null questionIds makes LoadConstructor throw.
            QuestionIds = questionIds;
            _scripts = scripts;
            LoadAllAssemblyRefs();
            LoadCommonImports();
            LoadApplicationImports();
            LoadClassDeclaration();
            LoadConstructor();
            LoadQuestionFunctions();
            LoadFullValidationCode();
        }

        private void LoadAllAssemblyRefs()
        {
            // Distinct drops repeated locations, for example the Word entries listed twice, and
            // the Where drops empty ones, which Assembly.Location gives for assemblies loaded from
            // memory. The four paths appended afterwards are not filtered.
            IEnumerable<string> paths = _assembliesTypes
                .Select(a => a.type.Assembly.Location)
                .Distinct()
                .Where(loc => !string.IsNullOrWhiteSpace(loc))
                .Concat(new[]
                {
                    typeof(System.Runtime.AssemblyTargetedPatchBandAttribute).Assembly.Location,
                    typeof(object).Assembly.Location,
                    typeof(System.Windows.Forms.MessageBox).Assembly.Location,
                    typeof(Microsoft.Win32.Registry).Assembly.Location,
                });

            // The set removes exact duplicates between the type-based paths and the four added
            // ones, using case-sensitive string comparison.
            var tempPathSet = new HashSet<string>(paths);

            // get the Interface location - which the CodeAnalysis will be referenced from
            string smseInterface = tempPathSet.FirstOrDefault(inter => inter.EndsWith("ObviVan.Smse.Interface.dll"));
            if (!string.IsNullOrEmpty(smseInterface))
            {
                string folder = Path.GetDirectoryName(smseInterface);
                if (folder != null)
                {
                    // add the required assemblies to compile dynamic question code
                    tempPathSet.Add(Path.Combine(folder, "ObviVan.Smse.CodeAnalysis.dll"));
                    tempPathSet.Add(Path.Combine(folder, "MSComctlLibApi.dll"));
                    tempPathSet.Add(Path.Combine(folder, "MSDATASRCApi.dll"));
                    tempPathSet.Add(Path.Combine(folder, "OfficeApi.dll"));
                    tempPathSet.Add(Path.Combine(folder, "VBIDEApi.dll"));
                    tempPathSet.Add(Path.Combine(folder, "JetBrains.Annotations.dll"));
                    tempPathSet.Add(Path.Combine(folder, "OWC10Api.dll"));
                    tempPathSet.Add(Path.Combine(folder, "stdole.dll"));
                    tempPathSet.Add(Path.Combine(folder, "System.Collections.Immutable.dll"));
                    tempPathSet.Add(Path.Combine(folder, "System.Composition.AttributedModel.dll"));
                    tempPathSet.Add(Path.Combine(folder, "System.Composition.Convention.dll"));
                    tempPathSet.Add(Path.Combine(folder, "System.Composition.Hosting.dll"));
                    tempPathSet.Add(Path.Combine(folder, "System.Composition.Runtime.dll"));
                    tempPathSet.Add(Path.Combine(folder, "System.Composition.TypedParts.dll"));
                    tempPathSet.Add(Path.Combine(folder, "System.Reflection.Metadata.dll"));
                    tempPathSet.Add(Path.Combine(folder, "System.Text.Encoding.CodePages.dll"));
                    tempPathSet.Add(Path.Combine(folder, "System.Threading.Tasks.Extensions.dll"));
                    
                    // References is assigned only inside this branch, so all of the paths above
                    // are lost when the interface assembly is not found.
                    References = tempPathSet.ToList();
                }
            }

        }

        private void LoadCommonImports()
        {
            // The leading and trailing blank lines keep these Imports apart from the pieces joined
            // before and after. Interface is bracketed because it is a reserved word in Visual
            // Basic.
            _commonImports = @"
Imports System
Imports System.Linq
Imports System.Reflection
Imports System.Diagnostics
Imports System.Text
Imports System.Text.RegularExpressions
Imports System.IO
Imports System.Environment
Imports System.Xml
Imports System.Runtime.Serialization
Imports System.Xml.Serialization
Imports System.Collections.Generic
Imports System.Windows.Forms
Imports Microsoft.VisualBasic
Imports Microsoft.Win32
Imports ObviVan.Smse.[Interface]
Imports ObviVan.Smse.CodeAnalysis
Imports NetOffice
Imports NetOffice.OfficeApi.Enums
Imports Exception = System.Exception

";
        }

        /// <summary>
        /// The += appends to a field that starts as null, and string concatenation treats null as
        /// empty. The constructor calls this only once. An application value not listed in the
        /// switch leaves these Imports null, so the class gets no application-specific Imports.
        /// </summary>
        private void LoadApplicationImports()
        {
            switch (_app)
            {
                case ESoftwareApplicaiton.WORD:
                    // Each case starts with a line break so its Imports begin on a fresh line
                    // after the shared block. Only the ACCESS case adds a DAO alias as well.
                    _applicationImports += @"
Imports Word = NetOffice.WordApi
Imports NetOffice.WordApi
Imports WordEnums = NetOffice.WordApi.Enums
Imports NetOffice.WordApi.Enums";
                    break;
                case ESoftwareApplicaiton.EXCEL:
                    _applicationImports += @"
Imports Excel = NetOffice.ExcelApi
Imports NetOffice.ExcelApi
Imports ExcelEnums = NetOffice.ExcelApi.Enums
Imports NetOffice.ExcelApi.Enums";
                    break;
                case ESoftwareApplicaiton.OUTLOOK:
                    _applicationImports += @"
Imports Outlook = NetOffice.OutlookApi
Imports NetOffice.OutlookApi
Imports OutlookEnums = NetOffice.OutlookApi.Enums
Imports NetOffice.OutlookApi.Enums";
                    break;
                case ESoftwareApplicaiton.POWERPOINT:
                    _applicationImports += @"
Imports PowerPoint = NetOffice.PowerPointApi
Imports NetOffice.PowerPointApi
Imports PowerPointEnums = NetOffice.PowerPointApi.Enums
Imports NetOffice.PowerPointApi.Enums";
                    break;
                case ESoftwareApplicaiton.ACCESS:
                    _applicationImports += @"
Imports Access = NetOffice.AccessApi
Imports NetOffice.AccessApi
Imports AccessEnums = NetOffice.AccessApi.Enums
Imports NetOffice.AccessApi.Enums
Imports DAO = NetOffice.DAOApi";
                    break;
            }
        }

        private void LoadClassDeclaration()
        {
            // The field starts null, so the first += leaves just this text. The Namespace opened
            // here is closed by LoadQuestionFunctions.
            _classDeclaration += @"
Namespace ObviVan.Smse.Interop";
            _classDeclaration += $@"
    Public Partial Class DynamicTest{TestId}";
            // An application not handled in the switch keeps the empty string as the type argument
            // below.
            String inheritFrom = "";
            switch (_app)
            {
                case ESoftwareApplicaiton.WORD:
                    inheritFrom = "NetOffice.WordApi.Application";
                    break;
                case ESoftwareApplicaiton.EXCEL:
                    inheritFrom = "NetOffice.ExcelApi.Application";
                    break;
                case ESoftwareApplicaiton.OUTLOOK:
                    inheritFrom = "NetOffice.OutlookApi.Application";
                    break;
                case ESoftwareApplicaiton.POWERPOINT:
                    inheritFrom = "NetOffice.PowerPointApi.Application";
                    break;
                case ESoftwareApplicaiton.ACCESS:
                    inheritFrom = "NetOffice.AccessApi.Application";
                    break;
            }

            // For EXCEL this gives Inherits ScriptUnitBase(Of NetOffice.ExcelApi.Application). No
            // End Class follows here, because the class stays open for the constructor and the
            // functions.
            _classDeclaration += @"
        Inherits ScriptUnitBase(Of " + inheritFrom + ")";
        }

        /// <summary>
        /// Each id registers a delegate to a function that LoadQuestionFunctions emits with the same
        /// id. Both loops walk QuestionIds in the same order, so every AddressOf has a matching
        /// Question function.
        /// </summary>
        private void LoadConstructor()
        {
            _constructor += @"
            Public Sub New()";

            foreach (var qid in QuestionIds)
            {
                // For qid 7 this emits AddValidateFunc(7, AddressOf Question7). A duplicate id
                // emits the call twice.
                _constructor += $@"
                AddValidateFunc({qid}, AddressOf Question{qid})";
            }

            _constructor += @"
            End Sub";
        }

        private void LoadQuestionFunctions()
        {
            foreach (var qid in QuestionIds)
            {
                // Every function returns Nothing while Parameters is Nothing, before any author
                // code runs. A duplicate qid emits a second function with the same name.
                _questionFunctions += $@"
                Public Function Question{qid}() As Object
                    If Parameters Is Nothing Then
                        Return Nothing
                    End If
                
                    ";

                // Only the first script with a matching id is used, and later ones are ignored.
                // With no match, null is appended, which adds nothing and leaves the function with
                // only its guard. A null _scripts makes Where throw ArgumentNullException.
                _questionFunctions += _scripts.Where(s => s.id == qid).Select(s => s.script).FirstOrDefault();
                _questionFunctions += @"
                End Function";
            }

            // Closes the class and namespace opened in LoadClassDeclaration, so the question
            // functions have to be the last piece joined.
            _questionFunctions += @"

End Class
End Namespace";
        }

        private void LoadFullValidationCode()
        {
            // The Imports come first because Visual Basic requires them before any namespace or
            // type declaration.
            FullValidationCode = _commonImports + _applicationImports 
                                                    + _classDeclaration 
                                                    + _constructor 
                                                    + _questionFunctions;
            // The cleanup runs over the whole joined text, including the Imports and generated
            // lines, not only the author scripts.
            CleanAuthorScriptCode();
        }

        private void CleanAuthorScriptCode()
        {
            String cleanedScript = FullValidationCode;
            // This is a substring replacement: with TestId 42, DynamicQuestion.Value becomes
            // DynamicTest42.Value and DynamicQuestionHelper becomes DynamicTest42Helper.
            cleanedScript = cleanedScript.Replace("DynamicQuestion", $"DynamicTest{TestId}");
            // Maps two My.Computer file calls onto System.IO.File; other My.Computer calls are
            // left as written.
            cleanedScript = cleanedScript.Replace("My.Computer.FileSystem.FileExists", "System.IO.File.Exists");
            cleanedScript = cleanedScript.Replace("My.Computer.FileSystem.DeleteFile", "System.IO.File.Delete");
            FullValidationCode = cleanedScript;
        }
    }
}
