/*
 * Gives a host a set of asynchronous entry points, each a Func<object, Task<object>> that takes a
 * loosely typed parameter object and returns a boxed result. Most entry points check _application:
 * for the six enum values listed in each check they act on _adInstance, and otherwise on
 * _instance, a compiled IScriptUnit. Both units are created by InitializeScriptUnitV2Impl, so that
 * call must come before the others that use them. The remaining entry points move files: they
 * download documents, sample documents and zip archives, and they save or upload project files,
 * with or without a proxy. Dispose releases _instance once and suppresses finalization.
 */
using ObviVan.Smse.CodeAnalysis;
using ObviVan.Smse.CodeAnalysis.Model;
using ObviVan.Smse.Interface;

using Microsoft.CSharp.RuntimeBinder;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;

[assembly: System.Security.SecurityRules(System.Security.SecurityRuleSet.Level1)]

namespace ObviVan.Smse
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets a caller in another application domain use this object
    /// through a proxy. The fields below are the state that all the entry points share.
    /// </summary>
    public class Driver : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Pairs of question id and resource, used only on the compiled-unit path. A null or empty
        /// array makes InitializeScriptUnitV2Impl stop before it compiles anything.
        /// </summary>
        private readonly (int questionId, string resource)[] _scripts;
        /// <summary>
        /// Decides, in every dispatch method, whether _adInstance or _instance does the work.
        /// </summary>
        private readonly ESoftwareApplicaiton _application;
        private readonly int _testId;
        private readonly int _testResultId;
        private readonly string _caption;
        private readonly string _language;
        private readonly string _resourcesFolder;
        /// <summary>
        /// Base folder for every fileName-relative path in EnsureSavedProjectFileImpl and
        /// SaveProjectFileImpl, and also handed to whichever unit is created.
        /// </summary>
        private readonly string _workingDirectory;

        /// <summary>
        /// Null until InitializeScriptUnitV2Impl runs for one of the six listed values.
        /// CopyAllTestResourcesImpl, MoveHostWindowImpl, RefreshAllResourcesImpl and
        /// TryInitializeScriptImpl dereference it without a null check, so initialization is a
        /// precondition for them.
        /// </summary>
        private AutodeskScriptUnit _adInstance = null;
        private bool _disposed;
        /// <summary>
        /// Set only on the compiled-unit path, so it stays null for the six listed values.
        /// Dispose(bool) disposes it and clears it.
        /// </summary>
        private IScriptUnit _instance = null;
        /// <summary>
        /// Question ids copied from _scripts in their original order and handed to the wrapper
        /// helper during compilation.
        /// </summary>
        private List<long> _questionIds = null;

        /// <summary>
        /// Only stores its arguments and checks none of them; no unit exists until
        /// InitializeScriptUnit is called.
        /// </summary>
        public Driver(ESoftwareApplicaiton application,
                      int testId,
                      int testResultId,
                      string language,
                      string workingDirectory,
                      string resourcesFolder,
                      (int, string)[] scripts,
                      string caption)
        {
            this._caption = caption;
            this._application = application;
            this._testId = testId;
            this._testResultId = testResultId;
            this._language = language;
            this._resourcesFolder = resourcesFolder;
            this._scripts = scripts;
            this._workingDirectory = workingDirectory;
        }
        /// <summary>
        /// Leaves every readonly field at its default value, so the dispatch checks then compare
        /// _application against the enum's default.
        /// </summary>
        public Driver()
        {
            Debug.AttachOrBreak();
        }

        /// <summary>
        /// Each property turns a method group into a delegate, so callers get uniform object-in,
        /// object-out entry points. The parameters are read by GetAsOrDefault lambdas that name
        /// members such as p.force.
        /// </summary>
        public Func<object, Task<object>> AttachOrInstantiateInstance => AttachOrInstantiateHostImpl;
        public Func<object, Task<object>> DownloadSampleDocs => DownloadSampleDocsImpl;
        public Func<object, Task<object>> DownloadZip => DownloadZipImpl;
        public Func<object, Task<object>> CleanupQuestion => CleanupQuestionImpl;
        public Func<object, Task<object>> CloseAllActiveDocs => CloseAllActiveDocsImpl;
        public Func<object, Task<object>> CloseApp => CloseAppImpl;
        public Func<object, Task<object>> CopyAllTestResources => CopyAllTestResourcesImpl;
        public Func<object, Task<object>> EnsureSavedProjectFile => EnsureSavedProjectFileImpl;
        public Func<object, Task<object>> GetErrors => GetErrorsImpl;
        /// <summary>
        /// This is the entry point that creates _adInstance or _instance, so it has to run before
        /// the delegates that depend on either unit.
        /// </summary>
        public Func<object, Task<object>> InitializeScriptUnit => InitializeScriptUnitV2Impl;
        public Func<object, Task<object>> MoveHostWindow => MoveHostWindowImpl;
        public Func<object, Task<object>> QuitAndDispose => DisposeImpl;
        public Func<object, Task<object>> RefreshAllResources => RefreshAllResourcesImpl;
        public Func<object, Task<object>> SaveProjectFile => SaveProjectFileImpl;
        public Func<object, Task<object>> TryInitializeScript => TryInitializeScriptImpl;
        public Func<object, Task<object>> TryValidateScript => TryValidateScriptImpl;
        /// <summary>
        /// Passes an empty string, the caller's force flag and true to the selected unit and
        /// returns what the unit returns. If that unit has not been created, the result is null.
        /// Task.FromResult means the call runs synchronously on the caller's thread.
        /// </summary>
        public async Task<object> AttachOrInstantiateHostImpl(object parameters)
        {
            // This six-value check is repeated in most methods below, and GetErrorsImpl uses its
            // negated form. Adding an application kind means editing every copy, including the one
            // in GetInstance.
            if (_application == ESoftwareApplicaiton.AUTOCAD
                || _application == ESoftwareApplicaiton.THREEDSMAX
                || _application == ESoftwareApplicaiton.INVENTOR
                || _application == ESoftwareApplicaiton.MAYA
                || _application == ESoftwareApplicaiton.REVIT
                || _application == ESoftwareApplicaiton.FUSION)
            {
                return await Task.FromResult(_adInstance?.AttachOrInstantiateHost("", parameters.GetAsOrDefault<bool>(p => p.force), true));
            }

            return await Task.FromResult(_instance?.AttachOrInstantiateHost("", parameters.GetAsOrDefault<bool>(p => p.force), true));
        }


        /// <summary>
        /// Brings the host window to the front first and then cleans up the current question. It
        /// reports true whether or not a unit exists.
        /// </summary>
        public async Task<object> CleanupQuestionImpl(object parameters)
        {
            if (_application == ESoftwareApplicaiton.AUTOCAD
                || _application == ESoftwareApplicaiton.THREEDSMAX
                || _application == ESoftwareApplicaiton.INVENTOR
                || _application == ESoftwareApplicaiton.MAYA
                || _application == ESoftwareApplicaiton.REVIT
                || _application == ESoftwareApplicaiton.FUSION)
            {
                _adInstance?.ActivateHostWindow();
                _adInstance?.CleanupQuestion();
                return await Task.FromResult(true);
            }

            // On the compiled-unit path, cleanup happens only if _instance also implements
            // IScriptAuthoring. The window is activated in either case.
            _instance?.ActivateHostWindow();
            (_instance as IScriptAuthoring)?.CleanupQuestion();
            return await Task.FromResult(true);
        }
        /// <summary>
        /// Activates the host window before closing documents and returns true whether or not a
        /// unit exists.
        /// </summary>
        public async Task<object> CloseAllActiveDocsImpl(object parameters)
        {
            Debug.AttachOrBreak();
            if (_application == ESoftwareApplicaiton.AUTOCAD
                || _application == ESoftwareApplicaiton.THREEDSMAX
                || _application == ESoftwareApplicaiton.INVENTOR
                || _application == ESoftwareApplicaiton.MAYA
                || _application == ESoftwareApplicaiton.REVIT
                || _application == ESoftwareApplicaiton.FUSION)
            {
                _adInstance?.ActivateHostWindow();
                _adInstance?.CloseActiveDocuments();
                return await Task.FromResult(true);
            }

            _instance?.ActivateHostWindow();
            // The compiled unit takes a flag here and is given false; SaveProjectFileImpl passes
            // true to the same method.
            _instance?.CloseActiveDocuments(false);
            return await Task.FromResult(true);
        }
        /// <summary>
        /// Activates the host window, asks the unit to close the application and returns true
        /// whether or not a unit exists.
        /// </summary>
        public async Task<object> CloseAppImpl(object parameters)
        {
            if (_application == ESoftwareApplicaiton.AUTOCAD
                || _application == ESoftwareApplicaiton.THREEDSMAX
                || _application == ESoftwareApplicaiton.INVENTOR
                || _application == ESoftwareApplicaiton.MAYA
                || _application == ESoftwareApplicaiton.REVIT
                || _application == ESoftwareApplicaiton.FUSION)
            {
                {
                    _adInstance?.ActivateHostWindow();
                    _adInstance?.CloseApp();
                }
                return await Task.FromResult(true);
            }

            _instance?.ActivateHostWindow();
            _instance?.CloseApp();
            return await Task.FromResult(true);
        }
        /// <summary>
        /// Runs on the thread pool. Only the six listed values copy anything; every other
        /// application gets false without any work.
        /// </summary>
        public async Task<object> CopyAllTestResourcesImpl(object parameters)
        {
            return await Task.Run(() =>
            {
                // The resource list arrives as a string array read from the resources member.
                string[] resources = parameters.GetAsArrayOrDefault<string>(p => p.resources);

                if (_application == ESoftwareApplicaiton.AUTOCAD
                    || _application == ESoftwareApplicaiton.THREEDSMAX
                    || _application == ESoftwareApplicaiton.INVENTOR
                    || _application == ESoftwareApplicaiton.MAYA
                    || _application == ESoftwareApplicaiton.REVIT
                    || _application == ESoftwareApplicaiton.FUSION)
                {
                    return _adInstance.CopyResourcesToWorking(resources);
                }
                return false;
            });
        }
        /// <summary>
        /// Any exception thrown by Dispose is discarded, so the caller receives true in every case.
        /// </summary>
        public async Task<object> DisposeImpl(object parameters)
        {
            try
            {
                Dispose();
            }
            catch (Exception) { }
            return await Task.FromResult(true);
        }
        /// <summary>
        /// Tries to fetch fileName from the document service into the working directory, falling
        /// back to a local saved copy. It returns the working-directory path if a file ends up
        /// there, and an empty string otherwise.
        /// </summary>
        public async Task<object> EnsureSavedProjectFileImpl(object parameters)
        {
            string fileName = parameters.GetAsOrDefault<string>(p => p.fileName);
            string localSavedDocsDirectory = parameters.GetAsOrDefault<string>(p => p.localSavedDocsDirectory);
            // When the caller sends no documentServiceUrl, a fixed default base URL is used
            // instead.
            string documentServiceUrl = parameters.GetAsOrDefault<string>(p => p.documentServiceUrl) ?? "https://docs.example";
            string workingDirectoryPath = Path.Combine(_workingDirectory, fileName);
            string savedDocPath = Path.Combine(localSavedDocsDirectory, fileName);
            bool proxyEnabled = parameters.GetAsOrDefault<bool>(p => p.proxyEnabled);
            bool proxyUseAuthentication = parameters.GetAsOrDefault<bool>(p => p.proxyUseAuthentication);
            string proxyIp = parameters.GetAsOrDefault<string>(p => p.proxyIp);
            string proxyPort = parameters.GetAsOrDefault<string>(p => p.proxyPort);
            string proxyUserName = parameters.GetAsOrDefault<string>(p => p.proxyUserName);
            string proxyPassword = parameters.GetAsOrDefault<string>(p => p.proxyPassword);

            // Runs before any FileStream is opened in the working directory. If no unit exists,
            // the call is skipped.
            GetInstance<IScriptUnit>()?.EnsureWorkingDirectory();
            if (proxyEnabled)
            {
                WebProxy webProxy = new WebProxy()
                {
                    Address = new Uri($"http://{proxyIp}:{proxyPort}"),
                    BypassProxyOnLocal = false,
                    UseDefaultCredentials = false,
                    // *** These creds are given to the proxy server, not the web server ***
                    Credentials = new NetworkCredential(userName: proxyUserName, password: proxyPassword)
                };

                HttpClientHandler httpClientHandler = new HttpClientHandler()
                {
                    Proxy = webProxy
                };

                // PreAuthenticate makes the handler send the credentials with the first request
                // instead of waiting for a challenge.
                if (proxyUseAuthentication) // when the proxy needs authentication by card.
                {
                    httpClientHandler.PreAuthenticate = true;
                    httpClientHandler.UseDefaultCredentials = false;
                    httpClientHandler.Credentials = new NetworkCredential(userName: proxyUserName, password: proxyPassword);  // *** These creds are given to the proxy server, not the web server ***
                }

                using HttpClient client = new HttpClient(httpClientHandler, true);

                var resource = $"{documentServiceUrl}/api/StreamFiles/Download?fileName={fileName}";
                HttpResponseMessage response;
                // The body is written only on a success status with a Content-Length header
                // greater than zero. A response with no length header, or a length of 0, leaves
                // the working directory unchanged.
                if ((response = await client.GetAsync(resource)).IsSuccessStatusCode &&
                    response.Content.Headers.ContentLength is { } len && len > 0)
                {
                    // FileMode.Create truncates any file already at that path, so a successful
                    // download replaces the previous copy.
                    using var fs = new FileStream(workingDirectoryPath, FileMode.Create);
                    await response.Content.CopyToAsync(fs);
                    fs.Flush();
                }
            }
            else
            {
                using HttpClient _httpClient = new HttpClient();
                var resource = $"{documentServiceUrl}/api/StreamFiles/Download?fileName={fileName}";
                HttpResponseMessage response;
                if ((response = await _httpClient.GetAsync(resource)).IsSuccessStatusCode &&
                    response.Content.Headers.ContentLength is { } len && len > 0)
                {
                    using var fs = new FileStream(workingDirectoryPath, FileMode.Create);
                    await response.Content.CopyToAsync(fs);
                    fs.Flush();
                }
            }
            // The local saved copy is used only when no file exists at the working path. CopyTo
            // needs no overwrite flag here because the target is known to be absent.
            if (!File.Exists(workingDirectoryPath) && File.Exists(savedDocPath))
            {
                FileInfo sourceFile = new FileInfo(savedDocPath);
                sourceFile.CopyTo(workingDirectoryPath);
            }

            // Callers get either the full working path or an empty string, never null.
            return File.Exists(workingDirectoryPath) ? workingDirectoryPath : "";
        }
        /// <summary>
        /// Wraps each entry of the selected unit's ErrorsCollection in an Error built with the
        /// constant 10. When the unit, its IScriptAuthoring cast or the collection is null, it
        /// returns an empty list.
        /// </summary>
        public async Task<object> GetErrorsImpl(object parameters)
        {
            var payload = _application != ESoftwareApplicaiton.AUTOCAD
                                && _application != ESoftwareApplicaiton.THREEDSMAX
                                && _application != ESoftwareApplicaiton.INVENTOR
                                && _application != ESoftwareApplicaiton.MAYA
                                && _application != ESoftwareApplicaiton.REVIT
                                && _application != ESoftwareApplicaiton.FUSION
                   ? (_instance as IScriptAuthoring)?.ErrorsCollection?.Select(e => (IError)new CodeAnalysis.Model.Error(10, e)).ToList()
                   : _adInstance?.ErrorsCollection?.Select(e => (IError)new CodeAnalysis.Model.Error(10, e)).ToList();

            return await Task.FromResult(payload ?? new List<IError>());
        }
        /// <summary>
        /// Returns the unit that matches _application cast to T. The result is null when that unit
        /// is not yet created or does not implement T.
        /// </summary>
        public T GetInstance<T>() where T : class
        {
            if (_application == ESoftwareApplicaiton.AUTOCAD
                || _application == ESoftwareApplicaiton.THREEDSMAX
                || _application == ESoftwareApplicaiton.INVENTOR
                || _application == ESoftwareApplicaiton.MAYA
                || _application == ESoftwareApplicaiton.REVIT
                || _application == ESoftwareApplicaiton.FUSION)
            {
                return _adInstance as T;
            }

            return _instance as T;
        }
        /// <summary>
        /// Returns a tuple of a success flag and a list of messages. For the six listed values it
        /// builds an AutodeskScriptUnit; for all other values it compiles the scripts into an
        /// in-memory unit and then configures that unit.
        /// </summary>
        public async Task<object> InitializeScriptUnitV2Impl(object parameters)
        {
            List<string> results = new List<string>();
            if (_application == ESoftwareApplicaiton.AUTOCAD
                || _application == ESoftwareApplicaiton.THREEDSMAX
                || _application == ESoftwareApplicaiton.INVENTOR
                || _application == ESoftwareApplicaiton.MAYA
                || _application == ESoftwareApplicaiton.REVIT
                || _application == ESoftwareApplicaiton.FUSION)
            {
                // Nothing is compiled on this path, so _scripts, _testId and _questionIds are
                // ignored here.
                _adInstance = new AutodeskScriptUnit(_application, this._language, this._workingDirectory,this._resourcesFolder);
                results.Add("success. ready for interop");
                // Once the constructor returns, the flag is true; a constructor exception
                // propagates to the caller instead of being added to results.
                return await Task.FromResult((_adInstance != null, results));
            }

            // With no scripts, the flag reports whatever _instance already holds, which is null on
            // a first call.
            if (_scripts == null || _scripts.Length == 0)
            {
                results.Add("failed to parse paramters");
                return await Task.FromResult((_instance != null, results));
            }

            // The names come from the test id; for example, test 42 gives DynamicTest42 and
            // ObviVan.Smse.Interop.DynamicTest42.dll.
            string assemblyName = $"DynamicTest{_testId}";
            string dllName = $"ObviVan.Smse.Interop.{assemblyName}.dll";

            // A new list is created on every call, so calling again replaces the ids rather than
            // adding to them.
            _questionIds = new List<long>();
            foreach (var (questionId, _) in _scripts)
            {
                _questionIds.Add(questionId);
            }

            var wrapperClass = new HardcodedWrapperClassHelper(_application, _testId, _questionIds, _scripts);

            // A compilation exception is turned into a message in results. In that case _instance
            // keeps its previous value, because the assignment never runs.
            try
            {
                ScriptUnitCompilationService service = new ScriptUnitCompilationService(wrapperClass);

                // CompileV2 receives results by ref, so its diagnostics appear in the list
                // returned to the caller.
                _instance = service.CompileV2(dllName, ref results);
            }
            catch (Exception e)
            {
                results.Add(e.Message);
            }

            // The settings are applied through GetInstance after compilation, and are skipped when
            // compilation produced no unit. The caption is set only if the unit also implements
            // IScriptAuthoring.
            this.GetInstance<IScriptUnit>()?.SetWorkingDirectory(this._workingDirectory);
            this.GetInstance<IScriptUnit>()?.SetLanguage(this._language);
            this.GetInstance<IScriptUnit>()?.SetResourcesFolder(this._resourcesFolder);
            (this.GetInstance<IScriptAuthoring>())?.SetCaption(this._caption);
            // Success means _instance is non-null, even if results holds messages from the
            // compiler.
            return await Task.FromResult((_instance != null, results));
        }
        /// <summary>
        /// Runs on the thread pool. If width, height, x and y are all 0, it returns false and
        /// nothing moves. A call such as 800, 600, 0, 0 goes through to the unit.
        /// </summary>
        public async Task<object> MoveHostWindowImpl(object parameters)
        {
            return await Task.Run(() =>
            {
                int width = parameters.GetAsOrDefault<int>(p => p.width);
                int height = parameters.GetAsOrDefault<int>(p => p.height);
                int x = parameters.GetAsOrDefault<int>(p => p.x);
                int y = parameters.GetAsOrDefault<int>(p => p.y);
                if (width == 0 && height == 0 && x == 0 && y == 0)
                {
                    return false;
                }

                if (_application == ESoftwareApplicaiton.AUTOCAD
                    || _application == ESoftwareApplicaiton.THREEDSMAX
                    || _application == ESoftwareApplicaiton.INVENTOR
                    || _application == ESoftwareApplicaiton.MAYA
                    || _application == ESoftwareApplicaiton.REVIT
                    || _application == ESoftwareApplicaiton.FUSION)
                {
                    _adInstance.MoveHostWindow(width, height, x, y);
                    return true;
                }

                // On this path a missing unit is skipped, but the method still returns true.
                _instance?.MoveHostWindow(width, height, x, y);
                return true;
            });
        }
        /// <summary>
        /// Works only on _adInstance and has no application check, so it requires an initialized
        /// AutodeskScriptUnit. It empties the working directory, pauses for 2000 ms, then copies
        /// the listed resources back and returns the copy result.
        /// </summary>
        public async Task<object> RefreshAllResourcesImpl(object parameters)
        {
            return await Task.Run(async () =>
            {
                string[] resources = parameters.GetAsArrayOrDefault<string>(p => p.resources);

                _adInstance.CleanWorkingDirectory();
                await Task.Delay(2000);
                return _adInstance.CopyResourcesToWorking(resources);
            });
        }
        /// <summary>
        /// Runs on the thread pool. All parameters are read first, then the method branches. The
        /// six listed values go to _adInstance without translations; other values build a
        /// TranslationsList and call _instance.
        /// </summary>
        public async Task<object> TryInitializeScriptImpl(object parameters)
        {
            return await Task.Run(() =>
            {
                int questionId = parameters.GetAsOrDefault<int>(p => p.questionId);
                string[] resourcesParam = parameters.GetAsArrayOrDefault<string>(p => p.resources);
                string[] templates = parameters.GetAsArrayOrDefault<string>(p => p.templates);
                string resourcesFolder = parameters.GetAsOrDefault<string>(p => p.resourceFolder);
                int validationParamOrder = parameters.GetAsOrDefault<int>(p => p.validationParamOrder);
                string savedDocPath = parameters.GetAsOrDefault<string>(p => p.savedDocPath);
                bool isSetParamsOnly = parameters.GetAsOrDefault<bool>(p => p.isSetParamsOnly);

                if (_application == ESoftwareApplicaiton.AUTOCAD
                    || _application == ESoftwareApplicaiton.THREEDSMAX
                    || _application == ESoftwareApplicaiton.INVENTOR
                    || _application == ESoftwareApplicaiton.MAYA
                    || _application == ESoftwareApplicaiton.REVIT
                    || _application == ESoftwareApplicaiton.FUSION)
                {
                    // This path returns the unit's result directly, without the questionId and
                    // resources checks that the compiled-unit path applies below.
                    return _adInstance.TryInitialize(
                                        questionId, resourcesFolder, resourcesParam, templates,
                                        true, validationParamOrder, savedDocPath, isSetParamsOnly);
                }


                // Starts out empty, and stays empty when the parameter object carries no
                // translations member value.
                ITranslationList translations = new TranslationsList();
                // The translations member is read through dynamic binding because the parameter
                // type is only known at run time.
                if (((dynamic)parameters).translations != null)
                {
                    object transParam = ((dynamic)parameters).translations;
                    // Each colour key of ETranslationLocation receives the string array found
                    // under the lowercase member of the same colour.
                    translations[ETranslationLocation.ORANGE] = transParam.GetAsArrayOrDefault<string>(p => p.orange);
                    translations[ETranslationLocation.BLUE] = transParam.GetAsArrayOrDefault<string>(p => p.blue);
                    translations[ETranslationLocation.GREEN] = transParam.GetAsArrayOrDefault<string>(p => p.green);
                    translations[ETranslationLocation.PURPLE] = transParam.GetAsArrayOrDefault<string>(p => p.purple);
                    translations[ETranslationLocation.RED] = transParam.GetAsArrayOrDefault<string>(p => p.red);
                    translations[ETranslationLocation.YELLOW] = transParam.GetAsArrayOrDefault<string>(p => p.yellow);
                    translations[ETranslationLocation.BLACK] = transParam.GetAsArrayOrDefault<string>(p => p.black);
                }

                // A questionId of 0 or a null resources array returns false before _instance is
                // touched.
                if (questionId == 0 || resourcesParam is null)
                {
                    return false;
                }

                return _instance.TryInitialize(
                                    questionId, resourcesFolder, resourcesParam, translations, templates,
                                    true, validationParamOrder, savedDocPath, isSetParamsOnly);
            });
        }
        /// <summary>
        /// Runs on the thread pool. For the six listed values _instance is never assigned, so this
        /// method returns the one-element array there.
        /// </summary>
        public async Task<object> TryValidateScriptImpl(object parameters)
        {
            return await Task.Run(() =>
            {
                // An uninitialized unit, or a user who has quit the host, produces a bool array
                // holding false. The questionId check further down returns a plain bool instead.
                if (_instance is null || !_instance.IsInitialized || _instance.DidUserQuitHostApp)
                {
                    return new bool[] { false };
                }
                else
                {
                    (_instance as IScriptAuthoring)?.CloseDialogs();
                    // Dialogs are closed and the window is activated before questionId is read, so
                    // these side effects happen even when the id later turns out to be 0.
                    _instance.ActivateHostWindow();
                }

                int questionId = parameters.GetAsOrDefault<int>(p => p.questionId);
                if (questionId == 0)
                {
                    return false;
                }

                return _instance.TryValidate(questionId);
            });
        }
        /// <summary>
        /// Runs on the thread pool. For each entry in sampleDocs it joins the entry's ToString() to
        /// the archiveDirector value, skips targets outside that folder, creates missing folders
        /// and downloads the file from contentUrl.
        /// </summary>
        public async Task<object> DownloadSampleDocsImpl(object parameters)
        {
            return await Task.Run(() =>
            {
                object[] documents = parameters.GetAsOrDefault<object[]>(p => p.sampleDocs);
                string archiveDirectory = parameters.GetAsOrDefault<string>(p => p.archiveDirector);
                string contentUrl = parameters.GetAsOrDefault<string>(p => p.contentUrl);
                bool proxyEnabled = parameters.GetAsOrDefault<bool>(p => p.proxyEnabled);
                bool proxyUseAuthentication = parameters.GetAsOrDefault<bool>(p => p.proxyUseAuthentication);
                string proxyIp = parameters.GetAsOrDefault<string>(p => p.proxyIp);
                string proxyPort = parameters.GetAsOrDefault<string>(p => p.proxyPort);
                string proxyUserName = parameters.GetAsOrDefault<string>(p => p.proxyUserName);
                string proxyPassword = parameters.GetAsOrDefault<string>(p => p.proxyPassword);

                bool didRun = false;
                foreach (var doc in documents)
                {
                    // Path.Combine returns a rooted entry name unchanged, so such an entry ends up
                    // being checked by IsWithinDirectory like any other path.
                    string targetPath = Path.Combine(archiveDirectory, doc.ToString());
                    string directory = Path.GetDirectoryName(targetPath);
                    try
                    {
                        // Entries such as "..\\other\\f.bin" resolve outside the archive folder
                        // and are skipped silently, without any log message.
                        if (!IsWithinDirectory(archiveDirectory, targetPath))
                        {
                            continue;
                        }

                        if (!Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }

                        // The entry name is resolved against contentUrl as a relative URI. A base
                        // ending in a slash keeps its last segment, while a base without one has
                        // its last segment replaced by the entry.
                        Uri uri = new Uri(new Uri(contentUrl), doc.ToString());
                        // try to download the file stream
                        using (WebClient webClient = new WebClient())
                        {
                            WebProxy webProxy = null;
                            // A proxy is set only when requested. Credentials are attached only
                            // for an authenticated proxy; otherwise webClient.Credentials is set
                            // to null.
                            if (proxyEnabled)
                            {
                                webProxy = new WebProxy()
                                {
                                    Address = new Uri($"http://{proxyIp}:{proxyPort}"),
                                    BypassProxyOnLocal = false,
                                    UseDefaultCredentials = false
                                };

                                webClient.Proxy = webProxy;
                                NetworkCredential networkCredential = null;
                                if (proxyUseAuthentication)
                                {
                                    networkCredential = new NetworkCredential(userName: proxyUserName, password: proxyPassword);
                                }
                                webClient.Credentials = networkCredential;
                            }
                            // This call blocks; the method relies on Task.Run above to keep the
                            // work off the caller's thread.
                            webClient.DownloadFile(uri, targetPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is written to the console and the loop moves on to the next
                        // document.
                        System.Console.WriteLine(ex.Message);
                        didRun = false;
                    }
                }

                didRun = true;
                return didRun;
            });
        }
        /// <summary>
        /// Both paths are resolved to absolute form and compared by prefix, ignoring case. An empty
        /// or null base means the current directory.
        /// </summary>
        private static bool IsWithinDirectory(string baseDirectory, string path)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // The trailing separator stops sibling folders from matching. For example, base
                // C:\arch becomes C:\arch\, so C:\archive2\f is rejected, while C:\arch\..\x
                // resolves to C:\x and is also rejected.
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Downloads one url to destination, creating the parent folder first, and returns an
        /// anonymous object with a DidRun property. The download itself is synchronous.
        /// </summary>
        public async Task<object> DownloadZipImpl(object parameters)
        {
            string uriResource = parameters.GetAsOrDefault<string>(p => p.url);
            string destination = parameters.GetAsOrDefault<string>(p => p.destination);
            bool proxyEnabled = parameters.GetAsOrDefault<bool>(p => p.proxyEnabled);
            bool proxyUseAuthentication = parameters.GetAsOrDefault<bool>(p => p.proxyUseAuthentication);
            string proxyIp = parameters.GetAsOrDefault<string>(p => p.proxyIp);
            string proxyPort = parameters.GetAsOrDefault<string>(p => p.proxyPort);
            string proxyUserName = parameters.GetAsOrDefault<string>(p => p.proxyUserName);
            string proxyPassword = parameters.GetAsOrDefault<string>(p => p.proxyPassword);

            bool didRun = false;
            try
            {
                // The parent folder of destination is created if it is missing, before WebClient
                // tries to write the file.
                string directory = Path.GetDirectoryName(destination);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                Uri uri = new Uri(uriResource);
                // try to download the file stream
                using (WebClient webClient = new WebClient())
                {
                    WebProxy webProxy = null;
                    if (proxyEnabled)
                    {
                        webProxy = new WebProxy()
                        {
                            Address = new Uri($"http://{proxyIp}:{proxyPort}"),
                            BypassProxyOnLocal = false,
                            UseDefaultCredentials = false
                        };
                        webClient.Proxy = webProxy;
                        NetworkCredential networkCredential = null;
                        if (proxyUseAuthentication)
                        {
                            networkCredential = new NetworkCredential(userName: proxyUserName, password: proxyPassword);
                        }
                        webClient.Credentials = networkCredential;
                    }
                    webClient.DownloadFile(uri, destination);
                }

            }
            catch (Exception ex)
            {
                // Exceptions from folder creation, URI parsing or the download are caught and
                // written to the console.
                System.Console.WriteLine(ex.Message);
                didRun = false;
            }
            didRun = true;
            return await Task.FromResult(new { DidRun = didRun });
        }
        /// <summary>
        /// Private, but reachable through the SaveProjectFile delegate. It moves the host's active
        /// file to the expected working name, copies it or the template into the local saved folder
        /// and, when isSaveToCloud is set, uploads every related file.
        /// </summary>
        private async Task<object> SaveProjectFileImpl(object parameters)
        {
            string fileName = parameters.GetAsOrDefault<string>(p => p.fileName);
            string templateName = parameters.GetAsOrDefault<string>(p => p.templateName);
            string localSavedDocsDirectory = parameters.GetAsOrDefault<string>(p => p.localSavedDocsDirectory);
            bool isSaveToCloud = parameters.GetAsOrDefault<bool>(p => p.isSaveToCloud);
            string documentServiceUrl = parameters.GetAsOrDefault<string>(p => p.documentServiceUrl) ?? "https://docs.example";
            string inputFilePath = Path.Combine(_workingDirectory, fileName);
            string outputFilePath = Path.Combine(localSavedDocsDirectory, fileName);
            bool proxyEnabled = parameters.GetAsOrDefault<bool>(p => p.proxyEnabled);
            bool proxyUseAuthentication = parameters.GetAsOrDefault<bool>(p => p.proxyUseAuthentication);
            string proxyIp = parameters.GetAsOrDefault<string>(p => p.proxyIp);
            string proxyPort = parameters.GetAsOrDefault<string>(p => p.proxyPort);
            string proxyUserName = parameters.GetAsOrDefault<string>(p => p.proxyUserName);
            string proxyPassword = parameters.GetAsOrDefault<string>(p => p.proxyPassword);

            // The active file name is read before documents are closed; both calls are skipped
            // when no unit exists.
            var activefileName = GetInstance<IScriptUnit>()?.GetActiveFileName();
            GetInstance<IScriptUnit>()?.CloseActiveDocuments(true);

            // The comparison is an exact string match. When the two paths differ and both files
            // exist, File.Replace moves the active file's content over the working path and keeps
            // the old working file as a backup. If only the active file exists, it is moved to the
            // working path.
            if (inputFilePath != activefileName)
            {
                if(File.Exists(inputFilePath) && File.Exists(activefileName)) {
                    try
                    {
                        FileInfo fileInfo = new FileInfo(inputFilePath);
                        // Builds the backup name by inserting a suffix before the extension; for
                        // example, C:\w\proj_12.dwg becomes C:\w\proj_12_backup.dwg.
                        string backupinputFilePath = fileInfo.FullName.Replace(fileInfo.Extension, "");
                        backupinputFilePath = backupinputFilePath + "_backup" + fileInfo.Extension;
                        File.Replace(activefileName, inputFilePath, backupinputFilePath);
                    }
                    catch (Exception ex)
                    {
                    }
                } else if (File.Exists(activefileName))
                {
                    File.Move(activefileName,inputFilePath);
                }
                           
            }

            // Falls back to templateName in the working directory when no file exists at the
            // working path.
            string filePath = File.Exists(inputFilePath) ? inputFilePath : Path.Combine(_workingDirectory, templateName);
            if (!Directory.Exists(localSavedDocsDirectory))
            {
                try
                {
                    Directory.CreateDirectory(localSavedDocsDirectory);
                }
                catch (Exception ex)
                {
                    // If the saved folder cannot be created, the method returns false before
                    // copying or uploading anything.
                    return false;
                }
            }

            try
            {
                if (File.Exists(filePath))
                {
                    // The overwrite flag lets each save replace the previous local copy.
                    File.Copy(filePath, outputFilePath, true);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            
            if (isSaveToCloud)
            {
                string resultId = "";
                try
                {
                    // Takes the text between the first underscore and either the last underscore
                    // or, if there is only one underscore, the first dot. For example,
                    // q_123_abc.dwg gives 123 and q_123.dwg gives 123. A name with neither an
                    // underscore nor a dot makes Substring throw, and the method returns false.
                    int firstIndexOfUnderscore = fileName.IndexOf("_");
                    int lastIndexOfUnderscore = fileName.LastIndexOf("_");
                    if(lastIndexOfUnderscore == firstIndexOfUnderscore)
                    {
                        lastIndexOfUnderscore = fileName.LastIndexOf(".");
                    }
                    resultId = fileName.Substring(firstIndexOfUnderscore + 1, lastIndexOfUnderscore - 1 - firstIndexOfUnderscore);
                }
                catch (Exception ex)
                {
                    return false;
                }

                // Selection is a plain substring test on the full path; a resultId of 123 also
                // matches any path containing _1234.
                var filesToSave = Directory.EnumerateFiles(localSavedDocsDirectory).Where(f => f.Contains("_" + resultId)).ToList();
                // If no matching file is found, cloud saving reports false.
                if(filesToSave.Count > 0)
                {
                    foreach(var file in filesToSave)
                    {
                        try
                        {
                            // Each file goes in its own multipart request. The first failed or
                            // throwing upload returns false, and later files are not sent.
                            using var multipartFormDataContent = new MultipartFormDataContent();
                            var streamContent = new StreamContent(File.Open(file, FileMode.Open));
                            // The part's content type is set explicitly, and the disposition
                            // carries only the file name, so the server receives the bare name
                            // without its folder.
                            streamContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("multipart/form-data");
                            streamContent.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data")
                            {
                                FileName = Path.GetFileName(file)
                            };
                            multipartFormDataContent.Add(streamContent);
                            if (proxyEnabled)
                            {
                                // Proxy support is here for corporate networks.
                                WebProxy webProxy = new WebProxy()
                                {
                                    Address = new Uri($"http://{proxyIp}:{proxyPort}"),
                                    BypassProxyOnLocal = false,
                                    UseDefaultCredentials = false,
                                    // *** These creds are given to the proxy server, not the web server ***
                                    Credentials = new NetworkCredential(userName: proxyUserName, password: proxyPassword)
                                };
                                HttpClientHandler httpClientHandler = new HttpClientHandler()
                                {
                                    Proxy = webProxy
                                };
                                if (proxyUseAuthentication) // when the proxy needs authentication by card.
                                {
                                    httpClientHandler.PreAuthenticate = true;
                                    httpClientHandler.UseDefaultCredentials = false;
                                    httpClientHandler.Credentials = new NetworkCredential(userName: proxyUserName, password: proxyPassword);  // *** These creds are given to the proxy server, not the web server ***
                                }
                                // The overWrite=true query asks the service to replace any stored
                                // file with the same name.
                                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, $"{documentServiceUrl}/document.web.api/api/StreamFiles/Upload?overWrite=true") { Content = multipartFormDataContent };
                                using HttpClient client = new HttpClient(httpClientHandler, true);
                                HttpResponseMessage response;
                                // The property pattern matches only a response whose
                                // IsSuccessStatusCode is false.
                                if ((response = await client.SendAsync(httpRequestMessage).ConfigureAwait(true)) is { IsSuccessStatusCode: false })
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, $"{documentServiceUrl}/document.web.api/api/StreamFiles/Upload?overWrite=true") { Content = multipartFormDataContent };
                                using HttpClient client = new HttpClient();
                                HttpResponseMessage response;
                                // Uses the same failure test as the proxy branch, through a client
                                // without a proxy.
                                if ((response = await client.SendAsync(httpRequestMessage).ConfigureAwait(true)) is { IsSuccessStatusCode: false })
                                {
                                    return false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            return false;
                        }
                            
                    }
                }
                else
                {
                    return false;
                }
            }
            // Reached when cloud saving was not requested, or when every matching file uploaded
            // successfully.
            return true;
        }

        /// <summary>
        /// The _disposed flag makes repeated calls harmless. The disposing flag is not consulted,
        /// so the finalizer path also disposes _instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _instance?.Dispose();
                _instance = null;
                _disposed = true;
            }
        }

        ~Driver()
        {
            // Runs only if Dispose() was never called, because Dispose() suppresses finalization.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Once disposal has run, the finalizer has nothing left to do, so it is removed from
            // the finalization queue.
            GC.SuppressFinalize(this);
        }

    }

}
