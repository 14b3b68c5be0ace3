using System.Collections.Generic;
using System.IO;
using Xunit;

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

        [Fact]
        public void WordTestCompilesSetsUpAndGradesItsQuestions()
        {
            ArchiveFile("q1/letter.docx", "Dear Sir, thank you.");
            var driver = Start(new
            {
                application = "word", testId = 7, testResultId = 70, language = "en-US", workingDirectory = Working,
                resourceFolder = "", caption = "Exam",
                scripts = new object[] { new { identifier = 1, authorScript = CheckLetter }, new { identifier = 2, authorScript = "Return 42" } }
            });

            var (compiled, messages) = ((bool, List<string>))Call(driver.InitializeScriptUnit);
            Assert.True(compiled, string.Join("\n", messages));
            Assert.Equal("ObviVan.Smse.Interop.DynamicTest7", driver.GetInstance<object>().GetType().FullName);
            Assert.Equal(true, Call(driver.AttachOrInstantiateInstance, new { force = false }));

            Assert.Equal(true, Call(driver.TryInitializeScript, new
            {
                questionId = 1, resources = new[] { "q1/letter.docx" }, templates = new string[0], resourceFolder = "",
                validationParamOrder = 0, savedDocPath = "", isSetParamsOnly = false, translations = Translations("Dear Sir", "blue text")
            }));
            Assert.True(File.Exists(Path.Combine(Working, "letter.docx")));

            Assert.Equal(new object[] { true, "Dear Sir, thank you.", "blue text" }, (object[])Call(driver.TryValidateScript, new { questionId = 1 }));
            Assert.Equal(true, Call(driver.QuitAndDispose));
        }

        [Fact]
        public void ScriptWithACompileErrorReportsTheCompilersMessage()
        {
            var driver = Start(new { application = "WORD", testId = 8, scripts = new object[] { new { identifier = 1, authorScript = "Return NoSuchThing + 1" } } });

            var (compiled, messages) = ((bool, List<string>))Call(driver.InitializeScriptUnit);

            Assert.False(compiled);
            Assert.Contains(messages, m => m.Contains("NoSuchThing"));
        }
    }
}
