/*
 * Defines the shared contract types for script units that drive host applications.
 * ESoftwareApplicaiton tags each host with ApplicationInfoAttribute strings, and Location gives
 * role names to ETranslationLocation values used by ITranslationList. IScriptUnit combines
 * IDocuments, IInterop and IDisposable with validation delegates keyed by integer ids.
 * IScriptAuthoring and IScriptAuthoringWithApp describe the authoring side, while IQuestion and
 * IScriptResource describe question data and resources.
 */
using System;
using System.Collections.Generic;
using ObviVan.Smse.Interface.Attribute;
using NetOffice;

namespace ObviVan.Smse.Interface;

/// <summary>Enum ETranslationLocation</summary>
public enum ETranslationLocation
{
    /// <summary>
    /// NONE is zero, the value of an uninitialized ETranslationLocation, so the colors that follow
    /// run from RED = 1 through BLACK = 7.
    /// </summary>
    NONE = 0,

    RED,
    GREEN,
    ORANGE,
    PURPLE,
    BLUE,
    YELLOW,
    BLACK
}  //ETranslationLocation

/// <summary>Enum ESoftwareApplicaiton</summary>
public enum ESoftwareApplicaiton
{
    [ApplicationInfo(
        processName: "",
        comClassName: "",
        registryAppPathName: "",
        registryClassesRootName: ""
    )]
    NONE = 0,

    /// <summary>
    /// Among the members, only this one supplies resourceExtentions, so reading that property on
    /// any other member gives null.
    /// </summary>
    [ApplicationInfo(
        processName: "winword", comClassName: "OpusApp", registryAppPathName: @"Winword.exe", registryClassesRootName: @"Word.Application",
        netOfficeNs: "NetOffice.WordApi", netOfficeNsAlias: "Word", netOfficeEnumNs: "WordEnums", netOfficeEnumNsAlias: "NetOffice.WordApi.Enums",
        resourceExtentions: new[] { ".doc", ".docx" } )]
    WORD,

    [ApplicationInfo(
        processName: @"excel.exe", comClassName: "XLMAIN", registryAppPathName: @"excel.exe", registryClassesRootName: @"Excel.Application",
        netOfficeNs: "NetOffice.ExcelApi", netOfficeNsAlias: "Excel", netOfficeEnumNs: "ExcelEnums", netOfficeEnumNsAlias: "NetOffice.ExcelApi.Enums" )]
    EXCEL,

    [ApplicationInfo(
        processName: @"outlook.exe", comClassName: "rctrl_renwnd32", registryAppPathName: @"OUTLOOK.exe", registryClassesRootName: @"Outlook.Application",
        netOfficeNs: "NetOffice.OutlookApi", netOfficeNsAlias: "Outlook", netOfficeEnumNs: "OutlookEnums", netOfficeEnumNsAlias: "NetOffice.OutlookApi.Enums" )]
    OUTLOOK,

    [ApplicationInfo(
        processName: "powerpnt.exe", comClassName: "PPTFrameClass", registryAppPathName: @"powerpnt.exe", registryClassesRootName: @"PowerPoint.Application",
        netOfficeNs: "NetOffice.PowerPointApi", netOfficeNsAlias: "PowerPoint", netOfficeEnumNs: "PowerPointEnums", netOfficeEnumNsAlias: "NetOffice.PowerPointApi.Enums" )]
    POWERPOINT,

    /// <summary>
    /// With only the App Path name given, the other three strings are "" and the NetOffice
    /// namespaces are null.
    /// </summary>
    [ApplicationInfo( registryAppPathName: "OneNote.exe" )]
    ONENOTE,

    [ApplicationInfo( registryAppPathName: "mspub.exe" )]
    PUBLISHER,

    [ApplicationInfo(
        processName: "msaccess.exe", comClassName: "OMain", registryAppPathName: @"msaccess.exe", registryClassesRootName: @"Access.Application",
        netOfficeNs: "NetOffice.AccessApi", netOfficeNsAlias: "Access", netOfficeEnumNs: "AccessEnums", netOfficeEnumNsAlias: "NetOffice.AccessApi.Enums" )]
    ACCESS,

