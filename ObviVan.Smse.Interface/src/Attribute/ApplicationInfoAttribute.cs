/*
 * Attaches per-member metadata to enum values, mainly host application identity: process name, COM
 * window class name, registry App Path and class-root names, NetOffice namespaces with aliases,
 * and resource file extensions. The constructor parameters feed settable properties, so values can
 * be given positionally, as named arguments, or through property assignment.
 */
using System;

namespace ObviVan.Smse.Interface.Attribute
{
    /// <summary>
    /// Enum members compile to fields, so the Field target is what allows this attribute on
    /// individual enum values.
    /// </summary>
    [AttributeUsage( AttributeTargets.Field | AttributeTargets.Enum )]
    public class ApplicationInfoAttribute(
    string processName = "",
    string comClassName = "",
    string registryAppPathName = "",
    string registryClassesRootName = "",
    string? netOfficeNs = default,
    string? netOfficeNsAlias = default,
    string? netOfficeEnumNs = default,
    string? netOfficeEnumNsAlias = default,
    string[]? resourceExtentions = default ) : System.Attribute
    {
        /// <summary>
        /// The four non-nullable strings default to "" when omitted, while the NetOffice and
        /// extension values default to null.
        /// </summary>
        public string ComClassName { get; set; } = comClassName;

        public string[]? ResourceExtentions { get; set; } = resourceExtentions;

        public string RegistryClassesRootName { get; set; } = registryClassesRootName;

        public string? NetOfficeEnumNs { get; set; } = netOfficeEnumNs;

        public string? NetOfficeEnumNsAlias { get; set; } = netOfficeEnumNsAlias;

        public string? NetOfficeNs { get; set; } = netOfficeNs;

        public string? NetOfficeNsAlias { get; set; } = netOfficeNsAlias;

        public string ProcessName { get; set; } = processName;

        public string RegistryAppPathName { get; set; } = registryAppPathName;

    }   //ApplicationInfoAttribute
}
