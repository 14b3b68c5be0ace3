// Stand-in for NetOffice's ExcelApi.dll: Excel is a host program that is not rebuilt here.
namespace NetOffice.ExcelApi
{
    using NetOffice.ExcelApi.Enums;

    public class Application : COMObject
    {
        public static Application GetActiveInstance(bool throwIfNotFound = true) => GetActive<Application>(throwIfNotFound);

        public Workbooks Workbooks { get; } = new Workbooks();

        /// <summary>
        /// Here this is the last workbook opened, whatever window Excel has active.
        /// </summary>
        public Workbook ActiveWorkbook => Workbooks.Active;

        public XlWindowState WindowState { get; set; } = XlWindowState.xlNormal;

        public bool DisplayAlerts { get; set; } = true;
    }

    public class Workbooks : OfficeFiles<Workbook>
    {
    }

    public class Workbook : OfficeFile
    {
    }
}

namespace NetOffice.ExcelApi.Enums
{
    public enum Constants
    {
    }

    public enum XlWindowState
    {
        xlMaximized = -4137,
        xlMinimized = -4140,
        xlNormal = -4143
    }
}
