/*
 * Drives one Office host, picked by TApp as Word, Excel, PowerPoint, Access or Outlook, through
 * attaching or starting, resource copying, callback runs and teardown. TryInitialize copies
 * archive resources into WorkingDirectory, builds Parameters, stores it per identifier in
 * ParameterArchive and calls the callback registered through AddValidateFunc. TryValidate reloads
 * that stored list, sets its first entry to true and calls the same callback.
 * AttachOrInstantiateHost and PersistStartingDocument record what the user had open so Dispose can
 * reopen it, while Hwnd and MoveHostWindow place the window. Most failures are caught and appended
 * to ErrorsCollection rather than thrown.
 */
#region using ...

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ObviVan.Smse.Interface;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.VisualBasic;
using NetOffice;
using NetOffice.AccessApi.Enums;
using NetOffice.ExcelApi.Enums;
using NetOffice.OfficeApi.Enums;
using NetOffice.OutlookApi.Enums;
using NetOffice.PowerPointApi.Enums;
using NetOffice.WordApi.Enums;
using Access = NetOffice.AccessApi;
using Excel = NetOffice.ExcelApi;
using Outlook = NetOffice.OutlookApi;
using PowerPoint = NetOffice.PowerPointApi;
using Word = NetOffice.WordApi;

#endregion using ...

