// Stand-in for NetOffice's PowerPointApi.dll: PowerPoint is a host program that is not rebuilt here.
namespace NetOffice.PowerPointApi
{
    using NetOffice.OfficeApi.Enums;
    using NetOffice.PowerPointApi.Enums;

    public class Application : COMObject
    {
        public static Application GetActiveInstance(bool throwIfNotFound = true) => GetActive<Application>(throwIfNotFound);

        public Presentations Presentations { get; } = new Presentations();

        public Presentation ActivePresentation => Presentations.Active;

        public new MsoTriState Visible
        {
            get => base.Visible ? MsoTriState.msoTrue : MsoTriState.msoFalse;
            set => base.Visible = value == MsoTriState.msoTrue;
        }

        public PpWindowState WindowState { get; set; } = PpWindowState.ppWindowNormal;

        public PpAlertLevel DisplayAlerts { get; set; } = PpAlertLevel.ppAlertsAll;

        public void Activate()
        {
        }
    }

    public class Presentations : OfficeFiles<Presentation>
    {
    }

    public class Presentation : OfficeFile
    {
        /// <summary>
        /// The format is ignored and the file is copied as it is, whereas PowerPoint writes the
        /// presentation in that format.
        /// </summary>
        public void SaveAs(string fileName, PpSaveAsFileType fileFormat) => SaveAs(fileName);

        public void Close() => Close(false);
    }
}

namespace NetOffice.PowerPointApi.Enums
{
    public enum PpActionType
    {
    }

    public enum PpWindowState
    {
        ppWindowNormal = 1,
        ppWindowMinimized = 2,
        ppWindowMaximized = 3
    }

    public enum PpAlertLevel
    {
        ppAlertsNone = 1,
        ppAlertsAll = 2
    }

    public enum PpSaveAsFileType
    {
        ppSaveAsOpenXMLPresentation = 24
    }
}
