/*
 * Checks the rule-level parts of the script library directly, without compiling anything. Covered
 * are the fixed translation slots, parsing of coloured instruction HTML, and ScriptResource
 * equality and order. Also covered are copying archived resources into working folders, how
 * TryInitialize and TryValidate build and reuse parameter arrays, and the stored design-window
 * position. The last tests cover application name parsing and attributes, and the wrapper class
 * HardcodedWrapperClassHelper writes. WordUnit gives the tests a Word-typed ScriptUnitBase to
 * construct, and Colours lets a test see where each translation list lands in Parameters.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ObviVan.Smse.CodeAnalysis;
using ObviVan.Smse.CodeAnalysis.Model;
using ObviVan.Smse.Interface;
using Xunit;
using Word = NetOffice.WordApi;

namespace ObviVan.Smse.Tests
{
    public class WordUnit : ScriptUnitBase<Word.Application>
    {
    }

    public class RulesTests : HostTest
    {
        /// <summary>
        /// Every enum value is written, NONE included, and each list holds that value's own name;
        /// for example, RED gets a list containing RED.
        /// </summary>
        private static TranslationsList Colours()
        {
            var translations = new TranslationsList();
            foreach (ETranslationLocation location in Enum.GetValues(typeof(ETranslationLocation)))
                translations[location] = new List<string> { location.ToString() };
            return translations;
        }

        [Fact]
        public void TranslationsListMapsLocationsToSevenFixedOneBasedSlots()
        {
            // RED lands in slot 0 and the string key black in slot 6. Reads past the end of a
            // slot's list, at an unknown key, or outside 0 to 6 give null. Writes to such keys are
            // dropped, so Count stays 7. Insert replaces a slot's list instead of shifting, and
            // Add and RemoveAt throw because the size is fixed.
            var list = new TranslationsList();
            list[ETranslationLocation.RED] = new List<string> { "r" };
            list["black"] = new List<string> { "k" };

            Assert.Equal("r", list[0][0]);
            Assert.Equal("k", list[6][0]);
            Assert.Equal("r", list.Get(ETranslationLocation.RED, 0));
            Assert.Null(list.Get(ETranslationLocation.RED, 1));
            Assert.Null(list.Get(ETranslationLocation.NONE, 0));
            Assert.Null(list["nowhere"]);
            Assert.Null(list[7]);
            Assert.Null(list[-1]);
            list[7] = new List<string>();
            list["nowhere"] = new List<string>();
            list.Insert(ETranslationLocation.BLACK, new List<string> { "b" });
            Assert.Equal("b", list[6][0]);
            Assert.Equal(7, list.Count);
            Assert.Throws<NotSupportedException>(() => list.Add(new List<string>()));
            Assert.Throws<NotSupportedException>(() => list.RemoveAt(0));
        }

        [Fact]
        public void InstructionsGiveTheirColouredTextsAndTheirPlainText()
        {
            const string text = "<P><STRONG>Type</STRONG> <FONT color=#ffa500>Hello</FONT> and <FONT color=#ffa500>World</FONT> in <FONT color=#0000ff>blue</FONT></P>";

            // Texts come from upper-case FONT tags of the named colour, in document order.
            // Lower-case tags match nothing and null text gives an empty result. A tag with no
            // closing FONT throws ArgumentOutOfRangeException.
            Assert.Equal(new[] { "Hello", "World" }, ScriptUnitBaseCli<Word.Application>.GetFontColorTagContent(text, "orange"));
            Assert.Equal(new[] { "blue" }, ScriptUnitBaseCli<Word.Application>.GetFontColorTagContent(text, "blue"));
            Assert.Empty(ScriptUnitBaseCli<Word.Application>.GetFontColorTagContent(text, "green"));
            Assert.Empty(ScriptUnitBaseCli<Word.Application>.GetFontColorTagContent(null, "orange"));
            Assert.Empty(ScriptUnitBaseCli<Word.Application>.GetFontColorTagContent("<font color=#ffa500>x</font>", "orange"));
            Assert.Throws<ArgumentOutOfRangeException>(() => ScriptUnitBaseCli<Word.Application>.GetFontColorTagContent("<FONT color=#ffa500>open", "orange"));

            // Tags are removed and the text between them is kept. A length cuts the result to that
            // many characters, so 7 gives Type He; a length beyond the text returns all of it.
            Assert.Equal("Type Hello and World in blue", ScriptUnitBaseCli<Word.Application>.GetStrippedInstruction(text));
            Assert.Equal("Type He", ScriptUnitBaseCli<Word.Application>.GetStrippedInstruction(text, 7));
            Assert.Equal("Type Hello and World in blue", ScriptUnitBaseCli<Word.Application>.GetStrippedInstruction(text, 100));
        }

        [Fact]
        public void ScriptResourcesEqualByIdAndTextAndOrderByTextFirst()
        {
            // Equality and hash use both id and text, so (1, b) differs from (2, b). Ordering
            // compares text first: (9, a) sorts before (1, b), and a null text sorts before any
            // text whatever the ids.
            var a = new ScriptResource(1, "b");

            Assert.True(a == new ScriptResource(1, "b"));
            Assert.Equal(a.GetHashCode(), new ScriptResource(1, "b").GetHashCode());
            Assert.True(a != new ScriptResource(2, "b"));
            Assert.False(a.Equals(null));
            Assert.True((ScriptResource)null == null);
            Assert.True(new ScriptResource(9, "a").CompareTo(new ScriptResource(1, "b")) < 0);
            Assert.True(new ScriptResource(1, null).CompareTo(new ScriptResource(2, "a")) < 0);
            Assert.True(new ScriptResource(2, null).CompareTo(new ScriptResource(1, "a")) < 0);
            Assert.Equal("(3) null", new ScriptResource(3, null).ToString());
        }

        [Fact]
        public void ResourcesLandInTheWorkingFolderUnderTheirFileNameAndMissingOnesAreReported()
        {
            // Archived files sit at different depths and are named with either slash; each lands
            // directly in the working folder under its own file name.
            ArchiveFile("sub/a.docx", "a");
            ArchiveFile("b.docx", "b");
            ArchiveFile("c/d/e.docx", "e");
            var word = new WordUnit();
            word.SetWorkingDirectory(Working);
            var design = new AutodeskScriptUnit(ESoftwareApplicaiton.INVENTOR, "en-US", Path.Combine(Root, "design"), Archive);

            Assert.True(word.CopyResourcesToWorking("sub/a.docx", "b.docx", "c\\d\\e.docx"));
            Assert.Equal(new[] { "a.docx", "b.docx", "e.docx" }, Directory.GetFiles(Working).Select(Path.GetFileName).OrderBy(n => n));
            Assert.True(design.CopyResourcesToWorking("sub/a.docx", "c\\d\\e.docx"));
            Assert.Equal(new[] { "a.docx", "e.docx" }, Directory.GetFiles(Path.Combine(Root, "design")).Select(Path.GetFileName).OrderBy(n => n));

            // One missing resource makes the whole call false and records one error naming that
            // path.
            Assert.False(word.CopyResourcesToWorking("b.docx", "sub/gone.docx"));
            Assert.Contains("sub/gone.docx", Assert.Single(word.ErrorsCollection));
            Assert.False(design.CopyResourcesToWorking("sub/gone.docx"));
            Assert.StartsWith("Failed to copy resource to working directory.", Assert.Single(design.ErrorsCollection));
            // A plain file named blocked sits where the working folder's parent must be, so the
            // folder can't be created and the copy fails.
            File.WriteAllText(Path.Combine(Root, "blocked"), "");
            var blocked = new AutodeskScriptUnit(ESoftwareApplicaiton.INVENTOR, "en-US", Path.Combine(Root, "blocked", "design"), Archive);
            Assert.False(blocked.CopyResourcesToWorking("b.docx"));
        }

        [Fact]
        public void TryInitializeReusesArchivedParametersAndLayoutOneAddsTheSavedDocument()
        {
            var unit = new WordUnit();
            unit.SetWorkingDirectory(Working);

            // Parameters holds the flag, then the working paths with the extra files before the
            // resources, then six colour lists starting with ORANGE.
            Assert.Equal(true, unit.TryInitialize(1, "", new[] { "q/a.docx" }, Colours(), new[] { "t.docx" }, false));
            var first = unit.Parameters;
            Assert.Equal(new object[] { false, new List<string> { Path.Combine(Working, "t.docx"), Path.Combine(Working, "a.docx") },
                new List<string> { "ORANGE" }, new List<string> { "BLUE" }, new List<string> { "RED" }, new List<string> { "GREEN" },
                new List<string> { "PURPLE" }, new List<string> { "YELLOW" } }, first);

            // A second call for id 1 returns the archived array itself and resets its flag to
            // false, even though every argument differs; the archive keeps one entry.
            first[0] = true;
            unit.TryInitialize(1, "", new[] { "other.docx" }, new TranslationsList(), new string[0], false);
            Assert.Same(first, unit.Parameters);
            Assert.Equal(false, first[0]);
            Assert.Single(unit.ParameterArchive);

            // Passing 1 and a saved path puts that path at index 2 and moves the colour lists up
            // one place; this call is archived as a second entry.
            unit.TryInitialize(1, "", new[] { "q/a.docx" }, Colours(), new string[0], false, 1, "/saved/a.docx");
            Assert.Equal("/saved/a.docx", unit.Parameters[2]);
            Assert.Equal(new List<string> { "ORANGE" }, unit.Parameters[3]);
            Assert.Equal(2, unit.ParameterArchive.Count);
        }

        [Fact]
        public void TryValidateFailsAsFalseForAnUnknownIdAndAsArrayOtherwise()
        {
            var unit = new WordUnit();
            // With no validate function registered at all, the result is an array holding false.
            Assert.Equal(new object[] { false }, unit.TryValidate(1));

            unit.AddValidateFunc(1, () => throw new InvalidOperationException());
            unit.TryInitialize(1, "", new string[0], new TranslationsList(), new string[0], false);
            // A throwing validate function also gives that array, and the flag in Parameters is
            // then true. Once id 1 is registered, id 2 returns plain false.
            Assert.Equal(new object[] { false }, unit.TryValidate(1));
            Assert.Equal(true, unit.Parameters[0]);
            Assert.Equal(false, unit.TryValidate(2));
        }

        [Fact]
        public void DesignWindowPositionIsStoredUntilThereIsAProgram()
        {
            var unit = new AutodeskScriptUnit(ESoftwareApplicaiton.MAYA, "en-US", Working, Archive);

            // With nothing stored, an all-zero call returns false. Storing width 800, height 600,
            // left 1 and top 2 succeeds without a program, and a later all-zero call finds the
            // stored values.
            Assert.False(unit.MoveHostWindow());
            Assert.True(unit.MoveHostWindow(800, 600, 1, 2));
            Assert.True(unit.MoveHostWindow());

            // A program that is there gets the stored position again from an all-zero call.
            var host = typeof(AutodeskScriptUnit).GetField("hostApp", BindingFlags.NonPublic | BindingFlags.Static);
            // hostApp is static, so every AutodeskScriptUnit shares it. An ExpandoObject placed
            // there receives the dynamic Left, Top, Width and Height sets, and the finally clears
            // it for later tests.
            dynamic program = new ExpandoObject();
            host.SetValue(null, program);
            try
            {
                Assert.True(unit.MoveHostWindow());
                Assert.Equal(new object[] { 1, 2, 800, 600 }, new object[] { program.Left, program.Top, program.Width, program.Height });
            }
            finally
            {
                host.SetValue(null, null);
            }
        }

        [Fact]
        public void ApplicationsAreFoundByNameAndDescribedByTheirAttribute()
        {
            // Names match regardless of case and surrounding spaces; names with extra text,
            // numeric strings and null all give NONE.
            Assert.Equal(ESoftwareApplicaiton.POWERPOINT, "PowerPoint".ParseApplication());
            Assert.Equal(ESoftwareApplicaiton.THREEDSMAX, " threedsmax ".ParseApplication());
            Assert.Equal(ESoftwareApplicaiton.NONE, "Word2016".ParseApplication());
            Assert.Equal(ESoftwareApplicaiton.NONE, "1".ParseApplication());
            Assert.Equal(ESoftwareApplicaiton.NONE, ((string)null).ParseApplication());

            // Each value carries a process name, registry class name and NetOffice namespace.
            // AUTOCAD has no namespace and ONENOTE has an empty process name.
            Assert.Equal("winword", ESoftwareApplicaiton.WORD.GetProcessName());
            Assert.Equal("Excel.Application", ESoftwareApplicaiton.EXCEL.GetRegistryClassesRootName());
            Assert.Equal("NetOffice.AccessApi", ESoftwareApplicaiton.ACCESS.GetNetOfficeNs());
            Assert.Null(ESoftwareApplicaiton.AUTOCAD.GetNetOfficeNs());
            Assert.Equal("", ESoftwareApplicaiton.ONENOTE.GetProcessName());
            Assert.Null(SoftwareDiscovery.GetVersion(ESoftwareApplicaiton.POWERPOINT));
        }

        [Fact]
        public void WrapperClassIsNamedForTheTestAndHasOneFunctionPerQuestion()
        {
            // For Excel test 42 with questions 3 and 5, the class is DynamicTest42, based on the
            // Excel Application. It has one QuestionN function and one AddValidateFunc per id,
            // DynamicQuestion in a script becomes the class name, and no Word imports appear.
            var helper = new HardcodedWrapperClassHelper(ESoftwareApplicaiton.EXCEL, 42, new List<long> { 3, 5 },
                new[] { (3, "Return 3"), (5, "Return DynamicQuestion.Name") });
            var code = helper.FullValidationCode;

            Assert.Contains("Public Partial Class DynamicTest42", code);
            Assert.Contains("Inherits ScriptUnitBase(Of NetOffice.ExcelApi.Application)", code);
            Assert.Contains("Imports ExcelEnums = NetOffice.ExcelApi.Enums", code);
            Assert.DoesNotContain("WordApi", code);
            Assert.Contains("AddValidateFunc(5, AddressOf Question5)", code);
            Assert.Equal(2, Regex.Matches(code, "Public Function Question\\d\\(\\) As Object").Count);
            Assert.Contains("Return DynamicTest42.Name", code);
            Assert.Contains(helper.References, r => r.EndsWith("OfficeApi.dll"));
            // Access gets a DAO import even with no questions.
            Assert.Contains("Imports DAO = NetOffice.DAOApi", new HardcodedWrapperClassHelper(ESoftwareApplicaiton.ACCESS, 1, new List<long>(), new (int, string)[0]).FullValidationCode);
        }
    }
}
