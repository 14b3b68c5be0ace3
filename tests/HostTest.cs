/*
 * Base for the tests that drive Startup and Driver the way the Edge.js host does. Js converts
 * arguments into ExpandoObjects and object arrays, Call makes the calls, and Prop reads the
 * replies. Each instance makes a unique temporary Root and points PROGRAMDATA and USERPROFILE into
 * it, so archive and working paths fall under Root, and Dispose deletes the whole tree. Those
 * variables belong to the whole process, so test parallelization is turned off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObviVan.Smse.Tests
{
    /// <summary>
    /// Plays the host's part: parameters become what Edge.js hands over (ExpandoObject, object[]),
    /// and each test gets its own archive and working folders.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "smse-" + Guid.NewGuid().ToString("N"));

        protected HostTest()
        {
            Environment.SetEnvironmentVariable("PROGRAMDATA", Path.Combine(Root, "programdata"));
            Environment.SetEnvironmentVariable("USERPROFILE", Path.Combine(Root, "user"));
        }

        protected string Archive => Path.Combine(Root, "programdata", "ObviVan", "ObviVanTemplates");

        protected string Working => Path.Combine(Root, "work");

        /// <summary>Writes a file under the archive folder of a language.</summary>
        protected string ArchiveFile(string relative, string text, string language = "en-US")
        {
            var path = Path.Combine(Archive, language, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public static object Js(object value)
        {
            // Null is checked first so GetType is never called on it. Strings must be checked
            // before the IEnumerable case, because a string would otherwise be split into a char
            // array.
            if (value == null || value is string || value.GetType().IsPrimitive) return value;
            // Any other sequence, list or array alike, becomes an object[] with every item
            // converted, so new[] {"a.docx"} gives object[] {"a.docx"}.
            if (value is System.Collections.IEnumerable list) return list.Cast<object>().Select(Js).ToArray();
            IDictionary<string, object> expando = new ExpandoObject();
            // The remaining objects, anonymous ones included, become an expando keyed by property
            // name and filled recursively. Fields are not copied. Decimal and DateTime values are
            // not primitive, so they too become expandos of their properties.
            foreach (var p in value.GetType().GetProperties()) expando[p.Name] = Js(p.GetValue(value));
            return expando;
        }

        public static object Call(Func<object, Task<object>> function, object parameters = null)
        {
            // Null parameters become an empty expando. GetAwaiter().GetResult() blocks until the
            // call finishes and rethrows the task's own exception rather than an
            // AggregateException.
            return function(Js(parameters ?? new { })).GetAwaiter().GetResult();
        }

        protected static Driver Start(object parameters)
        {
            // The cast only holds for parameters that make Invoke return a Driver. The version
            // query gets a different object back and calls Invoke directly.
            return (Driver)new Startup().Invoke(Js(parameters)).GetAwaiter().GetResult();
        }

        /// <summary>A member of an object the code hands back (anonymous objects among them).</summary>
        public static object Prop(object value, string name)
        {
            // Properties are tried before fields. A property holding null also falls through to
            // the field lookup, and null is returned when neither member exists.
            return value.GetType().GetProperty(name)?.GetValue(value) ?? value.GetType().GetField(name)?.GetValue(value);
        }

        /// <summary>A Driver for a test of one program whose scripts compiled, attached to its program.</summary>
        protected Driver Compiled(string application, int testId, params string[] scripts)
        {
            // Scripts are numbered from 1 in the order given, so two scripts get identifiers 1 and
            // 2.
            var driver = Start(new
            {
                application, testId, language = "en-US", workingDirectory = Working, caption = "Exam",
                scripts = scripts.Select((script, i) => new { identifier = i + 1, authorScript = script }).ToArray()
            });
            // The compile result is a (success, messages) pair, and the messages become the
            // failure text of the assertion.
            var (compiled, messages) = ((bool, List<string>))Call(driver.InitializeScriptUnit);
            Assert.True(compiled, string.Join("\n", messages));
            Assert.Equal(true, Call(driver.AttachOrInstantiateInstance, new { force = false }));
            return driver;
        }

        protected static object SetUp(Driver driver, int questionId, params string[] resources)
        {
            // Templates, resource folder and saved path are left empty. The fixed translations
            // give the scripts "Dear Sir" as the orange entry and "blue text" as the blue one.
            return Call(driver.TryInitializeScript, new
            {
                questionId, resources, templates = new string[0], resourceFolder = "", validationParamOrder = 0,
                savedDocPath = "", isSetParamsOnly = false, translations = Translations("Dear Sir", "blue text")
            });
        }

        public static object Translations(string orange = "", string blue = "")
        {
            // Each colour is a one-item array. Orange and blue default to an empty string, and the
            // others have fixed letters.
            return new { orange = new[] { orange }, blue = new[] { blue }, green = new[] { "g" }, purple = new[] { "p" }, red = new[] { "r" }, yellow = new[] { "y" }, black = new[] { "k" } };
        }

        public virtual void Dispose()
        {
            // Any failure, such as a file still in use, is ignored so that cleanup never fails a
            // test.
            try { Directory.Delete(Root, true); }
            catch (Exception) { }
        }
    }
}
