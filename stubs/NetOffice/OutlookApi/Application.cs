// Stand-in for NetOffice's OutlookApi.dll: Outlook is a host program that is not rebuilt here.
namespace NetOffice.OutlookApi
{
    using NetOffice.OutlookApi.Enums;

    public class Application : COMObject
    {
        private readonly Explorer _explorer = new Explorer();

        public static Application GetActiveInstance(bool throwIfNotFound = true) => GetActive<Application>(throwIfNotFound);

        /// <summary>
        /// The type is ignored, and each call gives a new namespace without the profile that an
        /// earlier Logon set.
        /// </summary>
        public _NameSpace GetNamespace(string type) => new _NameSpace();

        public Explorer ActiveExplorer() => _explorer;
    }

    public class _NameSpace
    {
        public string CurrentProfileName { get; private set; }

        public void Logon(string profile, string password, bool showDialog, bool newSession) => CurrentProfileName = profile;
    }

    public class Explorer
    {
        public OlWindowState WindowState { get; set; } = OlWindowState.olNormalWindow;
    }
}

namespace NetOffice.OutlookApi.Enums
{
    public enum OlAlign
    {
    }

    public enum OlWindowState
    {
        olMaximized = 0,
        olMinimized = 1,
        olNormalWindow = 2
    }
}
