/*
 * Finds the versions of Office applications and ends their processes. The generic GetVersion
 * drives the applications over COM through NetOffice, the non-generic one only reads the registry,
 * and KillProcess works from the process list. They share no state and can be called in any order.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using ObviVan.Smse.Interface;
using Microsoft.Win32;
using NetOffice;
using NetOffice.AccessApi;
using NetOffice.ExcelApi;
using NetOffice.OutlookApi;
using NetOffice.PowerPointApi;
using NetOffice.WordApi;

namespace ObviVan.Smse.CodeAnalysis{
    public static class SoftwareDiscovery{

        /// <summary>
        /// Attaches to a running instance if the NetOffice type offers a static GetActiveInstance
        /// and reads its version, leaving it running; otherwise starts a new one, reads its version
        /// and quits it. Returns null when no instance can be had or the version is empty.
        /// </summary>
        public static string GetVersion<TApp>(bool forDisplay=false) where TApp : class, ICOMObject, new(){
            dynamic existingApp = null;
            var quitEnabled = true;
            // Any failure while looking up or invoking the method is swallowed, which leaves
            // existingApp null so that a new instance is tried.
            try{
                var apiInstanceMethod=typeof(TApp).GetMethod("GetActiveInstance", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                existingApp = apiInstanceMethod?.Invoke(null, new object[] {true});
                // A missing GetActiveInstance method leaves existingApp null, so a new instance is
                // started below; only that one is quit.
                quitEnabled = existingApp == null;
            }
            catch (Exception){
                // ignored
            }

            if (existingApp == null){
                try{
                    existingApp = new TApp();
                    quitEnabled = true;
                }
                catch (Exception ex){
                    // A failed start is only written to the console, and the method then returns
                    // null.
                    Console.WriteLine(ex);
                }
            }

            if (existingApp == null) return null;

            string strVersion = null;
            // The user's running instance is only read.
            if (!quitEnabled) strVersion = existingApp.Version;
            if (quitEnabled){
                // Only these five application types are read and quit; any other TApp started here
                // leaves strVersion null, so the method returns null. PowerPoint and Outlook are
                // quit without first being hidden.
                switch (existingApp){
                    case NetOffice.WordApi.Application wordApp:{
                        wordApp.Visible = false;
                        strVersion = wordApp.Version;
                        wordApp.Quit();
                        wordApp.Dispose();
                        break;
                    }
                    case NetOffice.ExcelApi.Application excelApp:{
                        excelApp.Visible = false;
                        strVersion = excelApp.Version;
                        excelApp.Quit();
                        excelApp.Dispose();
                        break;
                    }
                    case NetOffice.AccessApi.Application accessApp:{
                        accessApp.Visible = false;
                        strVersion = accessApp.Version;
                        accessApp.Quit();
                        accessApp.Dispose();
                        break;
                    }

                    case NetOffice.PowerPointApi.Application ppApp:{
                        strVersion = ppApp.Version;
                        ppApp.Quit();
                        ppApp.Dispose();
                        break;
                    }
                    case NetOffice.OutlookApi.Application olApp:{
                        strVersion = olApp.Version;
                        olApp.Quit();
                        olApp.Dispose();
                        break;
                    }
                    }
            }

            // For example, a version "16.0" is returned as "16.0", or as "v.16.0" when forDisplay
            // is true.
            return string.IsNullOrEmpty(strVersion) ? null : (forDisplay ? "v." + strVersion : strVersion);
        }

        public static string GetVersion(ESoftwareApplicaiton application){
            // Opens, read-only, the CurVer subkey under the application's HKEY_CLASSES_ROOT name;
            // when that key is missing the method returns null.
            var regPath=application.GetRegistryClassesRootName()+"\\CurVer";
            using var ckey = Registry.ClassesRoot.OpenSubKey(regPath, false);
            if (ckey != null){
                var version = (string)ckey.GetValue(string.Empty);
                // Keeps the text after the last dot of the key's default value, so "A.B.16" gives
                // "16"; a value with no dot is returned whole, since LastIndexOf gives -1 and the
                // cut starts at 0.
                version = version.Substring(version.LastIndexOf(".", StringComparison.Ordinal) + 1);
                return version;
            }

            return null;
        }

        public static async Task KillProcess(ESoftwareApplicaiton app){
            // The ".exe" suffix is dropped because Process.ProcessName carries no extension, and
            // an empty result leaves nothing to match.
            var processName = app.GetProcessName()?.Replace(".exe", "");
            if (string.IsNullOrEmpty(processName)) return;
            try{
                await Task.Run(() =>{
                    // Every process whose name matches, ignoring case, is killed. An exception
                    // from any Kill ends the loop and is swallowed by the empty catch, so later
                    // matches keep running.
                    var processes = Process.GetProcesses().Where(p => p.ProcessName.ToLower() == processName.ToLower());
                    foreach (var process in processes){
                        process.Kill();
                    }
                }).ConfigureAwait(true);
            }
            catch{
            }
        }

    }
}
