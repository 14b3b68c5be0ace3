/*
 * Runs a Driver's EnsureSavedProjectFile and SaveProjectFile against a Python script served over
 * HTTP on a loopback port. The script keeps its files in a folder under Root, kept apart from the
 * local saved folder. The constructor picks the port, starts the script and waits until it accepts
 * connections; Dispose ends it before the base cleanup runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace ObviVan.Smse.Tests
{
    /// <summary>
    /// EnsureSavedProjectFile and SaveProjectFile against the document service stand-in
    /// (stubs/docservice), started on a free loopback port.
    /// </summary>
    public class SavedProjectFileTests : HostTest
    {
        private readonly Process _service;
        private readonly string _url;
        private readonly string _stored;
        private readonly string _localSaved;

        public SavedProjectFileTests()
        {
            _stored = Path.Combine(Root, "service");
            _localSaved = Path.Combine(Root, "saved");
            Directory.CreateDirectory(_stored);
            Directory.CreateDirectory(Working);
            // Binding port 0 lets the system choose a free port, which is released at once so the
            // script can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The script path is resolved three folders above the test binary's folder.
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "stubs", "docservice");
            _service = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" {port} \"{_stored}\"") { UseShellExecute = false });
            _url = "http://127.0.0.1:" + port;
            // Connection attempts repeat every 100 ms, at most 100 times, so tests start once the
            // script listens or after about 10 seconds.
            for (var i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) break; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        private object Ensure(Driver driver, string fileName)
        {
            return Call(driver.EnsureSavedProjectFile, new { fileName, localSavedDocsDirectory = _localSaved, documentServiceUrl = _url });
        }

        [Fact]
        public void EnsureSavedProjectFileFetchesTheStoredFileElseTheLocalCopy()
        {
            // letter_5001 exists only in service storage and letter_5002 only in the local saved
            // folder. Each is copied into Working and its Working path returned; a file found in
            // neither place gives an empty string.
            File.WriteAllText(Path.Combine(_stored, "letter_5001.docx"), "from the service");
            Directory.CreateDirectory(_localSaved);
            File.WriteAllText(Path.Combine(_localSaved, "letter_5002.docx"), "saved here");
            var driver = Start(new { application = "WORD", testId = 20, workingDirectory = Working });

            Assert.Equal(Path.Combine(Working, "letter_5001.docx"), Ensure(driver, "letter_5001.docx"));
            Assert.Equal("from the service", File.ReadAllText(Path.Combine(Working, "letter_5001.docx")));
            Assert.Equal(Path.Combine(Working, "letter_5002.docx"), Ensure(driver, "letter_5002.docx"));
            Assert.Equal("saved here", File.ReadAllText(Path.Combine(Working, "letter_5002.docx")));
            Assert.Equal("", Ensure(driver, "letter_5003.docx"));
        }

        [Fact]
        public void SaveProjectFileUploadsTheFilesOfTheResultNamedInTheFileName()
        {
            // The result number 5001 in the file name picks the files: the working letter is
            // copied to the local saved folder, and local files ending in _5001 are uploaded while
            // letter_5009 is not. Removing the working and local copies afterwards shows the
            // letter itself reached the service, since Ensure then brings it back from there.
            File.WriteAllText(Path.Combine(Working, "letter_5001.docx"), "my answer");
            Directory.CreateDirectory(_localSaved);
            File.WriteAllText(Path.Combine(_localSaved, "notes_5001.txt"), "notes");
            File.WriteAllText(Path.Combine(_localSaved, "letter_5009.docx"), "another result");
            var driver = Start(new { application = "WORD", testId = 21, workingDirectory = Working });

            Assert.Equal(true, Call(driver.SaveProjectFile, new
            {
                fileName = "letter_5001.docx", templateName = "letter.docx", localSavedDocsDirectory = _localSaved,
                isSaveToCloud = true, documentServiceUrl = _url
            }));

            Assert.Equal("my answer", File.ReadAllText(Path.Combine(_localSaved, "letter_5001.docx")));
            Assert.Equal("notes", File.ReadAllText(Path.Combine(_stored, "notes_5001.txt")));
            Assert.False(File.Exists(Path.Combine(_stored, "letter_5009.docx")));
            File.Delete(Path.Combine(Working, "letter_5001.docx"));
            Directory.Delete(_localSaved, true);
            Assert.Equal(Path.Combine(Working, "letter_5001.docx"), Ensure(driver, "letter_5001.docx"));
            Assert.Equal("my answer", File.ReadAllText(Path.Combine(Working, "letter_5001.docx")));
        }

        public override void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already ended; catching
            // it lets base.Dispose still run.
            try { _service.Kill(); }
            catch (InvalidOperationException) { }
            base.Dispose();
        }
    }
}
