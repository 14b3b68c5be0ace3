/*
 * Provides a base for console-driven question scripts that run against a COM application of type
 * TApp. Questions are registered with AddQuestion and looked up by QuestionId. RunQuestion copies
 * the question's sample documents into the working directory and fills the inherited Parameters
 * list with the working file paths and the coloured fragments of the first instruction text. It
 * then invokes the matching entry in the inherited Scripts. A validating run only flips the first
 * parameter, so it reuses whatever the previous non-validating run built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetOffice;
using ObviVan.Smse.Interface;

namespace ObviVan.Smse.CodeAnalysis
{
    public abstract class ScriptUnitBaseCli<TApp> : ScriptUnitBase<TApp>, IScriptUnitCli where TApp : class, ICOMObject, new()
    {
        /// <summary>
        /// Starts with an empty question list and makes sure the working directory exists before
        /// any question runs.
        /// </summary>
        protected ScriptUnitBaseCli()
        {
            this.Questions = new List<IQuestion>();
            EnsureWorkingDirectory();
        }

        public List<IQuestion> Questions { get; set; }

        /// <summary>
        /// Returns the text between each start tag of the given colour and the next
        /// "&lt;/FONT&gt;", in order of appearance. StripTags runs first, so paragraph and bold
        /// markup inside a fragment disappears while the FONT tags needed for the search survive.
        /// Example with "orange" on "&lt;P&gt;Type &lt;FONT color=#ffa500&gt;Total&lt;/FONT&gt;
        /// now&lt;/P&gt;": stripping gives "Type &lt;FONT color=#ffa500&gt;Total&lt;/FONT&gt; now",
        /// the tag is found at 5, i = 25, "&lt;/FONT&gt;" sits at 30, so "Total" is added. Matching
        /// is ordinal and case-sensitive.
        /// </summary>
        public static List<string> GetFontColorTagContent(string instruction, string color)
        {
            var collection = new List<string>();
            if (String.IsNullOrEmpty(instruction))
                return collection;

            var startTag = GetStartTag(color);
            instruction = StripTags(instruction);
            // The loop stops when IndexOf returns -1, since -1 + startTag.Length equals
            // startTag.Length - 1. Each pass resumes the search just after the previous start tag.
            // The bounds are easiest to follow with a 20-character tag such as "<FONT
            // color=#ffa500>".
            for (var i = instruction.IndexOf(startTag, StringComparison.Ordinal) + startTag.Length; i != startTag.Length - 1; i = instruction.IndexOf(startTag, i, StringComparison.Ordinal) + startTag.Length)
            {
                collection.Add(instruction.Substring(i, instruction.IndexOf("</FONT>", i, StringComparison.Ordinal) - i));
            }

            return collection;
        }
        
        /// <summary>
        /// Removes structural tags and then the known colour tags. A substringSize of 0 means no
        /// truncation; otherwise the result is cut to at most that many characters. For example, a
        /// size of 50 on an 80-character text keeps the first 50, and on a 30-character text keeps
        /// all 30.
        /// </summary>
        public static string GetStrippedInstruction(string text, int substringSize = 0)
        {
            var strippedText = StripTags(text);
            strippedText = StripColorTags(strippedText);
            return substringSize == 0 ? strippedText : strippedText.Substring(0, Math.Min(strippedText.Length, substringSize));
        }

        
        /// <summary>
        /// Duplicate QuestionIds are not rejected; every lookup uses FirstOrDefault, so the
        /// earliest registered question with an id wins.
        /// </summary>
        public void AddQuestion(params IQuestion[] questions)
        {
            Questions.AddRange(questions);
        }

        /// <summary>
        /// Prints nothing for an unknown id. The console colours are saved and restored around the
        /// one highlighted line so later output keeps the caller's colours.
        /// </summary>
        public void PrintHelp(int questionId)
        {
            var q = Questions.FirstOrDefault(x => x.QuestionId == questionId);
            if (q == null)
                return;
            Console.WriteLine();
            var prevBackgroundColor = Console.BackgroundColor;
            var prevForegroundColor = Console.ForegroundColor;
            Console.BackgroundColor = ConsoleColor.DarkGray;
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("   " + GetStrippedInstruction(q.Instructions?.FirstOrDefault()?.Item2??""));
            Console.BackgroundColor = prevBackgroundColor;
            Console.ForegroundColor = prevForegroundColor;
            Console.WriteLine();
        }

        public void PrintInstruction(int questionId)
        {
            var q = Questions.FirstOrDefault(x => x.QuestionId == questionId);
            if (q == null)
                return;
            Console.WriteLine();
            var prevBackgroundColor = Console.BackgroundColor;
            var prevForegroundColor = Console.ForegroundColor;
            Console.BackgroundColor = ConsoleColor.DarkGray;
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("   " + GetStrippedInstruction(q.Instructions?.FirstOrDefault()?.Item2??""));
            Console.BackgroundColor = prevBackgroundColor;
            Console.ForegroundColor = prevForegroundColor;
            Console.WriteLine();
        }

        /// <summary>
        /// Returns false when either the question or a script for its id is missing; otherwise it
        /// returns whatever the script returns.
        /// </summary>
        public object RunQuestion(int questionId, bool validate = false)
        {
            var question = Questions.FirstOrDefault(q => q.QuestionId == questionId);
            if(question == null)
                return false;
            if (validate)
            {
                // Only the validation flag changes here, so Parameters must already hold at least
                // one element, normally from an earlier non-validating run of the question.
                Parameters[0] = true;
            }
            else
            {
                // Each sample document maps from ArchiveDirectory/en-US/SampleDocsFolder/name to
                // WorkingDirectory/name, dropping the folder level.
                var files = question.SampleDocs.Select(r =>
                {
                    var archiveFileName = Path.Combine(ArchiveDirectory, "en-US", question.SampleDocsFolder, r);
                    var workingFileName = Path.Combine(WorkingDirectory, r);
                    return (archiveFileName, workingFileName);
                }).ToList();

                // File.Copy needs the destination directory to exist, so it is ensured right
                // before copying.
                EnsureWorkingDirectory();

                foreach (var (archiveFileName, workingFileName) in files)
                {
                    var archiveFileInfo = new FileInfo(archiveFileName);

                    // Archive files that do not exist are skipped, but their working paths still
                    // go into the parameters. Existing working copies are overwritten.
                    if(archiveFileInfo.Exists)
                        File.Copy(archiveFileInfo.FullName, workingFileName, true);
                }
                // Scripts read Parameters by position: index 0 is the validation flag, 1 the
                // working file paths, and 2 to 7 the orange, blue, red, green, purple and yellow
                // fragments, so this order must stay fixed.
                var parameters = new List<object>{ false };
                parameters.Add(new List<string>(files.Select(r => r.workingFileName)));
                parameters.Add(new List<string>(GetFontColorTagContent(question.Instructions?.FirstOrDefault()?.Item2??"", "orange")));
                parameters.Add(new List<string>(GetFontColorTagContent(question.Instructions?.FirstOrDefault()?.Item2??"", "blue"))); 
                parameters.Add(new List<string>(GetFontColorTagContent(question.Instructions?.FirstOrDefault()?.Item2??"", "red"))); 
                parameters.Add(new List<string>(GetFontColorTagContent(question.Instructions?.FirstOrDefault()?.Item2??"", "green"))); 
                parameters.Add(new List<string>(GetFontColorTagContent(question.Instructions?.FirstOrDefault()?.Item2??"", "purple"))); 
                parameters.Add(new List<string>(GetFontColorTagContent(question.Instructions?.FirstOrDefault()?.Item2??"", "yellow"))); 
                Parameters = parameters;
            }
            // A match is confirmed by comparing Item1 with the requested id before the delegate in
            // Item2 is invoked.
            var script = Scripts.FirstOrDefault(s => s.Item1 == questionId);
            if (script.Item1 == questionId)
            {
                return script.Item2();
            }

            return false;
        }

        /// <summary>
        /// Maps a lowercase colour name to the lowercase hex form used in the instruction markup.
        /// Any other name, including different casing, yields "&lt;FONT color=&gt;". Black is
        /// mapped here but never requested by RunQuestion.
        /// </summary>
        private static string GetStartTag(string color)
        {
            var colorCode = string.Empty;
            switch (color)
            {
                case "green":
                    colorCode = "#008000";
                    break;
                case "black":
                    colorCode = "#000000";
                    break;
                case "orange":
                    colorCode = "#ffa500";
                    break;
                case "purple":
                    colorCode = "#800080";
                    break;
                case "yellow":
                    colorCode = "#ffff00";
                    break;
                case "red":
                    colorCode = "#ff0000";
                    break;
                case "blue":
                    colorCode = "#0000ff";
                    break;
            }

            return "<FONT color=" + colorCode + ">";
        }

        /// <summary>
        /// Only these seven exact opening tags and the closing tag are removed. Other colours or
        /// differently spelled attributes stay in the text.
        /// </summary>
        private static string StripColorTags(string text)
        {
            var strippedText = text;
            strippedText = strippedText.Replace("<FONT color=#800080>", "");
            strippedText = strippedText.Replace("<FONT color=#ffa500>", "");
            strippedText = strippedText.Replace("<FONT color=#ff0000>", "");
            strippedText = strippedText.Replace("<FONT color=#008000>", "");
            strippedText = strippedText.Replace("<FONT color=#0000ff>", "");
            strippedText = strippedText.Replace("<FONT color=#ffff00>", "");
            strippedText = strippedText.Replace("<FONT color=#000000>", "");
            strippedText = strippedText.Replace("</FONT>", "");
            return strippedText;
        }

        /// <summary>
        /// These are literal, case-sensitive replacements of fixed tag forms, so tags carrying
        /// attributes (other than the listed em form) remain. FONT tags are deliberately not
        /// touched because GetFontColorTagContent searches for them after this call. Removing
        /// "&lt;br /&gt;" without a space joins the words on either side.
        /// </summary>
        private static string StripTags(string text)
        {
            return text
                .Replace("<P>", "").Replace("</P>", "")
                .Replace("<STRONG>", "").Replace("</STRONG>", "")
                .Replace("<B>", "").Replace("</B>", "")
                .Replace("<DIV>", "").Replace("</DIV>", "")
                .Replace("<p>", "").Replace("</p>", "")
                .Replace("<strong>", "").Replace("</strong>", "")
                .Replace("<b>", "").Replace("</b>", "")
                .Replace("<br />", "")
                .Replace("<i>", "").Replace("</i>", "").Replace("<i />", "")
                .Replace("<u>", "").Replace("</u>", "").Replace("<u />", "")
                .Replace("<span>", "").Replace("</span>", "").Replace("<span />", "")
                .Replace("<ul>", "").Replace("</ul>", "")
                .Replace("<li>", "").Replace("</li>", "")
                .Replace("<em>", "").Replace("<em style=line-height:>", "").Replace("</em>", "")
                .Replace("<div>", "").Replace("</div>", "").Replace("<div />", "");
        }
    }
}
