/*
 * Helpers for the library's calls. They read an application's version by starting or attaching to
 * the program through SoftwareDiscovery, or from the registry. They also pull typed values out of
 * the loosely typed parameter objects the host passes in, read a list without going out of range,
 * flatten a Roslyn Diagnostic into a DiagnosticInfo, and load log4net settings from a file.
 * GetAsArrayOrDefault builds on GetAsOrDefault, so both give default for a missing member instead
 * of throwing. The class holds no fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using log4net.Config;
using Microsoft.CodeAnalysis;
using Microsoft.CSharp.RuntimeBinder;
using ObviVan.Smse.CodeAnalysis.Model;
using ObviVan.Smse.Interface;

namespace ObviVan.Smse.CodeAnalysis
{
    public static class Extensions
    {
        /// <summary>
        /// Starts or attaches the Office program to read its version; null for any other
        /// application.
        /// </summary>
        public static string GetVersion(this ESoftwareApplicaiton application, bool forDisplay)
        {
            switch (application)
            {
                case ESoftwareApplicaiton.WORD: return SoftwareDiscovery.GetVersion<NetOffice.WordApi.Application>(forDisplay);
                case ESoftwareApplicaiton.EXCEL: return SoftwareDiscovery.GetVersion<NetOffice.ExcelApi.Application>(forDisplay);
                case ESoftwareApplicaiton.OUTLOOK: return SoftwareDiscovery.GetVersion<NetOffice.OutlookApi.Application>(forDisplay);
                case ESoftwareApplicaiton.POWERPOINT: return SoftwareDiscovery.GetVersion<NetOffice.PowerPointApi.Application>(forDisplay);
                case ESoftwareApplicaiton.ACCESS: return SoftwareDiscovery.GetVersion<NetOffice.AccessApi.Application>(forDisplay);
                // Members without an Office program, such as NONE, end here, so callers of
                // GetVersion must handle a null result.
                default: return null;
            }
        }

        public static string GetVersionFromRegistry(this ESoftwareApplicaiton application)
        {
            return SoftwareDiscovery.GetVersion(application);
        }

        /// <summary>
        /// Reads one member of a parameter object as Edge.js hands it over (an ExpandoObject);
        /// default when the member is missing or of another type.
        /// </summary>
        public static T GetAsOrDefault<T>(this object parameters, Func<dynamic, object> member)
        {
            try
            {
                // The type pattern rejects both a null result and a value of another type, with no
                // conversion attempted. With questionId = 3, reading it as int gives 3, but
                // reading it as long gives 0, because a boxed int is not a long. Reading a member
                // that the dynamic object lacks throws RuntimeBinderException, which the catch
                // turns into default.
                return parameters != null && member(parameters) is T value ? value : default;
            }
            catch (RuntimeBinderException)
            {
                return default;
            }
        }

        /// <summary>
        /// Reads an array member (object[] from Edge.js) as T[]; default when it is missing or not
        /// an array.
        /// </summary>
        public static T[] GetAsArrayOrDefault<T>(this object parameters, Func<dynamic, object> member)
        {
            var items = parameters.GetAsOrDefault<System.Collections.IEnumerable>(member);
            // An array already typed T[] is returned as it is. An object[] is filtered to its
            // items of type T, so {"a", 1, "b"} read as string[] gives {"a", "b"}. Any other
            // sequence, such as a List or a string, gives null.
            return items is T[] array ? array : (items as object[])?.OfType<T>().ToArray();
        }

        public static T TryGet<T>(this IList<T> list, int index)
        {
            // A null list, a negative index or one past the end gives default(T) instead of
            // throwing. For example, index 3 on a three-item list of strings gives null.
            return list != null && index >= 0 && index < list.Count ? list[index] : default;
        }

        public static IDiagnosticInfo AsDiagnostic(this Diagnostic diagnostic)
        {
            // Roslyn line positions are zero-based, so a diagnostic on the first line of a file
            // reports LocationStartLine 0.
            var span = diagnostic.Location.GetLineSpan();
            return new DiagnosticInfo
            {
                Category = diagnostic.Descriptor.Category,
                Code = diagnostic.Id,
                CustomTags = string.Join(",", diagnostic.Descriptor.CustomTags),
                Description = diagnostic.Descriptor.Description.ToString(),
                DescriptorSeverity = diagnostic.Descriptor.DefaultSeverity.ToString(),
                HelpLinkUri = diagnostic.Descriptor.HelpLinkUri,
                IsInSource = diagnostic.Location.IsInSource,
                IsWarningAsError = diagnostic.IsWarningAsError,
                LocationEndCharacter = span.EndLinePosition.Character,
                LocationEndLine = span.EndLinePosition.Line,
                LocationKind = diagnostic.Location.Kind.ToString(),
                LocationPath = span.Path,
                LocationStartCharacter = span.StartLinePosition.Character,
                LocationStartLine = span.StartLinePosition.Line,
                Message = diagnostic.GetMessage(),
                Severity = diagnostic.Severity.ToString(),
                Title = diagnostic.Descriptor.Title.ToString(),
                WarningLevel = diagnostic.WarningLevel
            };
        }

        /// <summary>
        /// Configures log4net from the given file; false when the file is missing or gives no
        /// configuration.
        /// </summary>
        internal static bool ConfigureLogger(string configFilePath)
        {
            // It returns before log4net is touched, so a missing file leaves whatever
            // configuration the repository already had.
            if (string.IsNullOrEmpty(configFilePath) || !File.Exists(configFilePath)) return false;
            var repository = LogManager.GetRepository(typeof(Extensions).Assembly);
            XmlConfigurator.Configure(repository, new FileInfo(configFilePath));
            return repository.Configured;
        }
    }
}
