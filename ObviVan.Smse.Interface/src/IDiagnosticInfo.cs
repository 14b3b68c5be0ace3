/*
 * Describes a single compiler diagnostic as flat strings and integers: category, code, severity,
 * message text and source location. Consumers can then use it without needing the compiler
 * library's own diagnostic types.
 */
namespace ObviVan.Smse.Interface
{
	public interface IDiagnosticInfo
	{
		string Category									{ get; set; }
		string Code										{ get; set; }
		string CustomTags								{ get; set; }
		string Description								{ get; set; }
		string DescriptorSeverity						{ get; set; }
		string HelpLinkUri								{ get; set; }
		bool IsInSource									{ get; set; }
		bool IsWarningAsError							{ get; set; }
		/// <summary>
		/// Location fields split into a start and end position, each given as a line and a
		/// character.
		/// </summary>
		int LocationEndCharacter						{ get; set; }
		int LocationEndLine								{ get; set; }
		string LocationKind								{ get; set; }
		string LocationPath								{ get; set; }
		int LocationStartCharacter						{ get; set; }
		int LocationStartLine							{ get; set; }
		string Message									{ get; set; }
		string Severity									{ get; set; }
		string Title									{ get; set; }
		int WarningLevel								{ get; set; }
		string ToString();
	}
}