namespace ObviVan.Smse.CodeAnalysis
{
    /// <summary>
    /// Generic over the NetOffice application type. The new() constraint lets
    /// AttachOrInstantiateHost create a fresh host, and ICOMObject supplies the IsDisposed,
    /// IsCurrentlyDisposing and UnderlyingTypeName members that IsInitialized checks. Deriving from
    /// MarshalByRefObject lets callers in another application domain use the instance by reference.
    /// </summary>
    public abstract class ScriptUnitBase<TApp> : MarshalByRefObject, IScriptUnit, IDisposable, IDocuments, IInterop, IScriptAuthoring, IErrors,
        IScriptAuthoringWithApp<TApp> where TApp : class, ICOMObject, new()
    {
        /// <summary>
        /// Fixed in the constructor from the type argument; process-name matching, Outlook setup
        /// and the Hwnd lookup all key on it, and any other TApp gives NONE.
        /// </summary>
        private readonly ESoftwareApplicaiton _application;

        private bool _disposedValue;
        /// <summary>
        /// Null until an attach or a fresh start has been tried. False marks a host this class
        /// started, or an attach that found no open document, which Dispose quits; true marks a
        /// host the user already had open, which Dispose restores instead.
        /// </summary>
        private bool? _attachedToExistingInstance;
        private IntPtr _hwnd;
        /// <summary>
        /// Last size and position given to MoveHostWindow; the default all-zero value counts as
        /// invalid, so a call with no arguments does nothing until a real position has been stored.
        /// </summary>
        private HostWindowPos _lastPosition;
        /// <summary>
        /// Set only once, by the first SetCaption call with a non-empty value; the Word and Excel
        /// window lookup in Hwnd searches by this text.
        /// </summary>
        private string _caption;
        private string _language;
        /// <summary>
        /// Full path of the document that was active when attaching, recorded by
        /// PersistStartingDocument and reopened by RestoreStartingDocument.
        /// </summary>
        private string _originalDocumentPath;
        private string _userSavePath;
        private string _workingDirectory;

        /// <summary>
        /// Five entries filled by CopyResourcesToWorking for Outlook: profile archive path, profile
        /// temp path, store archive path, store temp path and the version read from the registry.
        /// Outlook setup and restore run only when none of them is null or empty.
        /// </summary>
        private string[] _outlookResources;

        /// <summary>
        /// Sets up empty collections and default folders; Parameters stays null until TryInitialize
        /// or TryValidate fills it.
        /// </summary>
        protected ScriptUnitBase()
        {
            // Default language; it selects the archive subfolder in CopyResourcesToWorking and the
            // Outlook temp folder built below.
            _language = "en-US";
            ErrorsCollection = new List<string>();
            Bag = new Dictionary<object, object>();
            Parameters = null;
            Translation = new TranslationsList();
            // Each entry is (identifier, parameter list, archive resource paths), as stored by
            // TryInitialize.
            ParameterArchive = new List<(int, List<object>, string[])>();
            Scripts = new List<(int, ValidateMethod)>();

            // Maps the type argument onto the enum by exact type equality, so only these five
            // NetOffice application types get a value other than NONE.
            if (typeof(TApp) == typeof(Word.Application))
                _application = ESoftwareApplicaiton.WORD;
            else if (typeof(TApp) == typeof(Excel.Application))
                _application = ESoftwareApplicaiton.EXCEL;
            else if (typeof(TApp) == typeof(PowerPoint.Application))
                _application = ESoftwareApplicaiton.POWERPOINT;
            else if (typeof(TApp) == typeof(Access.Application))
                _application = ESoftwareApplicaiton.ACCESS;
            else if (typeof(TApp) == typeof(Outlook.Application))
                _application = ESoftwareApplicaiton.OUTLOOK;
            else
                _application = ESoftwareApplicaiton.NONE;

            // Both default folders can be replaced later through SetDirectories or
            // SetWorkingDirectory.
            WorkingDirectory = Environment.ExpandEnvironmentVariables("%USERPROFILE%\\Documents\\ObviVanTemplates");
            ArchiveDirectory = Environment.ExpandEnvironmentVariables("%PROGRAMDATA%\\ObviVan\\ObviVanTemplates");
            // The language is read here, once; a later SetLanguage changes the archive subfolder
            // but not this path.
            OutlookTempDirectory = Environment.ExpandEnvironmentVariables("%ALLUSERSPROFILE%\\ObviVan\\Outlook\\" + _language);
        }

        /// <summary>
        /// Reading Visible through dynamic makes a live COM call, and if the host process has gone
        /// the call throws and the property reports true. For Outlook no call is made, so an
        /// initialized Outlook host counts as still running.
        /// </summary>
        public bool DidUserQuitHostApp
        {
            get
            {
                if (!IsInitialized)
                    return true;

                try
                {
                    if (_application != ESoftwareApplicaiton.OUTLOOK)
                    {
                        dynamic _ = ((dynamic)MyOfficeApp).Visible;

                        return false;
                    }

                    return false;
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Requires a live NetOffice wrapper: not disposed, not in the middle of disposing, and
        /// carrying a non-empty underlying COM type name.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return MyOfficeApp != null && !MyOfficeApp.IsDisposed && !MyOfficeApp.IsCurrentlyDisposing &&
                       !string.IsNullOrEmpty(MyOfficeApp.UnderlyingTypeName);
            }
        }

        /// <summary>
        /// True only after this class started the host itself, or attached without finding an open
        /// document; a flag that is still null reads as false.
        /// </summary>
        public bool IsNewInstance
        {
            get
            {
                return MyOfficeApp != null && _attachedToExistingInstance.HasValue &&
                       !_attachedToExistingInstance.Value;
            }
        }

        public ITranslationList Translation { get; }
        public string ArchiveDirectory { get; private set; }
        public Dictionary<object, object> Bag { get; set; }
        public List<string> ErrorsCollection { get; set; }
        public TApp MyOfficeApp { get; set; }
        public string OutlookTempDirectory { get; set; }
        public List<(int, List<object>, string[])> ParameterArchive { get; set; }
        /// <summary>
        /// Argument list shared with the validate callbacks. Index 0 is false during TryInitialize
        /// and true during TryValidate, index 1 is the list of document paths, and the rest depends
        /// on validationParamOrder in TryInitialize.
        /// </summary>
        public List<object> Parameters { get; set; }
        public List<(int, ValidateMethod)> Scripts { get; set; }
        public string SmsVersion { get; set; }

        public string WorkingDirectory
        {
            get => _workingDirectory;
            set => _workingDirectory = value;
        }

        /// <summary>
        /// Recomputed on every read rather than cached; _hwnd keeps only the last handle found,
        /// which is returned when the Outlook or PowerPoint process cannot be found.
        /// </summary>
        internal IntPtr Hwnd
        {
            get
            {
                if (MyOfficeApp == null)
                    return IntPtr.Zero;

                switch (_application)
                {
                    case ESoftwareApplicaiton.OUTLOOK:
                        // Takes the first OUTLOOK process's main window title and passes it to
                        // GetWindowByCaption; an empty title leaves the previous _hwnd in place.
                        Process[] outlookProcesses = Process.GetProcessesByName("OUTLOOK");
                        if (outlookProcesses.Length == 0)
                            return _hwnd;
                        var outlookTitle = outlookProcesses[0]?.MainWindowTitle;
                        if (!string.IsNullOrEmpty(outlookTitle)) _hwnd = NativeMethods.GetWindowByCaption(outlookTitle);
                        break;
                    case ESoftwareApplicaiton.ACCESS:
                        _hwnd = GetAccessApplicationHwnd();
                        break;
                    case ESoftwareApplicaiton.POWERPOINT:
                        // Names are compared in lower case without the .exe suffix, and the first
                        // process whose name contains that text is used.
                        var procName = _application.GetProcessName().ToLower().Replace(".exe", "");
                        var pproc = Process.GetProcesses().FirstOrDefault(p => p.ProcessName.ToLower().Contains(procName));

                        if (pproc == null)
                            return _hwnd;
                        var pt = pproc.MainWindowTitle;
                        if (!string.IsNullOrEmpty(pt)) _hwnd = NativeMethods.GetWindowByCaption(pt);
                        break;
                    default:
                        // Word, Excel and NONE go by the caption set through SetCaption. Each read
                        // also passes the handle to ActivateWindow and sends Escape, so a caller
                        // that reads Hwnd twice does this twice.
                        _hwnd = NativeMethods.GetWindowByCaption(_caption);
                        NativeMethods.ActivateWindow(_hwnd);
                        SendKeys.SendWait("{ESC}");
                        break;
                }

                return _hwnd;
            }
        }

        public bool ActivateHostWindow()
        {
            // Reads Hwnd twice, once for the check and once for the call; ActivateWindow returning
            // a zero handle counts as failure, and any exception gives false.
            try { return Hwnd != IntPtr.Zero && NativeMethods.ActivateWindow(Hwnd) != IntPtr.Zero; }
            catch (System.Exception) { }

            return false;
        }

        /// <summary>
        /// Registrations are appended, not replaced. When an id is added twice, TryInitialize and
        /// TryValidate use the first one, because they look it up with FirstOrDefault.
        /// </summary>
        public void AddValidateFunc(int id, ValidateMethod function)
        {
            if (Scripts == null)
                Scripts = new List<(int, ValidateMethod)>();

            Scripts?.Add((id, function));
        }

        /// <summary>
        /// Looks up the static GetActiveInstance on the NetOffice type by reflection and calls it
        /// with false. The result overwrites MyOfficeApp even when it is null, so a miss drops any
        /// host held before.
        /// </summary>
        public bool IsOfficeAppOpenHost()
        {
            try
            {
                var activateMethod =
                    typeof(TApp).GetMethod("GetActiveInstance", BindingFlags.Static | BindingFlags.Public);
                if (activateMethod != null)
                {
                    MyOfficeApp = activateMethod.Invoke(null, new object[] { false }) as TApp;
                    if (MyOfficeApp != null) return true;
                }
            }
            catch (COMException)
            {
            }
            catch (System.Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Order matters: attach first so PersistStartingDocument can record and close the user's
        /// document, start a new host only if none is usable, then log Outlook on, set the caption
        /// and move the window. With force false, an already initialized Outlook host is left alone
        /// and false is returned. Otherwise the result is IsInitialized after all steps.
        /// </summary>
        public bool AttachOrInstantiateHost(string caption = "", bool force = false, bool tryAttach = false)
        {
            if (_application == ESoftwareApplicaiton.OUTLOOK && !force && IsInitialized) return false;

            if (tryAttach)
            {
                try
                {
                    var activateMethod =
                        typeof(TApp).GetMethod("GetActiveInstance", BindingFlags.Static | BindingFlags.Public);
                    if (activateMethod != null)
                    {
                        MyOfficeApp = activateMethod.Invoke(null, new object[] { false }) as TApp;
                        // Records and closes whatever the attached host had open. The host counts
                        // as an existing session only when a document path was recorded, so an
                        // empty running host is treated like one this class started.
                        PersistStartingDocument();

                        if (_originalDocumentPath != null && _originalDocumentPath.Trim() != "")
                            _attachedToExistingInstance = true;
                        else
                            _attachedToExistingInstance = false;
                    }
                }
                catch (COMException)
                {
                    _attachedToExistingInstance = false;
                }
                catch (System.Exception)
                {
                    _attachedToExistingInstance = false;
                }
            }

            // Also reached after an attach if the attached host is unusable. A failed constructor
            // is only written to the console, and IsInitialized then stays false as the return
            // value.
            if (!IsInitialized || DidUserQuitHostApp)
            {
                try
                {
                    MyOfficeApp = new TApp();
                    _attachedToExistingInstance = false;
                }
                catch (System.Exception e)
                {
                    Console.WriteLine(e);
                }
            }

            if (MyOfficeApp is Outlook.Application outlookApp)
            {
                // A failed logon is recorded in ErrorsCollection, and setup still goes on to the
                // caption and window placement.
                try {
                    // The Outlook arguments are profile, password, show-dialog and new-session.
                    // The "ObviVan" profile must already exist, which SetupOutlook arranges.
                    outlookApp.GetNamespace("mapi").Logon("ObviVan", "", true, true);
                }
                catch (System.Exception e) {
                    ErrorsCollection.Add("An error occurred in AttachOrInstantiateHost() while attempting to login to Outllooks Mapi namepsace 'ObviVan' profile. ex msg: " + e.Message); }
            }
            SetCaption(caption);
            // Called with no arguments, so it reuses the last stored position and returns without
            // moving when none has been stored yet.
            MoveHostWindow();

            return IsInitialized;
        }

        /// <summary>
        /// Closes the documents without saving, then removes WorkingDirectory and everything in it;
        /// deletion errors are ignored.
        /// </summary>
        public void CleanupQuestion()
        {
            if (MyOfficeApp == null) return;

            CloseActiveDocuments();

            if (Directory.Exists(WorkingDirectory))
            {
                try
                {
                    Directory.Delete(WorkingDirectory, true);
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Shuts the host down. Word and Excel close every document or workbook without saving
        /// before Quit, and Escape is sent first to dismiss any prompt that would block Close. The
        /// NetOffice wrapper is then disposed, and errors are logged.
        /// </summary>
        public void CloseApp()
        {
            if (MyOfficeApp != null)
            {
                try
                {
                    switch (MyOfficeApp)
                    {
                        case Word.Application app:
                        {
                            // Loops on Documents.Count rather than iterating the collection,
                            // because each Close shrinks it and ActiveDocument moves to another
                            // document.
                            while (app.Documents.Count > 0)
                            {
                                app.Activate();
                                SendKeys.SendWait("{ESC}");
                                app.ActiveDocument.Close(false);
                            }

                            app.Quit();
                            app.Dispose();
                            break;
                        }
                        case Excel.Application app:
                        {
                            while (app.Workbooks.Count > 0)
                            {
                                SendKeys.SendWait("{ESC}");
                                app.ActiveWorkbook.Close(false);
                            }

                            app.Quit();
                            app.Dispose();
                            break;
                        }
                        case PowerPoint.Application app:
                        {
                            app.Activate();
                            SendKeys.SendWait("{ESC}");
                            // Only the active presentation is closed before Quit.
                            app.ActivePresentation.Close();
                            app.Quit();
                            app.Dispose();
                            break;
                        }
                        case Access.Application app:
                        {
                            app.Quit(AcQuitOption.acQuitSaveNone);
                            app.Dispose();
                            break;
                        }
                        case Outlook.Application app:
                        {
                            try { app.Quit(); }
                            catch (System.Exception) { }

                            app.Dispose();

                            // The Outlook profile and store changes made by SetupOutlook are
                            // undone only when all five recorded values are present.
                            if (_outlookResources != null && !_outlookResources.Any(string.IsNullOrEmpty))
                                OutlookHelper.RestoreOutlook(_outlookResources[0], _outlookResources[1],
                                    _outlookResources[2], _outlookResources[3], _outlookResources[4]);
                            break;
                        }
                    }
                }
                catch (System.Exception e) { ErrorsCollection.Add("An error occurred in CloseApp(). ex msg: " + e.Message); }
            }
        }

        /// <summary>
        /// Unlike CloseApp, this keeps Word, Excel, PowerPoint and Access running and closes only
        /// their documents, saving when saveOnClose is true. For Outlook it quits the host and sets
        /// MyOfficeApp to null, so the next TryInitialize has to start a new host.
        /// </summary>
        public void CloseActiveDocuments(bool saveOnClose = false)
        {
            if (MyOfficeApp == null) return;

            // get ride of yes/no or save/dont save...
            CloseDialogs();
            try
            {
                switch (MyOfficeApp)
                {
                    case Word.Application app:
                    {
                        app.Activate();
                        while (app.Documents.Count > 0)
                        {
                            app.Activate();
                            SendKeys.SendWait("{ESC}");
                            app.ActiveDocument.Close(saveOnClose);
                        }

                        break;
                    }
                    case Excel.Application app:
                    {
                        while (app.Workbooks.Count > 0)
                        {
                            SendKeys.SendWait("{ESC}");
                            app.ActiveWorkbook.Close(saveOnClose);
                        }

                        break;
                    }
                    case PowerPoint.Application app:
                    {
                        app.Activate();
                        SendKeys.SendWait("{ESC}");
                        if (saveOnClose) app.ActivePresentation.Save();

                        app.ActivePresentation.Close();

                        break;
                    }
                    case Access.Application app:
                        // Access keeps running with no database open; a failure to close is
                        // ignored.
                        try { app.CloseCurrentDatabase(); }
                        catch (System.Exception) { }
                        break;
                    case Outlook.Application app:
                    {
                        try { app.Quit(); }
                        catch (System.Exception) { }

                        app.Dispose();
                        MyOfficeApp = null;

                        if (_outlookResources != null && !_outlookResources.Any(string.IsNullOrEmpty))
                            OutlookHelper.RestoreOutlook(_outlookResources[0], _outlookResources[1],
                                _outlookResources[2], _outlookResources[3], _outlookResources[4]);
                        break;
                    }
                }
            }
            catch (System.Exception e) { ErrorsCollection.Add("An error occurred in CloseACtiveDocuments(). ex msg: " + e.Message); }
        }

        /// <summary>
        /// Matches processes in this Windows session whose name equals the host's process name with
        /// or without .exe, ignoring case. It focuses each one and sends Escape, then pauses 50 ms
        /// and pumps messages before moving to the next. A failure on one process is logged and the
        /// loop goes on.
        /// </summary>
        public void CloseDialogs()
        {
            try
            {
                var sessionId = Process.GetCurrentProcess().SessionId;

                var apps = Process.GetProcesses().Where(p => p.SessionId == sessionId &&
                              (String.Equals(p.ProcessName, _application.GetProcessName(), StringComparison.CurrentCultureIgnoreCase) ||
                                                      String.Equals(p.ProcessName, _application.GetProcessName().Replace(".exe", ""), StringComparison.CurrentCultureIgnoreCase)));

                foreach (var a in apps)
                {
                    try
                    {
                        Interaction.AppActivate(a.Id);
                        SendKeys.SendWait("{ESC}");
                        Thread.Sleep(50);
                        System.Windows.Forms.Application.DoEvents();
                    }
                    catch (System.Exception e) { this.ErrorsCollection.Add("An error occurred in CloseDialogs(). ex msg: " + e.Message); }
                }
            }
            catch (System.Exception e) { this.ErrorsCollection.Add("An error occurred in CloseDialogs(). ex msg: " + e.Message); }
        }

        /// <summary>
        /// Copies each resource from ArchiveDirectory\language\resource to WorkingDirectory under
        /// its bare file name, overwriting any older copy. Returns true only when every source
        /// existed, and an empty list gives true. Missing sources are logged and skipped, while
        /// exceptions from File.Copy are not caught here.
        /// </summary>
        public bool CopyResourcesToWorking(params string[] resources)
        {
            // eg, EntityReconciler.docm, will be overwritten so any changes in archive folder can take effect on this key file.
            var paths = resources.Select(r => {
                var archPath = Path.Combine(ArchiveDirectory, this._language, r);
                // Example: "en/Q1.docx" gives LastIndexOf 2 and index 3, so the file name is
                // "Q1.docx"; a string with no separator is kept whole. A separator at position 0
                // gives index 1, which fails the > 1 test, so that string is also kept as is.
                var index = r.LastIndexOf("/", StringComparison.Ordinal) + 1;
                var fn = r;
                if (index > 1) {
                    fn = r.Substring(index);
                } else {
                    index = r.LastIndexOf("\\", StringComparison.Ordinal) + 1;
                    if (index > 1)
                        fn = r.Substring(index);
                }
                var workingPath = Path.Combine(WorkingDirectory, fn);
                return (archPath, workingPath);
            }).ToList();

            if (this._application == ESoftwareApplicaiton.OUTLOOK)
            {
                // setup (and backup!), profile, pst store and ObviVan store
                var profileKey = paths.FirstOrDefault(p => p.Item1.Contains(".prf")).Item1;
                var profileKeyOutlook = profileKey
                    ?.Replace(Path.Combine(this.ArchiveDirectory, this._language), this.OutlookTempDirectory);
                var obvivanKey = paths.FirstOrDefault(p => p.Item1.Contains(".pst") || p.Item1.Contains(".gmx")).Item1;
                var obvivanKeyOutlook =
                    obvivanKey?.Replace(Path.Combine(this.ArchiveDirectory, this._language), this.OutlookTempDirectory);

                _outlookResources = new[] {
                    profileKey,
                    profileKeyOutlook,
                    obvivanKey,
                    obvivanKeyOutlook,
                    _application.GetVersionFromRegistry()
                };
            }

            // The directory result is only logged, and copying is attempted either way.
            var success = EnsureWorkingDirectory();
            if (!success)
                this.ErrorsCollection.Add("failed to ensure working directory");

            // ToList forces every copy to run before All is checked, so one missing file does not
            // stop the others.
            var copied = paths.Select(p => {
                var fi = new FileInfo(p.Item1);
                if (!fi.Exists)
                {
                    this.ErrorsCollection.Add("Failed to copy resource to working directory. from: '" + p.Item1 + "' to: '" + p.Item2 + "'");
                    return false;
                }
                
                File.Copy(fi.FullName, p.Item2, true);
                return true;
            }).ToList();

            return copied.All(r => r);
        }

        /// <summary>
        /// Returns false for a null or empty path and true at once if the directory exists.
        /// Otherwise it tries to create the directory and reports whether it now exists; creation
        /// errors are only traced.
        /// </summary>
        public bool EnsureWorkingDirectory()
        {
            if (string.IsNullOrEmpty(WorkingDirectory))
                return false;

            try
            {
                // Create working dir...
                if (!Directory.Exists(WorkingDirectory))
                    Directory.CreateDirectory(WorkingDirectory);
                else
                    return true;
            }
            catch (System.Exception e) { Trace.TraceInformation(e.Message); }

            return Directory.Exists(WorkingDirectory);
        }

        /// <summary>
        /// Returns the handle reported by Access's hWndAccessApp as an IntPtr. For any other host,
        /// or when the call fails (logged), it returns IntPtr.Zero.
        /// </summary>
        public IntPtr GetAccessApplicationHwnd()
        {
            if (MyOfficeApp == null) return IntPtr.Zero;
            if (MyOfficeApp is Access.Application app)
            {
                try
                {
                    return new IntPtr(app.hWndAccessApp());
                }
                catch (System.Exception e)
                {
                    this.ErrorsCollection.Add("An error occured in 'GetAccessApplicationHwnd( )'. ex msg: " + e.Message);
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Never returns null: an unset path comes back as an empty string.
        /// </summary>
        public string GetUserSavePath()
        {
            if (String.IsNullOrEmpty(_userSavePath))
                return "";

            return _userSavePath;
        }

        /// <summary>
        /// Maximizes and shows the host through its own object model, because each NetOffice type
        /// has its own window-state enum. Access uses RunCommand, and Outlook changes the active
        /// explorer only when one exists. Errors are logged.
        /// </summary>
        public void MaximizeApp()
        {
            if (MyOfficeApp == null) return;

            try
            {
                switch (MyOfficeApp)
                {
                    case Word.Application app:
                    {
                        if (app.WindowState != WdWindowState.wdWindowStateMaximize)
                            app.WindowState = WdWindowState.wdWindowStateMaximize;
                        app.Visible = true;
                        break;
                    }
                    case Excel.Application app:

                        if (app.WindowState != XlWindowState.xlMaximized)
                            app.WindowState = XlWindowState.xlMaximized;
                        app.Visible = true;

                        break;

                    case PowerPoint.Application app:
                    {
                        if (app.WindowState != PpWindowState.ppWindowMaximized)
                            app.WindowState = PpWindowState.ppWindowMaximized;
                        app.Visible = MsoTriState.msoTrue;
                        break;
                    }
                    case Access.Application app:
                    {
                        // A failure while setting Visible on Access is ignored, so the maximize
                        // still counts.
                        app.RunCommand(AcCommand.acCmdAppMaximize);
                        try { app.Visible = true; }
                        catch (System.Exception) { }
                        break;
                    }
                    case Outlook.Application app:
                    {
                        if (app.ActiveExplorer() != null && app.ActiveExplorer().WindowState != OlWindowState.olMaximized)
                            app.ActiveExplorer().WindowState = OlWindowState.olMaximized;
                        break;
                    }
                }
            }
            catch (System.Exception e) { ErrorsCollection.Add("An error occurred in MaximizeApp(). ex msg: " + e.Message); }
        }

        /// <summary>
        /// The Outlook branch calls ActiveExplorer without a null check; any exception it raises is
        /// logged like the others.
        /// </summary>
        public void MinimizeApp()
        {
            if (MyOfficeApp == null) return;

            try
            {
                switch (MyOfficeApp)
                {
                    case Word.Application app:
                        app.WindowState = WdWindowState.wdWindowStateMinimize;
                        break;
                    case Excel.Application app:
                        app.WindowState = XlWindowState.xlMinimized;
                        break;
                    case PowerPoint.Application app:
                        // PowerPoint closes its active presentation before minimizing; a close
                        // failure is logged and the window is minimized anyway.
                        try
                        {
                            app.ActivePresentation.Close();
                        }
                        catch (System.Exception e)
                        {
                            ErrorsCollection.Add("An error occurred in MyOfficeApp.ActivePresentation.Close( ). ex msg: " + e.Message);
                        }

                        app.WindowState = PpWindowState.ppWindowMinimized;
                        break;
                    case Access.Application app:
                        app.RunCommand(AcCommand.acCmdAppMinimize);
                        break;
                    case Outlook.Application app:
                        app.ActiveExplorer().WindowState = OlWindowState.olMinimized;
                        break;
                }
            }
            catch (System.Exception e) { ErrorsCollection.Add("An error occurred in MinimizeApp(). ex msg: " + e.Message); }
        }

        public bool MoveHostWindow(int width = 0, int height = 0, int x = 0, int y = 0)
        {
            // All-zero arguments mean "reuse the last position", and with none stored the call
            // returns false at once. Example traces: (0,0,0,0) with a stored (800,600,0,0) keeps
            // and reuses it; (1024,768,10,10) replaces the stored values; (0,0,0,0) with a stored
            // position whose Height is 0 stores the zeros.
            if (width == 0 && height == 0 && x == 0 && y == 0 && !_lastPosition.IsValid())
                return false;
            
            // if nothing was sent, use last known size...
            // ...or one is populated, use this.
            if (!(width == 0 && height == 0 && x == 0 && y == 0 && _lastPosition.IsValid() && _lastPosition.Width != 0) ||
                _lastPosition.Height == 0)
                this._lastPosition = new HostWindowPos(width, height, x, y);
            
            try
            {
                // PowerPoint is not maximized here, so the move applies to its current window
                // state.
                if (this._application != ESoftwareApplicaiton.POWERPOINT)
                    this.MaximizeApp();

                // Returns false when no handle is found; if an exception is thrown, it is traced
                // and the method returns true below.
                return Hwnd != IntPtr.Zero && NativeMethods.MoveWindow(Hwnd, _lastPosition.Width, _lastPosition.Height, _lastPosition.X, _lastPosition.Y);
            }
            catch (System.Exception e) { Trace.TraceInformation(e.Message); }

            return true;
        }

        /// <summary>
        /// Puts the host back into a normal window; Dispose calls it after reopening the user's
        /// document on an attached host.
        /// </summary>
        public void NormalizeApp()
        {
            if (MyOfficeApp == null) return;

            try
            {
                switch (MyOfficeApp)
                {
                    case Word.Application app:
                        app.WindowState = WdWindowState.wdWindowStateNormal;
                        break;
                    case Excel.Application app:
                        app.WindowState = XlWindowState.xlNormal;
                        break;
                    case PowerPoint.Application app:
                        app.WindowState = PpWindowState.ppWindowNormal;
                        break;
                    case Access.Application app:
                        app.RunCommand(AcCommand.acCmdAppRestore);
                        break;
                    case Outlook.Application app:
                        app.ActiveExplorer().WindowState = OlWindowState.olNormalWindow;
                        break;
                }
            }
            catch (System.Exception e) { ErrorsCollection.Add("An error occurred in NormalizeApp(). ex msg: " + e.Message); }
        }

        /// <summary>
        /// parameters[0] is the target path, taken through ToString. Word, Excel and PowerPoint
        /// turn alerts off around the save so it runs without prompts, and PowerPoint always saves
        /// as an Open XML presentation. Access saves its objects, then, when a second value is
        /// given, copies that file over the target path. Outlook is not handled.
        /// </summary>
        public void SaveAs(params object[] parameters)
        {
            if (!(MyOfficeApp != null && parameters != null) || parameters.Length == 0) return;

            try
            {
                var path = parameters[0].ToString();
                switch (MyOfficeApp)
                {
                    case Word.Application app:
                        app.DisplayAlerts = WdAlertLevel.wdAlertsNone;
                        app.ActiveDocument.SaveAs2(path);
                        app.DisplayAlerts = WdAlertLevel.wdAlertsAll;
                        break;
                    case Excel.Application app:
                        app.DisplayAlerts = false;
                        app.ActiveWorkbook.SaveAs(path);
                        app.DisplayAlerts = true;
                        break;
                    case PowerPoint.Application app:
                        app.DisplayAlerts = PpAlertLevel.ppAlertsNone;
                        app.ActivePresentation.SaveAs(path, PpSaveAsFileType.ppSaveAsOpenXMLPresentation);
                        app.DisplayAlerts = PpAlertLevel.ppAlertsAll;
                        break;
                    case Access.Application app:
                        app.DoCmd.SetWarnings(false);
                        app.DoCmd.Save();
                        if (parameters.Length > 1)
                        {
                            var backup = parameters[1].ToString();
                            try { System.IO.File.Copy(backup, path, true); }
                            catch (System.Exception e) { this.ErrorsCollection.Add("An error occurred in SaveAs(...) while attempting to copy saved db. ex msg: " + e.Message); }
                        }

                        app.DoCmd.SetWarnings(true);
                        break;
                }
            }
            catch (System.Exception e) { ErrorsCollection.Add("An error occurred in SaveAs(...). ex msg: " + e.Message); }
        }

        /// <summary>
        /// The first non-empty caption sticks. Later values, including RestoreStartingDocument's
        /// "Word", "Excel" and "PowerPoint", are ignored once _caption is set. Only Word, Excel and
        /// PowerPoint receive it.
        /// </summary>
        public void SetCaption(string captionStr = null)
        {
            if (string.IsNullOrEmpty(_caption) && !string.IsNullOrEmpty(captionStr))
                _caption = captionStr;

            if (MyOfficeApp == null || string.IsNullOrEmpty(_caption)) return;

            try
            {
                switch (MyOfficeApp)
                {
                    case Word.Application app:
                        app.Caption = _caption;
                        break;
                    case Excel.Application app:
                        app.Caption = _caption;
                        break;
                    case PowerPoint.Application app:
                        app.Caption = _caption;
                        break;
                }
            }
            catch (System.Exception e) { ErrorsCollection.Add("An error occurred in SetCaption(...). ex msg: " + e.Message); }
        }

        /// <summary>
        /// Expands environment variables such as %USERPROFILE% in both paths, unlike
        /// SetWorkingDirectory, which stores its text unexpanded.
        /// </summary>
        public void SetDirectories(string working, string archive)
        {
            WorkingDirectory = Environment.ExpandEnvironmentVariables(working);
            ArchiveDirectory = Environment.ExpandEnvironmentVariables(archive);
        }

        public bool InitializeLogger(string configFilePath)
        {
            return Extensions.ConfigureLogger(configFilePath);
        }

        /// <summary>
        /// A null or empty value keeps the current language.
        /// </summary>
        public void SetLanguage(string language)
        {
            if (!String.IsNullOrEmpty(language))
            {
                _language = language;
            }
        }

        public void SetResourcesFolder(string folder)
        {
            return;
        }

        /// <summary>
        /// For Access the given path is ignored and the current database's name is stored instead;
        /// other hosts take the path only when it is non-empty. Nothing is stored while no host is
        /// held.
        /// </summary>
        public void SetUserSavePath(string path)
        {
            if (MyOfficeApp == null)  return;

            if (MyOfficeApp is Access.Application app)
            {
                try { _userSavePath = app.CurrentDb().Name; }
                catch (System.Exception e) 
                { 
                    this.ErrorsCollection.Add("An error occurred in SetUserSavePath(...). ex msg: " + e.Message); 
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(path))
                    _userSavePath = path;
            }
        }

        /// <summary>
        /// Writes the field directly, without the environment-variable expansion done by
        /// SetDirectories; null or empty leaves the directory unchanged.
        /// </summary>
        public void SetWorkingDirectory(string working)
        {
            if (!String.IsNullOrEmpty(working))
            {
                _workingDirectory = working;
            }
        }

        /// <summary>
        /// Prepares the callback registered for identifier and, unless told otherwise, runs it. A
        /// stored entry for the same identifier is reused unless validationParamOrder is 1: its
        /// resources and parameter list come back, with index 0 reset to false. Otherwise
        /// Parameters is rebuilt as false and the document paths, then savedDocPath when
        /// validationParamOrder is 1, then six translation lists in the order orange, blue, red,
        /// green, purple, yellow.
        /// </summary>
        public object TryInitialize(int identifier, string resourceFolder, string[] resouces, ITranslationList translations,
            string[] templates, bool executeScript = true, int validationParamOrder = 0, string savedDocPath = null, bool isSetParamsOnly = false)
        {
            if (String.IsNullOrEmpty(savedDocPath))
            {
                savedDocPath = "";
            }
            string[] archiveResources = null;
            List<string> saveDocuments = null;
            var isStartDocOverwritten = false;

            // A miss yields (0, null, null), so the check below compares the stored identifier
            // with the requested one.
            var savedArgs = GetSavedArgs(identifier);
            if (savedArgs.Item1 == identifier && validationParamOrder != 1)
            {
                archiveResources = savedArgs.Item3;
                this.Parameters = savedArgs.Item2;

                // Index 1 of a stored list holds the document paths; a value that is not a
                // List<string> leaves saveDocuments null, and it is rebuilt below.
                if (savedArgs.Item2.Count >= 2)
                    saveDocuments = savedArgs.Item2[1] as List<string>;

                if (savedArgs.Item2.Count >= 1)
                {
                    this.Parameters[0] = false;
                    isStartDocOverwritten = true;
                }
            }

            if (archiveResources == null)
                archiveResources = resouces.Select(res => res.Replace("/", "\\")).ToArray();

            if (saveDocuments == null)
            {
                // Example: templates {"Q1.docx"} and resources {"en/Q1.docx"} both give
                // WorkingDirectory\Q1.docx, and Distinct keeps it once.
                saveDocuments = templates.Select(res => Path.Combine(WorkingDirectory, res)).ToList();
                var archiveTemplates = archiveResources?.Select(r => {
                    var i = r.LastIndexOf("/", StringComparison.Ordinal) + 1;
                    var fn = r;
                    if (i > 1) {
                        fn = r.Substring(i);
                    } else {
                        i = r.LastIndexOf("\\", StringComparison.Ordinal) + 1;
                        if(i > 1)
                            fn = r.Substring(i);
                    }
                    return Path.Combine(WorkingDirectory, fn);
                }).ToList();
                saveDocuments.AddRange(archiveTemplates);
                
                saveDocuments = saveDocuments.Distinct().ToList();
            }

            if (executeScript && !isSetParamsOnly)
            {
                // For Outlook, CopyResourcesToWorking fills _outlookResources; a missing profile
                // or store path stops the call here with false, before SetupOutlook runs and
                // before anything is archived.
                CopyResourcesToWorking(archiveResources);
                if (this._application == ESoftwareApplicaiton.OUTLOOK) {
                    if (this._outlookResources.Any(String.IsNullOrEmpty)) {
                        return false;
                    }

                    OutlookHelper.SetupOutlook(this._outlookResources[0], this._outlookResources[1],
                        this._outlookResources[2], this._outlookResources[3], this._outlookResources[4]);
                }
            }


            // With validationParamOrder 1, savedDocPath sits at index 2, so the translation lists
            // start at index 3 instead of 2.
            if (validationParamOrder == 1)
                Parameters = new List<object>()
                {
                    false,
                    saveDocuments,
                    savedDocPath,
                    new List<string>(translations[ETranslationLocation.ORANGE]),
                    new List<string>(translations[ETranslationLocation.BLUE]),
                    new List<string>(translations[ETranslationLocation.RED]),
                    new List<string>(translations[ETranslationLocation.GREEN]),
                    new List<string>(translations[ETranslationLocation.PURPLE]),
                    new List<string>(translations[ETranslationLocation.YELLOW])
                };
            else
            {
                // A reused entry keeps its archived list, including the translations stored on the
                // earlier call, instead of taking the ones passed now.
                if (!isStartDocOverwritten)
                    Parameters = new List<object>()
                    {
                        false,
                        saveDocuments,
                        new List<string>(translations[ETranslationLocation.ORANGE]),
                        new List<string>(translations[ETranslationLocation.BLUE]),
                        new List<string>(translations[ETranslationLocation.RED]),
                        new List<string>(translations[ETranslationLocation.GREEN]),
                        new List<string>(translations[ETranslationLocation.PURPLE]),
                        new List<string>(translations[ETranslationLocation.YELLOW])
                    };
            }

            // Replaces the earlier entry in place. IndexOf finds it through tuple equality, which
            // compares the list and array members by reference; they match because savedArgs came
            // from the archive itself.
            if (savedArgs.Item1 == identifier && validationParamOrder != 1)
                ParameterArchive[ParameterArchive.IndexOf(savedArgs)] = (identifier, Parameters, archiveResources);
            else
                ParameterArchive.Add((identifier, Parameters, archiveResources));

            // Parameter-only calls stop here, with the archive updated and no host started.
            if (!executeScript || isSetParamsOnly) return true;

            // With no registration for the identifier, FirstOrDefault returns a default tuple, the
            // id check fails and false is returned.
            var (item1, validateMethod) = Scripts.FirstOrDefault(s => s.Item1 == identifier);
            if (item1 != identifier) return false;

            // A missing or closed host is replaced by a new one, with force set and no attach
            // attempt, before the callback runs.
            if (!IsInitialized || DidUserQuitHostApp) AttachOrInstantiateHost("", true, false);

            try
            {
                // The callback's own result is returned; an exception from it is traced and turns
                // into false.
                return validateMethod.Invoke();
            }
            catch (System.Exception e) { Trace.TraceInformation(e.Message); }
            
            return false;
        }

        /// <summary>
        /// Reloads the list stored by TryInitialize, sets index 0 to true to mark validation, and
        /// runs the same callback. Only a positive identifier counts as found, since a miss yields
        /// Item1 0; on a miss the current Parameters is reused if it has entries, else { false } is
        /// returned. Callback exceptions are traced and give { false }, while a missing callback
        /// gives plain false.
        /// </summary>
        public object TryValidate(int identifier)
        {
            var pq = ParameterArchive.FirstOrDefault(pa => pa.Item1 == identifier);
            if (pq.Item1 > 0)
                Parameters = pq.Item2;
            else if (Parameters == null || Parameters.Count == 0)
                return new object[] { false };

            Parameters[0] = true;
            var (item1, validateMethod) = Scripts.FirstOrDefault(s => s.Item1 == identifier);
            if (item1 != identifier) return false;

            try
            {
                return validateMethod.Invoke();
            }
            catch (System.Exception e) { Trace.TraceInformation(e.Message); }

            return new object[] { false };
        }

        /// <summary>
        /// Full path of the active document, workbook, presentation or Access project. It is an
        /// empty string for Outlook or when no host is held, and null when the active item is null.
        /// </summary>
        public string GetActiveFileName()
        {
            string fullName = String.Empty;
            switch (MyOfficeApp)
            {
                case Word.Application app:
                    fullName = app.ActiveDocument?.FullName;
                    break;
                case Excel.Application app:
                    fullName = app.ActiveWorkbook?.FullName;
                    break;
                case PowerPoint.Application app:
                    fullName = app.ActivePresentation?.FullName;
                    break;
                case Access.Application app:
                    fullName = app.CurrentProject.FullName;
                    break;
            }

            return fullName;
        }

        /// <summary>
        /// Called while attaching: it remembers the user's active file and closes what is open, so
        /// the script starts from an empty host. A document not found on disk is first saved on the
        /// Desktop under its name, because RestoreStartingDocument can only reopen a file. Word and
        /// Excel close every item with saving, PowerPoint closes only the active presentation, and
        /// Access only closes its database and records nothing.
        /// </summary>
        internal void PersistStartingDocument()
        {
            if (MyOfficeApp == null)
                return;

            switch (MyOfficeApp)
            {
                case Word.Application app:
                    _originalDocumentPath = app.ActiveDocument?.FullName;
                    if (_originalDocumentPath != null)
                    {
                        var docFile = new FileInfo(_originalDocumentPath);
                        if (!docFile.Exists)
                        {
                            app.ActiveDocument?.SaveAs(Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                                _originalDocumentPath));
                            // Example: an unsaved "Document1" fails the Exists check and is saved
                            // as Desktop\Document1. The recorded path is that path plus FileInfo's
                            // Extension, which is empty here because the name has no dot, and
                            // CheckOriginalDoc later finds the saved file by name.
                            _originalDocumentPath = Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                                _originalDocumentPath) + docFile.Extension;
                        }
                    }

                    while (app.Documents.Count > 0)
                        app.ActiveDocument?.Close(true);
                    break;

                case Excel.Application app:
                    _originalDocumentPath = app.ActiveWorkbook?.FullName;
                    if (_originalDocumentPath != null)
                    {
                        var docFile = new FileInfo(_originalDocumentPath);
                        if (!docFile.Exists)
                        {
                            app.ActiveWorkbook?.SaveAs(Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                                _originalDocumentPath));
                            _originalDocumentPath = Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                                _originalDocumentPath) + docFile.Extension;
                        }
                    }

                    while (app.Workbooks.Count > 0)
                        app.ActiveWorkbook?.Close(true);
                    break;
                case PowerPoint.Application app:
                    _originalDocumentPath = app.ActivePresentation?.FullName;
                    if (_originalDocumentPath != null)
                    {
                        var docFile = new FileInfo(_originalDocumentPath);
                        if (!docFile.Exists)
                        {
                            app.ActivePresentation?.SaveAs(Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                                _originalDocumentPath));
                            _originalDocumentPath = Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                                _originalDocumentPath) + docFile.Extension;
                        }
                    }

                    app.ActivePresentation?.Close();
                    break;
                case Access.Application app:
                    try { app.CloseCurrentDatabase(); }
                    catch (System.Exception) { }
                    break;
            }
        }

        /// <summary>
        /// Takes the text after the last backslash of the recorded path and returns the first
        /// Desktop file whose full path contains it, or null. Matching is by substring, so
        /// "Document1" also matches "Document10.docx".
        /// </summary>
        internal string CheckOriginalDoc()
        {
            var fileName = _originalDocumentPath.Substring(_originalDocumentPath.LastIndexOf("\\") + 1);
            var filePaths = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));

            return filePaths.FirstOrDefault(x => x.Contains(fileName));
        }

        /// <summary>
        /// Reopens the document recorded at attach time, falling back to a Desktop match when the
        /// recorded path does not exist. It does nothing when neither is found or the file check
        /// throws. Open Word and Excel items are closed without saving first, and Access only
        /// closes its database.
        /// </summary>
        internal void RestoreStartingDocument()
        {
            if (MyOfficeApp == null || string.IsNullOrEmpty(_originalDocumentPath))
                return;

            try
            {
                if (!File.Exists(_originalDocumentPath))
                {
                    var checkResult = CheckOriginalDoc();
                    if (checkResult != null)
                    {
                        _originalDocumentPath = checkResult;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            catch (System.Exception)
            {
                return;
            }

            switch (MyOfficeApp)
            {
                case Word.Application app:
                    while (app.Documents.Count > 0)
                        app.ActiveDocument.Close(false);
                    SetCaption("Word");
                    app.Documents.Open(_originalDocumentPath);
                    break;
                case Excel.Application app:
                    while (app.Workbooks.Count > 0)
                        app.ActiveWorkbook.Close(false);
                    SetCaption("Excel");
                    app.Workbooks.Open(_originalDocumentPath);
                    break;
                case PowerPoint.Application app:
                    try
                    {
                        app.ActivePresentation?.Close();
                    }
                    catch (System.Exception e)
                    {
                        Console.WriteLine(e);
                    }

                    SetCaption("PowerPoint");
                    app.Presentations.Open(_originalDocumentPath);
                    break;
                case Access.Application app:
                    try { app.CloseCurrentDatabase(); }
                    catch (System.Exception e) { Console.WriteLine(e); }
                    break;
            }
        }

        /// <summary>
        /// ParameterArchive holds value tuples, so FirstOrDefault yields (0, null, null) on a miss;
        /// the null parameter list is what marks the miss here.
        /// </summary>
        private (int, List<object>, string[]) GetSavedArgs(int questionId)
        {
            var result = ParameterArchive?.FirstOrDefault(pa => pa.Item1 == questionId);

            return result?.Item2 != null ? result.Value : (0, null, null);
        }

        /// <summary>
        /// Runs once, guarded by _disposedValue. Outlook's profile and store are restored first. A
        /// host this class started is then quit, while an attached host is brought back to the
        /// user's document and a normal window; Access is quit either way. The wrapper is disposed,
        /// and MyOfficeApp is cleared even when disposing is false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposedValue) return;

            if (disposing)
                if (MyOfficeApp != null)
                    if (!MyOfficeApp.IsDisposed)
                    {
                        if (this._application == ESoftwareApplicaiton.OUTLOOK) {
                            if (_outlookResources != null && !_outlookResources.Any(String.IsNullOrEmpty)) {
                                OutlookHelper.RestoreOutlook(_outlookResources[0], _outlookResources[1],
                                    _outlookResources[2], _outlookResources[3], _outlookResources[4]);
                            }
                        }

                        // Quit goes through dynamic because TApp is only known to be an
                        // ICOMObject.
                        if (IsNewInstance)
                            ((dynamic)MyOfficeApp).Quit();
                        else
                        {
                            if (_application == ESoftwareApplicaiton.ACCESS)
                                ((dynamic)MyOfficeApp).Quit();

                            RestoreStartingDocument();
                            NormalizeApp();
                        }

                        MyOfficeApp.Dispose();
                    }

            MyOfficeApp = null;
            _disposedValue = true;
        }

        /// <summary>
        /// No finalizer is declared, so this cleanup runs only when a caller disposes the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Stored window placement. IsValid treats only the all-zero value, which is also the
        /// struct's default, as unset.
        /// </summary>
        internal struct HostWindowPos
        {
            public HostWindowPos(int width, int height, int x, int y)
            {
                Width = width;
                Height = height;
                X = x;
                Y = y;
            }

            public int Height { get; set; }
            public int Width { get; set; }

            public int X { get; set; }
            public int Y { get; set; }

            public bool IsValid() { return !(Width == 0 && Height == 0 && X == 0 && Y == 0 ); }
        }
    }
}
