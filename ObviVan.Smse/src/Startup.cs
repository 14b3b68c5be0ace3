/*
 * Supplies the entry point that a host calls through Invoke with a loosely typed parameter object.
 * Invoke either hands back two version-lookup delegates, or registers an assembly resolver and
 * builds a Driver from values read off that object. Both delegates go through
 * GetSoftwareVersionDefault and differ only in whether the version is read from the registry. The
 * resolver tries three sources in turn: a file beside the Driver assembly for names starting with
 * "ObviVan.Smse", then assemblies already loaded, then the fixed DllNames list.
 */
#pragma warning disable 169
namespace ObviVan.Smse
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Threading.Tasks;
	using ObviVan.Smse.CodeAnalysis;
	using ObviVan.Smse.Interface;
	using Assembly = System.Reflection.Assembly;
	using Debug = System.Diagnostics.Debug;
	using File = System.IO.File;

	public class Startup
	{
		/// <summary>
		/// Each read creates a new delegate bound to this instance, so the host can call it later.
		/// </summary>
		public Func<object, Task<object>> GetSoftwareVersion => GetSoftwareVersionImpl;

		public Func<object, Task<object>> GetSoftwareVersionFromRegistry => GetSoftwareVersionFromRegistryImpl;

		public static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			// Only the simple name is kept, so "Foo.Bar, Culture=neutral" becomes "Foo.Bar" for
			// every comparison below.
			var remainder = args.Name.Split(',')[0];
			var assemblyName = new AssemblyName(remainder).Name;

			// The prefix test is case-sensitive, unlike the later name matches.
			if (assemblyName.StartsWith("ObviVan.Smse"))
			{
				var currentAssembly = typeof( Driver ).Assembly.Location;
				var directoryName = Path.GetDirectoryName(currentAssembly);
				if (directoryName != null)
				{
					// The simple name with ".dll" is joined to the folder, so a request by the full
					// display name finds the file beside this assembly.
					var assemblyPath = Path.Combine(directoryName, assemblyName + ".dll");
					// When the file is absent, the search falls through to the assemblies already
					// loaded.
					if (File.Exists(assemblyPath))
					{
						return Assembly.LoadFrom(assemblyPath);
					}
				}
			}

			Trace.WriteLine(">>> " + assemblyName);

			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				var asmRemainder = assembly.FullName.Split(',')[0];
				var asmName = new AssemblyName(asmRemainder);
				// A case-insensitive match on the simple name reuses a loaded assembly whatever
				// its version.
				if (asmName.Name.Equals(assemblyName, StringComparison.InvariantCultureIgnoreCase))
				{
					return assembly;
				}
			}


			try
			{
				// Every ".dll" is stripped before the compare, so a request for "log4net" matches
				// the list entry "log4net.dll".
				var name = DllNames.FirstOrDefault
				(
					n
						=>
					{
						return assemblyName.Equals
						(
							n.Replace(".dll", ""),
							StringComparison.InvariantCultureIgnoreCase
						);
					}
				);

				if (string.IsNullOrEmpty(name))
				{
					// A null return tells the runtime this handler could not supply the assembly.
					return null;
				}

				// Reaching this point stops in the debugger only when one is already attached.
				if (Debugger.IsAttached)
				{
					Debugger.Break();
				}

				// Listed dependencies are loaded from the folder of this assembly.
				var assemblyFolder = Path.GetDirectoryName(typeof( Driver ).Assembly.Location);
				var dll = Path.Combine(assemblyFolder, name);

				return Assembly.LoadFrom(dll);
			}
			catch (Exception e)
			{
				// A failed LoadFrom is only traced, and the method then returns null.
				Trace.WriteLine("assembly resolve error: " + e.Message);
			}

			return null;
		}

		public Task<object> GetSoftwareVersionDefault(object parameters, bool fromRegistry = false)
		{
			// The parameter object itself is taken as the application name string.
			var appArgName = parameters.GetAsOrDefault<string>(p => p);

			if (string.IsNullOrEmpty(appArgName))
			{
				return Task.FromResult((object) new
				{
					success = false,
					version = "",
					name = "",
					message = "the application argument is null or undefined",
				});
			}

			// Any name that parses to NONE gets the same failure object as an empty name.
			var app = appArgName.ParseApplication();
			if (app == ESoftwareApplicaiton.NONE)
			{
				return Task.FromResult((object) new
				{
					success = false,
					version = "",
					name = "",
					message = "the application argument parsed to ESoftwareApplicaiton enum with value of 'NONE'",
				});
			}

			// Both branches return an already completed task, and the only difference is where the
			// version comes from.
			return fromRegistry
				? Task.FromResult(
					(object) new
					{
						success = true, version = app.GetVersionFromRegistry(), name = app.ToString(),
						message = "Successfully queryed the softare for version"
					})
				: Task.FromResult(
					(object) new
					{
						success = true, version = app.GetVersion(false), name = app.ToString(),
						message = "Successfully queryed the softare for version"
					});
		}

		public Task<object> GetSoftwareVersionFromRegistryImpl(object parameters)
		{
			return GetSoftwareVersionDefault(parameters, true);
		}

		public Task<object> GetSoftwareVersionImpl(object parameters)
		{
			return GetSoftwareVersionDefault(parameters);
		}


		public async Task<object> Invoke(object parameters)
		{
			CodeAnalysis.Debug.AttachOrBreak();
			Debug.WriteLine("INVOKE Called");

			var stopWatch = Stopwatch.StartNew();
			stopWatch.Start();

			// ReSharper disable once InvertIf
			if (parameters.GetAsOrDefault<bool>(t => t.getSoftwareVersion))
			{
				return new
				{
					getSoftwareVersion = GetSoftwareVersion,
					getSoftwareVersionFromRegistry = GetSoftwareVersionFromRegistry,
				};
			}

			// The resolver is attached before the driver is built so its dependencies can be
			// found; it is detached first, so repeated calls attach it once.
			AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

			// The application stays NONE when no name is given.
			var application = ESoftwareApplicaiton.NONE;
			string applicationName = parameters.GetAsOrDefault<string>(t => t.application);
			if (!string.IsNullOrEmpty(applicationName))
			{
				application = applicationName.ParseApplication();
			}

			var language = parameters.GetAsOrDefault<string>(t => t.language);
			var path = parameters.GetAsOrDefault<string>(t => t.resourceFolder);
			var testId = parameters.GetAsOrDefault<int>(t => t.testId);
			var workingDirectory = parameters.GetAsOrDefault<string>(t => t.workingDirectory);
			var caption = parameters.GetAsOrDefault<string>(t => t.caption);
			var testResultId = parameters.GetAsOrDefault<int>(t => t.testResultId);

			// Scripts are read dynamically because each entry is checked at run time for its
			// member types.
			dynamic sample = parameters;

			var scriptList = new List<(int, string)>();

			try
			{
				// Only an array is walked, and an entry is kept only when its identifier is an int
				// and its authorScript is a string.
				if (sample.scripts != null && sample.scripts is Array)
				{
					foreach (var item in sample.scripts)
					{
						if (item.identifier != null
							&& item.identifier is int)
						{
							int id = item.identifier;
							if (item.authorScript != null
								&& item.authorScript is string)
							{
								scriptList.Add((id, item.authorScript as string));
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}

			// The time is logged before the Driver is constructed, so constructor work is not
			// counted.
			Debug.WriteLine("INVOKE Finished: " + stopWatch.ElapsedMilliseconds);
			stopWatch.Stop();
			return new Driver
			(
				application,
				testId,
				testResultId,
				language,
				workingDirectory,
				path,
				scriptList.ToArray(),
				caption
			);
		}

		/// <remarks>Default assemblies to which we should give preference</remarks>
		static readonly List<string> DllNames = new List<string> { "AccessApi.dll", "ADODBApi.dll", "DAOApi.dll", "ExcelApi.dll", "JetBrains.Annotations.dll", "log4net.dll", "MSComctlLibApi.dll", "MSDATASRCApi.dll", "NetOffice.dll", "OfficeApi.dll", "OutlookApi.dll", "OWC10Api.dll", "PowerPointApi.dll", "stdole.dll", "VBIDEApi.dll", "WordApi.dll",};
	}
}
