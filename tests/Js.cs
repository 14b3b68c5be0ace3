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
            if (value == null || value is string || value.GetType().IsPrimitive) return value;
            if (value is System.Collections.IEnumerable list) return list.Cast<object>().Select(Js).ToArray();
            IDictionary<string, object> expando = new ExpandoObject();
            foreach (var p in value.GetType().GetProperties()) expando[p.Name] = Js(p.GetValue(value));
            return expando;
        }

        public static object Call(Func<object, Task<object>> function, object parameters = null)
        {
            return function(Js(parameters ?? new { })).GetAwaiter().GetResult();
        }

        protected static Driver Start(object parameters)
        {
            return (Driver)new Startup().Invoke(Js(parameters)).GetAwaiter().GetResult();
        }

        public static object Translations(string orange = "", string blue = "")
        {
            return new { orange = new[] { orange }, blue = new[] { blue }, green = new[] { "g" }, purple = new[] { "p" }, red = new[] { "r" }, yellow = new[] { "y" }, black = new[] { "k" } };
        }

        public virtual void Dispose()
        {
            try { Directory.Delete(Root, true); }
            catch (Exception) { }
        }
    }
}
