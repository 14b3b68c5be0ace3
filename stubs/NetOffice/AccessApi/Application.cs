// Stand-in for NetOffice's AccessApi.dll: Access is a host program that is not rebuilt here.
namespace NetOffice.AccessApi
{
    using NetOffice.AccessApi.Enums;
    using NetOffice.DAOApi;

    public class Application : COMObject
    {
        public static Application GetActiveInstance(bool throwIfNotFound = true) => GetActive<Application>(throwIfNotFound);

        public CurrentProject CurrentProject { get; } = new CurrentProject();

        public DoCmd DoCmd { get; } = new DoCmd();

        public AcCommand LastCommand { get; private set; }

        /// <summary>
        /// The option is ignored here and the program is only marked as quit, whereas Access saves
        /// or discards open objects by it.
        /// </summary>
        public void Quit(AcQuitOption option) => Quit();

        public void CloseCurrentDatabase() => CurrentProject.FullName = "";

        public Database CurrentDb() => new Database { Name = CurrentProject.FullName };

        /// <summary>The stand-in has no window, so its handle is zero.</summary>
        public int hWndAccessApp() => 0;

        /// <summary>
        /// This only records the command, whereas Access carries it out.
        /// </summary>
        public void RunCommand(AcCommand command) => LastCommand = command;
    }

    public class CurrentProject
    {
        public string FullName { get; internal set; } = "";
    }

    public class DoCmd
    {
        public bool Warnings { get; private set; } = true;

        public void SetWarnings(bool warningsOn) => Warnings = warningsOn;

        public void Save()
        {
        }
    }
}

namespace NetOffice.AccessApi.Enums
{
    public enum AcView
    {
    }

    public enum AcQuitOption
    {
        acQuitSaveAll = 1,
        acQuitSaveNone = 2
    }

    public enum AcCommand
    {
        acCmdAppMaximize = 10,
        acCmdAppMinimize = 11,
        acCmdAppRestore = 9
    }
}