    /// <summary>
    /// No NetOffice namespaces are given here, so those properties stay null.
    /// </summary>
    [ApplicationInfo(
        processName: "acad.exe", comClassName: "AutoCAD.Application", registryAppPathName: "", registryClassesRootName: "" )]
    AUTOCAD,

    /// <summary>
    /// These members carry only empty strings, like NONE, and are told apart by enum value alone.
    /// </summary>
    [ApplicationInfo(
        processName: "", comClassName: "", registryAppPathName: "", registryClassesRootName: "" )]
    THREEDSMAX,

    [ApplicationInfo(
        processName: "", comClassName: "", registryAppPathName: "", registryClassesRootName: "" )]
    INVENTOR,

    [ApplicationInfo(
        processName: "", comClassName: "", registryAppPathName: "", registryClassesRootName: "" )]
    MAYA,

    [ApplicationInfo(
        processName: "", comClassName: "", registryAppPathName: "", registryClassesRootName: "" )]
    REVIT,

    [ApplicationInfo(
        processName: "", comClassName: "", registryAppPathName: "", registryClassesRootName: "" )]
    FUSION

}   //ESoftwareApplicaiton

/// <summary>
/// Gives role names to the color values; several names share one value, such as DOCUMENT and BLUE,
/// which are both 5. A switch that lists both as cases therefore fails to compile because of the
/// duplicate label.
/// </summary>
public struct Location
{
    public const ETranslationLocation NONE = ETranslationLocation.NONE;

    public const ETranslationLocation RED = ETranslationLocation.RED;

    public const ETranslationLocation GREEN = ETranslationLocation.GREEN;

    /// <summary>
    /// APPLICATION_UI is GREEN (2), and APPLICATION is PURPLE (4), so these two similar names refer
    /// to different locations.
    /// </summary>
    public const ETranslationLocation APPLICATION_UI = ETranslationLocation.GREEN;

    public const ETranslationLocation ORANGE = ETranslationLocation.ORANGE;

    public const ETranslationLocation PURPLE = ETranslationLocation.PURPLE;

    public const ETranslationLocation APPLICATION = ETranslationLocation.PURPLE;

    public const ETranslationLocation BLUE = ETranslationLocation.BLUE;

    public const ETranslationLocation DOCUMENT = ETranslationLocation.BLUE;

    public const ETranslationLocation YELLOW = ETranslationLocation.YELLOW;

    public const ETranslationLocation WILDCARD = ETranslationLocation.YELLOW;

    public const ETranslationLocation BLACK = ETranslationLocation.BLACK;

    public const ETranslationLocation OTHER = ETranslationLocation.BLACK;

    /// <summary>
    /// SCRIPT_CODE and USER_INPUT are declared last but alias RED (1) and ORANGE (3).
    /// </summary>
    public const ETranslationLocation SCRIPT_CODE = ETranslationLocation.RED;

    public const ETranslationLocation USER_INPUT = ETranslationLocation.ORANGE;

}   //Location

/// <summary>
/// Working and archive directory paths, with a resources folder whose entries are copied into the
/// working directory; the copy reports its outcome as a bool.
/// </summary>
public interface IDocuments
{
    string ArchiveDirectory { get; }

    string WorkingDirectory { get; }

    void SetResourcesFolder( string folder );

    void SetDirectories( string working, string archive );

    void SetWorkingDirectory( string workingDir );

    bool CopyResourcesToWorking( params string[] resources );

}   //IDocuments

public interface IError
{
    string Message { get; set; }

    int Severity { get; set; }

}   //IError

public interface IErrors
{
    List<string> ErrorsCollection { get; }

}   //IErrors

public interface IInterop
{
    bool InitializeLogger( string configFilePath );

    void SetLanguage( string language );

}   //IInterop

/// <summary>
/// Individual Instructions entries may be null, because the element type is a nullable tuple.
/// </summary>
public interface IQuestion
{
    (int, string)?[] Instructions		{ get; set; }
    IList<string> SampleDocs				{ get; set; }
    string Answers						{ get; set; }
    string Product						{ get; set; }
    int? QuestionId						{ get; set; }
    string QuestionName					{ get; set; }
    string ScenarioDescription			{ get; set; }
    int? ScenarioId						{ get; set; }
    string ScenarioName					{ get; set; }
    string Script							{ get; set; }
    int? Version							{ get; set; }
    string SampleDocsFolder				{ get; set; }

}   //IQuestion

