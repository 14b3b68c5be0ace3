// Stand-in for NetOffice's WordApi.dll: Word is a host program that is not rebuilt here.
namespace NetOffice.WordApi
{
    using NetOffice.WordApi.Enums;

    public class Application : COMObject
    {
        public static Application GetActiveInstance(bool throwIfNotFound = true) => GetActive<Application>(throwIfNotFound);

        public Documents Documents { get; } = new Documents();

        public Document ActiveDocument => Documents.Active;

        public WdWindowState WindowState { get; set; }

        public WdAlertLevel DisplayAlerts { get; set; } = WdAlertLevel.wdAlertsAll;

        public void Activate()
        {
        }
    }

    public class Documents : OfficeFiles<Document>
    {
    }

    public class Document : OfficeFile
    {
        /// <summary>
        /// This copies the file already on disk, whereas Word writes the open document with its
        /// changes to the new name.
        /// </summary>
        public void SaveAs2(string fileName) => SaveAs(fileName);
    }
}

namespace NetOffice.WordApi.Enums
{
    public enum WdColor
    {
    }

    public enum WdWindowState
    {
        wdWindowStateNormal = 0,
        wdWindowStateMaximize = 1,
        wdWindowStateMinimize = 2
    }

    public enum WdAlertLevel
    {
        wdAlertsNone = 0,
        wdAlertsAll = -1
    }
}
