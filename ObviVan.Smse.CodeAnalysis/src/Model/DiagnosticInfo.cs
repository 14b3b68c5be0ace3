/*
 * Holds one diagnostic record as settable properties; deriving from MarshalByRefObject lets a
 * caller in another application domain use it by reference rather than through a copy.
 */
using System;
using ObviVan.Smse.Interface;

namespace ObviVan.Smse.CodeAnalysis.Model{
    public class DiagnosticInfo : MarshalByRefObject, IDiagnosticInfo{
        #region implementation of IDiagnosticInfo

        public string Category { get; set; }
        public string Code { get; set; }
        public string CustomTags { get; set; }
        public string Description { get; set; }
        public string DescriptorSeverity { get; set; }
        public string HelpLinkUri { get; set; }
        public bool IsInSource { get; set; }
        public bool IsWarningAsError { get; set; }
        public int LocationEndCharacter { get; set; }
        public int LocationEndLine { get; set; }

        public string LocationKind { get; set; }

        public string LocationPath { get; set; }
        public int LocationStartCharacter { get; set; }
        public int LocationStartLine { get; set; }
        public string Message { get; set; }
        public string Severity { get; set; }
        public string Title { get; set; }

        public int WarningLevel { get; set; }

        public override string ToString(){
            return
                $"{DescriptorSeverity} ({Code}) Line: {LocationStartLine} character: {LocationStartCharacter}\n    {Message}\n";
        }

        #endregion
    }
}
