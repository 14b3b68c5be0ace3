/*
 * Takes one question through the library in a single process. The script is added under identifier
 * 1 and built, compiled with tracing, and its diagnostics from analysis and emit are printed. The
 * compiled result is then turned into an IScriptUnitCli. Question 1 is added with its instruction
 * and its one resource, letter.docx, then printed, run for set-up, and run again with validate.
 */
using System;
using System.Collections.Generic;
using ObviVan.Smse.CodeAnalysis;
using ObviVan.Smse.Interface;

namespace LibraryExample
{
    /// <summary>
    /// Does what a .NET caller of ObviVan.Smse.CodeAnalysis does: builds a practice question class on
    /// ScriptUnitBaseCli, compiles it with Roslyn, and runs the question by id, then validates it.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Parameters(0) tells set-up from grading. When it is False, the script only reports the
        /// first resource's file name. When it is True, it answers whether that file's text
        /// contains the first entry of Parameters(2).
        /// </summary>
        private const string Script = @"
Dim file As String = CType(Parameters(1), List(Of String))(0)
Dim expected As String = CType(Parameters(2), List(Of String))(0)
If Not CBool(Parameters(0)) Then
    Return ""ready: "" & System.IO.Path.GetFileName(file)
End If
Return System.IO.File.ReadAllText(file).Contains(expected)";

        public static void Main()
        {
            var analysis = new ScriptUnitCodeAnaylsis(ESoftwareApplicaiton.WORD, "Practice.dll", "ObviVan.Practice", "PracticeTest", "ScriptUnitBaseCli");
            analysis.AddScript((1, Script)).Build();
            var compiled = analysis.CompileCodeString(trace: true);
            analysis.PrintDiagnostics();
            analysis.PrintEmitDiagnostics();

            var cli = (IScriptUnitCli)analysis.GetInstance(compiled);
            cli.AddQuestion(new Question(new (int, string)?[] { (1, "<P>Check that the letter greets <FONT color=#ffa500>Dear Ms Smith</FONT>.</P>") },
                new List<string> { "letter.docx" }, "Word", "Greeting", "letter", "", "Letters", "", "", 1, 1, 1));
            cli.PrintInstruction(1);
            Console.WriteLine("run: " + cli.RunQuestion(1));
            Console.WriteLine("validate: " + cli.RunQuestion(1, validate: true));
        }
    }
}
