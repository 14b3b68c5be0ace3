/*
 * Each test starts its own Driver from host-style parameters and follows one job through Driver
 * calls in the order the host makes them. It then checks files under Root, registry values, or the
 * Word object the compiled unit holds. Several tests write keys under HKEY_CLASSES_ROOT and
 * HKEY_CURRENT_USER and delete them in finally blocks, so the tests need write access to the
 * registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using ObviVan.Smse.CodeAnalysis;
using ObviVan.Smse.Interface;
using Xunit;
using Word = NetOffice.WordApi;

namespace ObviVan.Smse.Tests
{
    public class HostedJobsTests : HostTest
    {
        // Set-up opens the working copy; grading reads it and checks it against the orange text.
        public const string CheckLetter = @"
If Not CBool(Parameters(0)) Then
    MyOfficeApp.Documents.Open(CType(Parameters(1), List(Of String))(0))
    Return True
End If
Dim text As String = System.IO.File.ReadAllText(MyOfficeApp.ActiveDocument.FullName)
Return New Object() { text.Contains(CType(Parameters(2), List(Of String))(0)), text, CType(Parameters(3), List(Of String))(0) }";

        private static Word.Application WordOf(Driver driver)
        {
            // This reaches the Word Application held by the compiled unit, so tests can inspect
            // the documents and window state the jobs changed.
            return driver.GetInstance<IScriptAuthoringWithApp<Word.Application>>().MyOfficeApp;
        }

        [Fact]
        public void VersionQueryStartsTheProgramOrReadsItsRegistryKey()
        {
            // With getSoftwareVersion set, Invoke hands back an object holding two functions
            // instead of a Driver, which is why Start is not used here.
            var functions = new Startup().Invoke(Js(new { getSoftwareVersion = true })).Result;
            var fromProgram = (Func<object, Task<object>>)Prop(functions, "getSoftwareVersion");
            var fromRegistry = (Func<object, Task<object>>)Prop(functions, "getSoftwareVersionFromRegistry");

            // With no Word running, the query starts one to read "1.0" and leaves none active
            // afterwards.
            var word = fromProgram("WORD").Result;
            Assert.Equal(true, Prop(word, "success"));
            Assert.Equal("1.0", Prop(word, "version"));
            Assert.Null(Word.Application.GetActiveInstance(false));
            // With a Word already running, the query attaches to it and leaves it running, so the
            // same instance is still the active one.
            var running = new Word.Application();
            Assert.Equal("1.0", Prop(fromProgram("WORD").Result, "version"));
            Assert.Same(running, Word.Application.GetActiveInstance(false));
            running.Dispose();

            // The registry query reads CurVer under HKEY_CLASSES_ROOT. "Word.Application.16" gives
            // version "16", and the lowercase "word" shows that the name is matched without regard
            // to case.
            using (var key = Registry.ClassesRoot.CreateSubKey("Word.Application\\CurVer"))
                key.SetValue("", "Word.Application.16");
            try
            {
                Assert.Equal("16", Prop(fromRegistry("word").Result, "version"));
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree("Word.Application", false);
            }

            // An empty name is refused with this message before any lookup.
            Assert.Equal("the application argument is null or undefined", Prop(fromProgram("").Result, "message"));
            // An unknown name parses to NONE, and the failure message names that member.
            var unknown = fromRegistry("Notepad").Result;
            Assert.Equal(false, Prop(unknown, "success"));
            Assert.Contains("'NONE'", (string)Prop(unknown, "message"));
        }

        [Fact]
        public void ResolverLoadsOwnAndListedAssembliesFromTheLibraryFolder()
        {
            var folder = Path.GetDirectoryName(typeof(Driver).Assembly.Location);
            var copy = Path.Combine(folder, "ObviVan.Smse.Copy.dll");
            // A renamed copy of the interface assembly placed beside the library is found from its
            // name alone. The copy is deleted even when the assertion fails.
            File.Copy(typeof(IScriptUnit).Assembly.Location, copy, true);
            try
            {
                Assert.NotNull(Startup.CurrentDomain_AssemblyResolve(null, new ResolveEventArgs("ObviVan.Smse.Copy, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null")));
            }
            finally
            {
                File.Delete(copy);
            }

            // OWC10Api resolves although the test places no file for it, while an unlisted name
            // gives null.
            Assert.Equal("OWC10Api", Startup.CurrentDomain_AssemblyResolve(null, new ResolveEventArgs("OWC10Api, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"))?.GetName().Name);
            Assert.Null(Startup.CurrentDomain_AssemblyResolve(null, new ResolveEventArgs("Unlisted, Version=1.0.0.0")));
        }

        [Fact]
        public void WordTestCompilesSetsUpAndGradesItsQuestions()
        {
            // The file goes under the en-US folder, the language the driver is started with.
            ArchiveFile("q1/letter.docx", "Dear Sir, thank you.");
            var driver = Start(new
            {
                application = "word", testId = 7, testResultId = 70, language = "en-US", workingDirectory = Working,
                resourceFolder = "", caption = "Exam",
                scripts = new object[] { new { identifier = 1, authorScript = CheckLetter }, new { identifier = 2, authorScript = "Return 42" } }
            });

            var (compiled, messages) = ((bool, List<string>))Call(driver.InitializeScriptUnit);
            Assert.True(compiled, string.Join("\n", messages));
            // The compiled class is named after the test id, so testId 7 gives DynamicTest7 in
            // ObviVan.Smse.Interop.
            Assert.Equal("ObviVan.Smse.Interop.DynamicTest7", driver.GetInstance<object>().GetType().FullName);
            Assert.Equal(true, Call(driver.AttachOrInstantiateInstance, new { force = false }));

            // Set-up copies q1/letter.docx flat into the working folder, dropping the q1 folder,
            // and returns the script's True.
            Assert.Equal(true, SetUp(driver, 1, "q1/letter.docx"));
            Assert.True(File.Exists(Path.Combine(Working, "letter.docx")));

            // Grading reads the working copy. It contains "Dear Sir", so the first item is true
            // and the third is the blue translation.
            Assert.Equal(new object[] { true, "Dear Sir, thank you.", "blue text" }, (object[])Call(driver.TryValidateScript, new { questionId = 1 }));
            Assert.Equal(true, Call(driver.QuitAndDispose));
        }

        [Fact]
        public void InitializeScriptUnitReportsCompileErrorsAndMissingScripts()
        {
            // Using an undefined name fails compilation, and one of the messages names that
            // identifier.
            var driver = Start(new { application = "WORD", testId = 8, scripts = new object[] { new { identifier = 1, authorScript = "Return NoSuchThing + 1" } } });
            var (compiled, messages) = ((bool, List<string>))Call(driver.InitializeScriptUnit);
            Assert.False(compiled);
            Assert.Contains(messages, m => m.Contains("NoSuchThing"));

            // Without scripts, initialization fails and gives exactly one fixed message.
            var empty = Start(new { application = "WORD", testId = 9 });
            var (none, noneMessages) = ((bool, List<string>))Call(empty.InitializeScriptUnit);
            Assert.False(none);
            Assert.Equal(new[] { "failed to parse paramters" }, noneMessages);
        }

        [Fact]
        public void ClosingJobsCloseTheDocumentDeleteTheWorkingFolderAndQuitTheProgram()
        {
            ArchiveFile("q1/letter.docx", "Dear Sir");
            var driver = Compiled("WORD", 10, CheckLetter);
            SetUp(driver, 1, "q1/letter.docx");
            var word = WordOf(driver);
            // After set-up, Word holds exactly one document, the opened working copy.
            Assert.Equal(1, word.Documents.Count);

            // The order matters for what is checked. Closing the documents empties Documents,
            // cleanup deletes the working folder, and CloseApp disposes the Word object.
            Assert.Equal(true, Call(driver.CloseAllActiveDocs));
            Assert.Equal(0, word.Documents.Count);
            Assert.Equal(true, Call(driver.CleanupQuestion));
            Assert.False(Directory.Exists(Working));
            Assert.Equal(true, Call(driver.CloseApp));
            Assert.True(word.IsDisposed);
            // QuitAndDispose still succeeds after CloseApp, and it drops the unit, so GetInstance
            // then gives null.
            Assert.Equal(true, Call(driver.QuitAndDispose));
            Assert.Null(driver.GetInstance<IScriptUnit>());
        }

        [Fact]
        public void MoveHostWindowNeedsAPositionAndMaximizesTheProgram()
        {
            var driver = Compiled("WORD", 11, "Return True");
            // An all-zero request is refused. A real size succeeds, but Word ends up maximized
            // rather than at the given size.
            Assert.Equal(false, Call(driver.MoveHostWindow, new { width = 0, height = 0, x = 0, y = 0 }));
            Assert.Equal(true, Call(driver.MoveHostWindow, new { width = 800, height = 600, x = 10, y = 20 }));
            Assert.Equal(Word.Enums.WdWindowState.wdWindowStateMaximize, WordOf(driver).WindowState);
            Call(driver.QuitAndDispose);
        }

        [Fact]
        public void GetErrorsReturnsWhatTheUnitCollected()
        {
            var driver = Compiled("WORD", 12, "Return True");
            // A resource missing from the archive does not fail set-up. The script still returns
            // True, and one error is collected instead.
            Assert.Equal(true, SetUp(driver, 1, "q1/missing.docx"));

            var errors = (List<IError>)Call(driver.GetErrors);

            // That single error has severity 10 and a message beginning with the copy failure
            // text.
            Assert.Equal(10, Assert.Single(errors).Severity);
            Assert.StartsWith("Failed to copy resource to working directory.", errors[0].Message);
            Call(driver.QuitAndDispose);
        }

        [Fact]
        public void DesignTestCopiesAndRefreshesItsResources()
        {
            ArchiveFile("parts/gear.dwg", "gear");
            // AUTOCAD needs no scripts: initialization gives an AutodeskScriptUnit with a fixed
            // ready message.
            var driver = Start(new { application = "AUTOCAD", testId = 13, language = "en-US", workingDirectory = Working });
            var (ready, messages) = ((bool, List<string>))Call(driver.InitializeScriptUnit);
            Assert.True(ready);
            Assert.Equal(new[] { "success. ready for interop" }, messages);
            Assert.IsType<AutodeskScriptUnit>(driver.GetInstance<object>());

            // Resources are copied flat, so parts/gear.dwg arrives as gear.dwg in the working
            // folder.
            Assert.Equal(true, Call(driver.CopyAllTestResources, new { resources = new[] { "parts/gear.dwg" } }));
            Assert.Equal("gear", File.ReadAllText(Path.Combine(Working, "gear.dwg")));
            File.WriteAllText(Path.Combine(Working, "stale.dwg"), "old");

            // Refreshing removes files that are not on the list, so stale.dwg is gone and only
            // gear.dwg remains.
            Assert.Equal(true, Call(driver.RefreshAllResources, new { resources = new[] { "parts/gear.dwg" } }));
            Assert.Equal(new[] { "gear.dwg" }, Directory.GetFiles(Working).Select(Path.GetFileName));
        }

        [Fact]
        public void DesignProgramWithoutAProgIdIsNotStartedAndItsQuestionStillOpensNothing()
        {
            var driver = Start(new { application = "THREEDSMAX", testId = 14, workingDirectory = Working });
            // The result of initialization is not checked here.
            Call(driver.InitializeScriptUnit);

            // Even when forced, no program is attached. Set-up then reports true for a question
            // with a resource and false for one without.
            Assert.Equal(false, Call(driver.AttachOrInstantiateInstance, new { force = true }));
            Assert.Equal(true, Call(driver.TryInitializeScript, new { questionId = 1, resources = new[] { "a.max" }, templates = new string[0] }));
            Assert.Equal(false, Call(driver.TryInitializeScript, new { questionId = 2, resources = new string[0], templates = new string[0] }));
        }

        [Fact]
        public void DownloadsSkipNamesThatLeadOutsideTheArchiveFolder()
        {
            var content = Path.Combine(Root, "content");
            Directory.CreateDirectory(Path.Combine(content, "docs"));
            File.WriteAllText(Path.Combine(content, "docs", "a.txt"), "sample");
            File.WriteAllText(Path.Combine(Root, "escape.txt"), "outside");
            var archive = Path.Combine(Root, "archive", "inner");
            var driver = Start(new { application = "WORD", testId = 15 });

            // docs/a.txt arrives with its docs folder kept under the archive, while
            // "../../escape.txt" climbs above archive/inner and is not written there. The call
            // still returns true.
            Assert.Equal(true, Call(driver.DownloadSampleDocs, new { sampleDocs = new[] { "docs/a.txt", "../../escape.txt" }, archiveDirector = archive, contentUrl = new Uri(content + "/").AbsoluteUri }));
            Assert.Equal("sample", File.ReadAllText(Path.Combine(archive, "docs", "a.txt")));
            Assert.False(File.Exists(Path.Combine(Root, "archive", "escape.txt")));

            var zip = Path.Combine(Root, "zips", "a.zip");
            // DownloadZip takes a file URI, creates the missing zips folder and writes the content
            // unchanged. Its reply is read through the DidRun member.
            Assert.Equal(true, Prop(Call(driver.DownloadZip, new { url = new Uri(Path.Combine(content, "docs", "a.txt")).AbsoluteUri, destination = zip }), "DidRun"));
            Assert.Equal("sample", File.ReadAllText(zip));
        }

        [Fact]
        public void OutlookQuestionSetsUpTheProfileAndRestoresItWhenOutlookCloses()
        {
            // ALLUSERSPROFILE is redirected so the profile and store copies land under Root.
            Environment.SetEnvironmentVariable("ALLUSERSPROFILE", Path.Combine(Root, "allusers"));
            ArchiveFile("mail/exam.prf", "[General]");
            ArchiveFile("mail/exam.pst", "store");
            // The CurVer entry gives version 16, which matches the Office\16.0 key the test
            // checks.
            using (var key = Registry.ClassesRoot.CreateSubKey("Outlook.Application\\CurVer"))
                key.SetValue("", "Outlook.Application.16");
            const string outlookKey = "Software\\Microsoft\\Office\\16.0\\Outlook";
            // The user's own default profile, "Mine", is set beforehand so the test can check that
            // it comes back.
            using (var key = Registry.CurrentUser.CreateSubKey(outlookKey))
                key.SetValue("DefaultProfile", "Mine");
            try
            {
                var driver = Compiled("OUTLOOK", 16, "Return CType(Parameters(1), List(Of String)).Count");
                // The script returns the resource count, 2, after set-up has copied both the .prf
                // and the .pst.
                Assert.Equal(2, SetUp(driver, 1, "mail/exam.prf", "mail/exam.pst"));

                var profileCopy = Path.Combine(Root, "allusers", "ObviVan", "Outlook", "en-US", "mail", "exam.prf");
                Assert.True(File.Exists(profileCopy));
                Assert.True(File.Exists(Path.ChangeExtension(profileCopy, ".pst")));
                using (var key = Registry.CurrentUser.OpenSubKey(outlookKey))
                    Assert.Equal("ObviVan", key.GetValue("DefaultProfile"));
                using (var key = Registry.CurrentUser.OpenSubKey(outlookKey + "\\Setup"))
                    Assert.Equal(profileCopy, ((string)key.GetValue("ImportPRF")).Replace('\\', '/'));

                // Closing the app undoes the setup: the profile copy is deleted, DefaultProfile is
                // back to "Mine", and ImportPRF is removed because the user had none.
                Call(driver.CloseApp);

                Assert.False(File.Exists(profileCopy));
                using (var key = Registry.CurrentUser.OpenSubKey(outlookKey))
                    Assert.Equal("Mine", key.GetValue("DefaultProfile"));
                using (var key = Registry.CurrentUser.OpenSubKey(outlookKey + "\\Setup"))
                    Assert.Null(key.GetValue("ImportPRF"));
            }
            finally
            {
                // Both trees are removed even when an assertion fails. The second call deletes the
                // whole 16.0 key with every value under it.
                Registry.ClassesRoot.DeleteSubKeyTree("Outlook.Application", false);
                Registry.CurrentUser.DeleteSubKeyTree("Software\\Microsoft\\Office\\16.0", false);
            }
        }
    }
}
