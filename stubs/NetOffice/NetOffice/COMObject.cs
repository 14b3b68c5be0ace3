// Stand-in for NetOffice's core assembly (NetOffice.dll). The Office programs are host programs
// that are not rebuilt here: a "program" is a plain object, started by `new Application()` and
// live until Quit or Dispose. Own code, written from the project's calls only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace NetOffice
{
    public interface ICOMObject : IDisposable
    {
        bool IsDisposed { get; }

        bool IsCurrentlyDisposing { get; }

        string UnderlyingTypeName { get; }
    }

    /// <summary>
    /// A started program of the stand-in. Every live instance is kept, so an application's static
    /// GetActiveInstance can hand back the one started earlier in the process.
    /// </summary>
    public abstract class COMObject : ICOMObject
    {
        private static readonly List<COMObject> Running = new List<COMObject>();
        private bool _visible;

        protected COMObject()
        {
            lock (Running) Running.Add(this);
        }

        public bool IsDisposed { get; private set; }

        public bool IsCurrentlyDisposing { get; private set; }

        public bool HasQuit { get; private set; }

        public string UnderlyingTypeName => IsDisposed ? "" : GetType().FullName;

        public string Version => GetType().Assembly.GetName().Version.ToString(2);

        /// <summary>Reading the state of a program that has quit fails, as a call to a gone process does.</summary>
        public bool Visible
        {
            get => HasQuit ? throw new COMException("The program has quit.") : _visible;
            set => _visible = value;
        }

        public string Caption { get; set; }

        public void Quit()
        {
            HasQuit = true;
            lock (Running) Running.Remove(this);
        }

        public void Dispose()
        {
            IsCurrentlyDisposing = true;
            lock (Running) Running.Remove(this);
            IsDisposed = true;
            IsCurrentlyDisposing = false;
        }

        protected static T GetActive<T>(bool throwIfNotFound) where T : COMObject
        {
            T app;
            lock (Running) app = Running.OfType<T>().LastOrDefault();
            if (app == null && throwIfNotFound)
                throw new COMException("No running instance of " + typeof(T).FullName + ".");
            return app;
        }
    }

    /// <summary>A document, workbook or presentation: an existing file opened by its path.</summary>
    public class OfficeFile
    {
        internal IList<OfficeFile> Owner;

        public string FullName { get; internal set; }

        public void Save()
        {
        }

        /// <summary>Saving under another name copies the file there; that copy is then the open file.</summary>
        public void SaveAs(string fileName)
        {
            if (!string.Equals(Path.GetFullPath(fileName), Path.GetFullPath(FullName)))
                File.Copy(FullName, fileName, true);
            FullName = Path.GetFullPath(fileName);
        }

        public void Close(bool saveChanges = false)
        {
            if (saveChanges) Save();
            Owner?.Remove(this);
        }
    }

    public class OfficeFiles<T> where T : OfficeFile, new()
    {
        private readonly List<OfficeFile> _open = new List<OfficeFile>();

        public int Count => _open.Count;

        public T Active => _open.LastOrDefault() as T;

        public T Open(string fileName)
        {
            if (!File.Exists(fileName))
                throw new COMException("The file could not be found: " + fileName);
            var file = new T { FullName = Path.GetFullPath(fileName), Owner = _open };
            _open.Add(file);
            return file;
        }
    }
}