/// <summary>
/// Because it inherits IErrors, any implementer also exposes ErrorsCollection; Bag accepts keys and
/// values of any type.
/// </summary>
public interface IScriptAuthoring : IErrors
{
    Dictionary<object, object> Bag { get; }

    ITranslationList Translation { get; }

    List<object> Parameters { get; set; }

    string SmsVersion { get; set; }

    void CleanupQuestion();

    void CloseActiveDocuments( bool saveOnClose = false );

    string GetActiveFileName();

    void CloseApp();

    void CloseDialogs();

    /// <summary>
    /// nint holds a handle of native pointer size, which is 4 or 8 bytes depending on the process.
    /// </summary>
    nint GetAccessApplicationHwnd();

    [Obsolete( "currently this isnt being used anywhere" )]
    string GetUserSavePath();

    void MaximizeApp();

    void MinimizeApp();

    void NormalizeApp();

    [Obsolete( "currently this isnt being used anywhere" )]
    void SaveAs( params object[] parameters );

    void SetCaption( string captionStr = null );

    void SetUserSavePath( string path );

}   //IScriptAuthoring

/// <summary>
/// TApp is covariant, so IScriptAuthoringWithApp&lt;Derived&gt; converts to
/// IScriptAuthoringWithApp&lt;Base&gt;; the constraints require a NetOffice COM wrapper class with
/// a parameterless constructor.
/// </summary>
public interface IScriptAuthoringWithApp<out TApp> where TApp : class, ICOMObject, new()
{
    TApp MyOfficeApp { get; }

}   //IScriptAuthoringWithApp

/// <summary>
/// Combines equality with ordering; Equals(object) and ToString are redeclared, so overrides of the
/// object members satisfy them.
/// </summary>
public interface IScriptResource : IEquatable<IScriptResource>, IComparable<IScriptResource>
{
    int Id { get; set; }

    string Resource { get; set; }

    int CompareTo( IScriptResource other );

    bool Equals( object obj );

    bool Equals( IScriptResource other );

    string ToString();

}   //IScriptResource

/// <summary>
/// A parameterless validation callback whose result is an untyped object.
/// </summary>
public delegate object ValidateMethod();

/// <summary>
/// Inherits the IDocuments directory members and IInterop setup, and must be disposed.
/// </summary>
public interface IScriptUnit : IDisposable, IDocuments, IInterop
{
    bool IsInitialized { get; }

    bool DidUserQuitHostApp { get; }

    bool IsNewInstance { get; }

    /// <summary>
    /// Each entry pairs an integer id with a ValidateMethod, the same pair that AddValidateFunc
    /// takes.
    /// </summary>
    List<(int, ValidateMethod)> Scripts { get; set; }

    /// <summary>
    /// Each entry holds an integer, a parameter list and a string array.
    /// </summary>
    List<(int, List<object>, string[])> ParameterArchive { get; set; }

    void AddValidateFunc( int id, ValidateMethod function );

    bool IsOfficeAppOpenHost();

    /// <summary>
    /// The parenthesized defaults are plain constants: an empty caption, with force and tryAttach
    /// both false.
    /// </summary>
    bool AttachOrInstantiateHost( string caption = ( "" ), bool force = ( false ),
        bool tryAttach = ( false ) );

    bool MoveHostWindow( int width, int height, int x, int y );

    bool ActivateHostWindow();

    /// <summary>
    /// Only the first five arguments are required; by default the script is executed, the parameter
    /// order is 0, no saved document path is given, and parameters are not set without running.
    /// </summary>
    object TryInitialize(
            int identifier,
            string resourceFolder,
            string[] resouces,
            ITranslationList translations,
            string[] templates,
            bool executeScript = true,
            int validationParamOrder = 0,
            string savedDocPath = null,
            bool isSetParamsOnly = false );

    object TryValidate( int identifier );

    bool EnsureWorkingDirectory();

    /// <summary>
    /// These signatures match those in IScriptAuthoring, so one public method can satisfy both
    /// interfaces in a class that implements them.
    /// </summary>
    void CloseActiveDocuments( bool saveOnClose = false );

    void CloseApp();

    string GetActiveFileName();

}   //IScriptUnit
