/*
 * Builds a Visual Basic question class around a one-line script with ScriptUnitCodeAnaylsis,
 * compiles it in memory or to a file, loads an instance, and drives that instance through
 * IScriptUnitCli and IScriptAuthoring. Analysis registers the script as question 1 for Word and
 * calls Build before returning, so CodeString can be read at once. Printed captures what
 * console-writing calls print. The remaining tests end a running process by program name and check
 * how TypeSyntaxFactory writes type names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using ObviVan.Smse.CodeAnalysis;
using ObviVan.Smse.Interface;
using Xunit;
using Word = NetOffice.WordApi;

namespace ObviVan.Smse.Tests
{
    public class LibraryJobsTests : HostTest
    {
        // Echoes what RunQuestion hands the script: the flag, the working files and the orange texts.
        private const string Practice = @"Return String.Join(""|"", New String() { Parameters(0).ToString(), CType(Parameters(1), List(Of String)).Count.ToString(), String.Join("","", CType(Parameters(2), List(Of String))) })";

        /// <summary>
        /// The namespace and class name given here are what the loaded instance's full type name is
        /// checked against, and ScriptUnitBaseCli is the base the generated class inherits.
        /// </summary>
        private static ScriptUnitCodeAnaylsis Analysis(string script)
        {
            var analysis = new ScriptUnitCodeAnaylsis(ESoftwareApplicaiton.WORD, "Practice.dll", "ObviVan.Practice", "PracticeTest", "ScriptUnitBaseCli");
            analysis.AddScript((1, script)).Build();
            return analysis;
        }

        /// <summary>
        /// Console.Out is process-wide, so it is restored in finally; otherwise an action that
        /// throws would leave every later console write going into this writer.
        /// </summary>
        private static string Printed(Action action)
        {
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(previous); }
            return writer.ToString();
        }

        [Fact]
        public void CodeAnalysisBuildsCompilesAndLoadsAQuestionClass()
        {
            var analysis = Analysis(Practice);
            Assert.Contains("Inherits ScriptUnitBaseCli(Of NetOffice.WordApi.Application)", analysis.CodeString);
            Assert.Contains("AddValidateFunc(1, AddressOf Question1)", analysis.CodeString);

            var compiled = analysis.CompileCodeString();
            Assert.DoesNotContain(analysis.EmitDiagnostics, d => d.Severity == "Error");
            var unit = analysis.GetInstance(compiled);
            Assert.Equal("ObviVan.Practice.PracticeTest", unit.GetType().FullName);

            // The output folder is created first because the file compile writes into it.
            var path = Path.Combine(Root, "Practice.dll");
            Directory.CreateDirectory(Root);
            // Under Mono the file's emit stops at its Windows PDB, which has no writer there; a
            // failed emit gives no path.
            var written = analysis.CompileCodeString(path);
            Assert.Equal(analysis.EmitDiagnostics.Any(d => d.Severity == "Error") ? null : path, written);

            // With no base class given, DynamicQuestionBuilder writes a plain partial class with
            // no Inherits line.
            var plain = new DynamicQuestionBuilder().AddNamespace("ObviVan.Practice").AddClass("Plain").Build();
            Assert.Contains("Partial Public Class Plain", plain);
            Assert.DoesNotContain("Inherits", plain);

            // An undeclared name gives exactly one error, and each later step then yields null:
            // the file compile, the in-memory assembly bytes and the loaded instance.
            var broken = Analysis("Return NoSuchThing");
            Assert.Null(broken.CompileCodeString(path));
            Assert.Null(broken.CompileCodeString().Value.AssemblyBytes);
            var error = Assert.Single(broken.EmitDiagnostics, d => d.Severity == "Error");
            Assert.Equal("BC30451", error.Code);
            Assert.Contains("BC30451", Printed(() => broken.PrintEmitDiagnostics()));
            Assert.Null(broken.GetInstance(broken.CompileCodeString()));
        }

        [Fact]
        public void PracticeQuestionsRunByIdThenValidate()
        {
            ArchiveFile("q1/a.docx", "sample");
            // The instance is loaded by a second analysis of the same script, from the first
            // analysis's compiled result.
            var cli = (IScriptUnitCli)Analysis(Practice).GetInstance(Analysis(Practice).CompileCodeString());
            // Instruction 1 holds one orange FONT tag, Hello, which the Practice script returns as
            // its third part; a.docx is looked up under the archived folder q1.
            cli.AddQuestion(new Question(new (int, string)?[] { (1, "<P>Type <FONT color=#ffa500>Hello</FONT> here</P>") }, new List<string> { "a.docx" },
                "Word", "Greeting", "q1", "", "", "", "", 1, 1, 1));

            // Tags are stripped and the line is printed with three leading spaces; only the
            // trailing line break is trimmed.
            Assert.Equal("   Type Hello here", Printed(() => cli.PrintInstruction(1)).Trim('\r', '\n'));
            // Without validate the flag is False, one working file is passed and the orange text
            // is Hello, giving False|1|Hello. The run also copies a.docx into ObviVanTemplates
            // under the user's Documents folder in Root.
            Assert.Equal("False|1|Hello", cli.RunQuestion(1));
            Assert.Equal("sample", File.ReadAllText(Path.Combine(Root, "user", "Documents", "ObviVanTemplates", "a.docx")));
            Assert.Equal("True|1|Hello", cli.RunQuestion(1, validate: true));
            // An id with no question gives a boxed false rather than a string.
            Assert.Equal(false, cli.RunQuestion(2));
        }

        [Fact]
        public void AuthoringCallsChangeTheProgramTheScriptWorksIn()
        {
            var unit = Analysis("Return True").GetInstance(Analysis("Return True").CompileCodeString());
            var authoring = (IScriptAuthoring)unit;
            Assert.True(unit.AttachOrInstantiateHost("Exam"));
            var word = ((IScriptAuthoringWithApp<Word.Application>)unit).MyOfficeApp;
            var original = Path.Combine(Root, "letter.docx");
            File.WriteAllText(original, "text");
            word.Documents.Open(original);

            authoring.MaximizeApp();
            Assert.Equal(Word.Enums.WdWindowState.wdWindowStateMaximize, word.WindowState);
            Assert.True(word.Visible);
            authoring.MinimizeApp();
            Assert.Equal(Word.Enums.WdWindowState.wdWindowStateMinimize, word.WindowState);
            authoring.NormalizeApp();
            Assert.Equal(Word.Enums.WdWindowState.wdWindowStateNormal, word.WindowState);

            // SaveAs writes the open letter.docx content to the new path and leaves Word's alerts
            // at wdAlertsAll.
            authoring.SaveAs(Path.Combine(Root, "answer.docx"));
            Assert.Equal("text", File.ReadAllText(Path.Combine(Root, "answer.docx")));
            Assert.Equal(Word.Enums.WdAlertLevel.wdAlertsAll, word.DisplayAlerts);

            authoring.SetUserSavePath("");
            Assert.Equal("", authoring.GetUserSavePath());
            authoring.SetUserSavePath("/saved/here");
            Assert.Equal("/saved/here", authoring.GetUserSavePath());

            Assert.Equal("Exam", word.Caption);
            // The caption set when attaching stays; SetCaption leaves Exam in place.
            authoring.SetCaption("Word");
            Assert.Equal("Exam", word.Caption);

            authoring.Bag["seen"] = 1;
            Assert.Equal(1, authoring.Bag["seen"]);
            authoring.Translation[ETranslationLocation.BLUE] = new List<string> { "blue" };
            Assert.Equal("blue", authoring.Translation.Get(ETranslationLocation.BLUE, 0));
            unit.Dispose();
        }

        [Fact]
        public void KillProcessEndsTheProgramsProcessesByName()
        {
            Directory.CreateDirectory(Root);
            var program = Path.Combine(Root, "excel");
            // A copy of /bin/sleep named excel is made executable and started for 60 seconds; the
            // 5 second wait passes only if KillProcess matched it by name and ended it.
            File.Copy("/bin/sleep", program);
            Process.Start("chmod", $"+x \"{program}\"").WaitForExit();
            var process = Process.Start(program, "60");

            SoftwareDiscovery.KillProcess(ESoftwareApplicaiton.EXCEL).Wait();

            Assert.True(process.WaitForExit(5000));
        }

        [Fact]
        public void TypeSyntaxFactoryNamesTypesInVisualBasic()
        {
            // AsTypeString writes generics with angle brackets, qualifies only non-generic names
            // such as System.String, and joins nested types with a dot. AsTypeSyntax gives the
            // fully qualified Visual Basic (Of ...) form, and GetTypeSyntax uses the names exactly
            // as passed.
            Assert.Equal("System.String", typeof(string).AsTypeString());
            Assert.Equal("Dictionary<System.String,List<System.Int32>>", typeof(Dictionary<string, List<int>>).AsTypeString());
            Assert.Equal("System.Collections.Generic.List(Of System.Int32)", typeof(List<int>).AsTypeSyntax().NormalizeWhitespace().ToString());
            Assert.Equal("System.Environment.SpecialFolder", typeof(Environment.SpecialFolder).AsTypeString());
            Assert.Equal("Dictionary<System.String,System.Int32>.KeyCollection", typeof(Dictionary<string, int>.KeyCollection).AsTypeString());
            Assert.Equal("System.Collections.Generic.Dictionary(Of System.String, System.Int32).KeyCollection", typeof(Dictionary<string, int>.KeyCollection).AsTypeSyntax().NormalizeWhitespace().ToString());
            Assert.Equal("Dictionary(Of String, List(Of Integer))", TypeSyntaxFactory.GetTypeSyntax("Dictionary", TypeSyntaxFactory.GetTypeSyntax("String"), TypeSyntaxFactory.GetTypeSyntax("List", "Integer")).NormalizeWhitespace().ToString());
        }
    }
}
