/*
 * Drives an Autodesk desktop application (AutoCAD, Inventor or Revit) through COM late binding. It
 * starts the host, shows and positions its window, copies language-specific resource files from an
 * archive folder into a working folder, and opens the first template from there. The host object
 * is kept in one static field, so all instances share it and IsInitialized reflects whichever
 * instance last created it. TryInitialize opens documents through that host, so
 * AttachOrInstantiateHost with tryAttach set must run first, and the files it opens are the ones
 * CopyResourcesToWorking places in the working folder. Most failures are swallowed or traced,
 * while copy problems are collected as text in ErrorsCollection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ObviVan.Smse.Interface;

using Type = System.Type;

namespace ObviVan.Smse.CodeAnalysis
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets callers in another AppDomain use an instance through a
    /// proxy rather than a copy.
    /// </summary>
    public class AutodeskScriptUnit : MarshalByRefObject, IDisposable, IInterop, IDocuments, IErrors
    {
        /// <summary>
        /// Selects the ProgID to create, how documents are closed and whether the Inventor-only
        /// window state is set.
        /// </summary>
        private readonly ESoftwareApplicaiton _application;
        private bool _disposed;
        private string _language;
        /// <summary>
        /// An all-zero value means no position has been stored yet, which is also the struct's
        /// default.
        /// </summary>
        private HostWindowPos _lastPosition;

        /// <summary>
        /// Static and dynamic, so one late-bound COM object is shared by every instance, and a null
        /// value means no host has been created.
        /// </summary>
        private static dynamic hostApp = null;

        /// <summary>
        /// Neither wd nor ad is expanded for environment variables here, unlike SetDirectories.
        /// Only this constructor creates ParameterArchive.
        /// </summary>
        public AutodeskScriptUnit(ESoftwareApplicaiton app, string lang, string wd, string ad)
        {
            _language = lang;
            ErrorsCollection = new List<string>();
            _application = app;
            WorkingDirectory = wd;
            ArchiveDirectory = string.IsNullOrEmpty(ad)
                ? Environment.ExpandEnvironmentVariables("%PROGRAMDATA%\\ObviVan\\ObviVanTemplates")
                : ad;
            ParameterArchive = new List<(int, List<object>, string[])>();
        }

        /// <summary>
        /// ParameterArchive stays null here, which GetSavedArgs tolerates through its
        /// null-conditional access.
        /// </summary>
        public AutodeskScriptUnit()
        {
            _language = "en-US";
            ErrorsCollection = new List<string>();
            _application = ESoftwareApplicaiton.AUTOCAD;
            WorkingDirectory = Environment.ExpandEnvironmentVariables("%USERPROFILE%\\Documents\\ObviVanTemplates");
            ArchiveDirectory = Environment.ExpandEnvironmentVariables("%PROGRAMDATA%\\ObviVan\\ObviVanTemplates");
        }

        public List<object> Parameters { get; set; }


        public List<(int, List<object>, string[])> ParameterArchive { get; set; }

        public string ArchiveDirectory { get; private set; }

        public List<string> ErrorsCollection { get; set; }

        public string WorkingDirectory { get; set; }

        public bool IsInitialized => hostApp != null;

        /// <summary>
        /// Any failure reading Visible from the COM object is taken to mean the user closed the
        /// application. EXCEL is never probed and counts as still running.
        /// </summary>
        public bool DidUserQuitHostApp
        {
            get
            {
                if (!IsInitialized) return true;
                try
                {
                    if (_application != ESoftwareApplicaiton.EXCEL)
                    {
                        dynamic v = hostApp.Visible;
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
        /// A new host is created only when tryAttach is true, and caption and force are not read.
        /// With tryAttach false, the method just re-shows whatever host already exists and returns
        /// whether one does.
        /// </summary>
        public bool AttachOrInstantiateHost(string caption = "", bool force = false, bool tryAttach = false)
        {
            if (tryAttach)
                try
                {
                    switch (_application)
                    {
                        case ESoftwareApplicaiton.AUTOCAD:
                            // The true passed to GetTypeFromProgID makes an unregistered ProgID
                            // throw, so a missing product ends in the catch below and returns
                            // false.
                            hostApp = Activator.CreateInstance(Type.GetTypeFromProgID("AutoCAD.Application", true), true);
                            break;
                        case ESoftwareApplicaiton.INVENTOR:
                            hostApp = Activator.CreateInstance(Type.GetTypeFromProgID("Inventor.Application", true), true);
                            break;
                        case ESoftwareApplicaiton.REVIT:
                            hostApp = Activator.CreateInstance(Type.GetTypeFromProgID("Revit.Application", true), true);
                            break;
                        default:
                            return false;
                    }
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    return false;
                }

            // Runs after a successful creation and also when creation was skipped. Its result is
            // ignored, because IsInitialized alone decides the return value.
            ActivateHostWindow();
            return IsInitialized;
        }

        /// <summary>
        /// Documents are closed first, then the working folder is deleted recursively. A failed
        /// delete is ignored, so the folder may remain.
        /// </summary>
        public void CleanupQuestion()
        {
            CloseActiveDocuments();
            if (!Directory.Exists(WorkingDirectory)) return;
            try
            {
                Directory.Delete(WorkingDirectory, true);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public void CloseActiveDocuments()
        {

            try
            {
                Debug.AttachOrBreak();
                if (!IsInitialized) return;
                // Inventor's document collection is closed with closeAll, and the other hosts use
                // Documents.Close. Any error, including having no host, is swallowed.
                if (_application == ESoftwareApplicaiton.INVENTOR)
                    hostApp.Documents.closeAll();
                else
                    hostApp.Documents.Close();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public void CloseApp()
        {
            try
            {
                // hostApp is not cleared afterwards, so IsInitialized stays true after a quit.
                if (IsInitialized) hostApp.Quit();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public bool ActivateHostWindow()
        {
            try
            {
                // Without a host this returns false. With one, it returns true only if setting the
                // properties throws nothing.
                if (!IsInitialized) return false;
                hostApp.visible = true;
                if (_application == ESoftwareApplicaiton.INVENTOR)
                    hostApp.windowState = 32513;
                return true;
            }
            catch (Exception)
            {
                // ignored
            }

            return false;
        }

        public bool MoveHostWindow(int width = 0, int height = 0, int left = 0, int top = 0)
        {
            // Example: MoveHostWindow(800, 600, 10, 20) stores and applies that position, and a
            // later MoveHostWindow() with no arguments reuses it. An all-zero call before anything
            // is stored returns false.
            if (width == 0 && height == 0 && left == 0 && top == 0 && !_lastPosition.IsValid())
                return false;
            // An all-zero call replaces the stored position with zeros if the stored width or
            // height is zero.
            if (width != 0 || height != 0 || left != 0 || top != 0 || !_lastPosition.IsValid() ||
                _lastPosition.Width == 0 || _lastPosition.Height == 0)
                _lastPosition = new HostWindowPos(width, height, left, top);
            try
            {
                // The position is still stored when no host exists, so it can be applied on a
                // later call.
                if (!IsInitialized) return true;
                // The stored position is applied, so an all-zero call replays it.
                hostApp.Left = _lastPosition.X;
                hostApp.Top = _lastPosition.Y;
                hostApp.Width = _lastPosition.Width;
                hostApp.Height = _lastPosition.Height;
            }
            catch (Exception ex)
            {
                Trace.TraceInformation(ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Only files directly inside the folder are deleted, and subfolders are left alone.
        /// Returns false if the folder is missing, and true for an empty folder.
        /// </summary>
        public bool CleanWorkingDirectory()
        {
            DirectoryInfo target = new DirectoryInfo(WorkingDirectory);
            if (!target.Exists) return false;
            int failedDeletes = 0;
            foreach (FileInfo fi in target.GetFiles())
            {
                try
                {
                    fi.Delete();
                }
                catch (Exception)
                {
                    failedDeletes++;
                }
            }

            return failedDeletes == 0;
        }

        public bool CopyResourcesToWorking(params string[] resources)
        {
            // Each source is ArchiveDirectory\language\resource, and its target keeps only the
            // file name. For example, "sub/part.ipt" has its last '/' at index 3, so index becomes
            // 4 and the name is "part.ipt". A separator only at position 0 gives index 1, which
            // fails the > 1 test, so the whole string is kept.
            List<(string fi, string wd)> transaction = resources.Select(r =>
            {
                string subResource = Path.Combine(ArchiveDirectory, _language, r);
                int index = r.LastIndexOf("/", StringComparison.Ordinal) + 1;
                string name = r;
                if (index > 1)
                {
                    name = r.Substring(index);
                }
                else
                {
                    index = r.LastIndexOf("\\", StringComparison.Ordinal) + 1;
                    if (index > 1) name = r.Substring(index);
                }

                return (subResource, Path.Combine(WorkingDirectory, name));
            }).ToList();
            // A failure here is only logged, and each copy is still attempted and fails on its
            // own.
            if (!EnsureWorkingDirectory())
                ErrorsCollection.Add("failed to ensure working directory");
            List<bool> subListResult = transaction.Select(p =>
            {
                // Forward slashes are turned into backslashes before the existence check, so
                // archive names may use either separator.
                FileInfo fileInfo = new FileInfo(p.fi.Replace('/', '\\'));
                if (!fileInfo.Exists)
                {
                    ErrorsCollection.Add("Failed to copy resource to working directory. from: '" + p.fi + "' to: '" + p.wd + "'");
                    return false;
                }
                
                try
                {
                    // The overwrite flag lets a repeated copy replace files already in the working
                    // folder.
                    File.Copy(fileInfo.FullName, p.wd, true);
                    return true;
                }
                catch (UnauthorizedAccessException e)
                {
                    ErrorsCollection.Add("Failed to copy resource to working directory. from: '" + p.fi + "' to: '" + p.wd + "'\n" + $"UnauthorizedAccessException: {e.Message}");
                }
                catch (ArgumentException e)
                {
                    ErrorsCollection.Add("Failed to copy resource to working directory. from: '" + p.fi + "' to: '" + p.wd + "'\n" + $"ArgumentException: {e.Message}");
                }
                catch (PathTooLongException e)
                {
                    ErrorsCollection.Add("Failed to copy resource to working directory. from: '" + p.fi + "' to: '" + p.wd + "'\n" + $"PathTooLongException: {e.Message}");
                }
                catch (FileNotFoundException e)
                {
                    ErrorsCollection.Add("Failed to copy resource to working directory. from: '" + p.fi + "' to: '" + p.wd + "'\n" + $"FileNotFoundException: {e.Message}");
                }
                catch (DirectoryNotFoundException e)
                {
                    ErrorsCollection.Add("Failed to copy resource to working directory. from: '" + p.fi + "' to: '" + p.wd + "'\n" + $"DirectoryNotFoundException: {e.Message}");
                }
                catch (IOException e)
                {
                    ErrorsCollection.Add("Failed to copy resource to working directory. from: '" + p.fi + "' to: '" + p.wd + "'\n" + $"IOException: {e.Message}");
                }

                // A copy that threw is logged and counts as a failure.
                return false;
            }).ToList();
            // Both lists are materialized, so every resource is attempted even after a failure. An
            // empty resource list yields true.
            return subListResult.All(r => r);
        }

        /// <summary>
        /// Returns the first archive entry whose id matches. A missing archive, no match, or an
        /// entry with a null parameter list all give (0, null, null).
        /// </summary>
        private (int, List<object>, string[]) GetSavedArgs(int questionId)
        {
            var savedArgs = ParameterArchive?.FirstOrDefault(pa => pa.Item1 == questionId);
            return savedArgs?.Item2 != null
                ? savedArgs.Value
                : (0, null, null);
        }

        public object TryInitialize(int identifier, string resourceFolder, string[] resouces, string[] templates, bool executeScript = true, int validationParamOrder = 0, string savedDocPath = null, bool isSetParamsOnly = false)
        {

            Debug.AttachOrBreak();
            if (string.IsNullOrEmpty(savedDocPath))
            {
                savedDocPath = "";
            }
            string[] fileResourceNames = null;
            List<string> fixedTemplates = null;
            var paramArchEntry = GetSavedArgs(identifier);
            // A saved entry is reused unless validationParamOrder is 1. Parameters then refers to
            // the same list object as the archive entry, so the write to index 0 below also
            // changes the archived entry.
            if (paramArchEntry.Item2 != null && paramArchEntry.Item1 == identifier && validationParamOrder != 1)
            {
                fileResourceNames = paramArchEntry.Item3;
                Parameters = paramArchEntry.Item2;
                if (paramArchEntry.Item2.Count >= 2)
                    fixedTemplates = paramArchEntry.Item2[1] as List<string>;
                if (paramArchEntry.Item2.Count >= 1)
                {
                    Parameters[0] = false;
                }
            }
          
            if (fileResourceNames == null)
                fileResourceNames = resouces.Select(res => res.Replace("/","\\")).ToArray();
            if (fixedTemplates == null)
            {
                fixedTemplates = templates.Select(res => Path.Combine(WorkingDirectory, res))
                    .ToList();
                List<string> fixedResourcesTemplates = fileResourceNames.Select(r =>
                {
                    int index = r.LastIndexOf("/", StringComparison.Ordinal) + 1;
                    string name = r;
                    if (index > 1)
                    {
                        name = r.Substring(index);
                    }
                    else
                    {
                        index = r.LastIndexOf("\\", StringComparison.Ordinal) + 1;
                        if (index > 1) name = r.Substring(index);
                    }

                    return Path.Combine(WorkingDirectory, name);
                }).ToList();
                fixedTemplates.AddRange(fixedResourcesTemplates);
                // Distinct keeps the first occurrence, so a resource named like a template does
                // not appear twice and the templates stay first.
                fixedTemplates = fixedTemplates.Distinct().ToList();
            }

            if (fixedTemplates.Count > 0)
            {
                try
                {
                    Thread.Sleep(50);
                    // Only the first entry is opened, which is a file inside WorkingDirectory.
                    hostApp.Documents.Open(fixedTemplates[0]);
                }
                catch (Exception ex)
                {
                    Trace.TraceInformation(ex.Message);
                    Debug.AttachOrBreak();
                }

                // Any failure of the open is traced and the method still returns true. False means
                // only that there was nothing to open.
                return true;
            }

            return false;
        }

        public void SetDirectories(string working, string archive)
        {
            // Unlike SetWorkingDirectory and the constructors, both paths are expanded here, so
            // values such as "%USERPROFILE%\\x" are accepted.
            WorkingDirectory = Environment.ExpandEnvironmentVariables(working);
            ArchiveDirectory = Environment.ExpandEnvironmentVariables(archive);
        }

        public bool InitializeLogger(string configFilePath)
        {
            return Extensions.ConfigureLogger(configFilePath);
        }

        public void SetLanguage(string language)
        {
            // A null or empty language is ignored, keeping the current archive subfolder.
            if (!string.IsNullOrEmpty(language))
                _language = language;
        }

        public void SetResourcesFolder(string folder)
        {
            return;
        }

        public void SetWorkingDirectory(string working)
        {
            if (!string.IsNullOrEmpty(working)) WorkingDirectory = working;
        }

        /// <summary>
        /// Returns false for an empty path, true if the folder already exists, and otherwise the
        /// result of a final existence check after trying to create it. A creation error is traced
        /// rather than thrown.
        /// </summary>
        internal bool EnsureWorkingDirectory()
        {
            if (string.IsNullOrEmpty(WorkingDirectory)) return false;
            try
            {
                if (!Directory.Exists(WorkingDirectory))
                    Directory.CreateDirectory(WorkingDirectory);
                else
                    return true;
            }
            catch (Exception ex)
            {
                Trace.TraceInformation(ex.Message);
            }

            return Directory.Exists(WorkingDirectory);
        }

        /// <summary>
        /// Holds the size and location that MoveHostWindow sets on the host.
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

            public bool IsValid()
            {
                // A position counts as valid when any field is nonzero, so (0, 0, 0, 50) is valid
                // even with no size.
                return !(Width == 0 && Height == 0 && X == 0 && Y == 0);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (_disposed) return;
            if (disposing)
            {
            }

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
