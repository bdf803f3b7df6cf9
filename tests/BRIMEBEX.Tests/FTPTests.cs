using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BRIMEBEX.FTP;
using BRIMEBEX.Net.FTP;
using Xunit;

namespace BRIMEBEX.Tests
{
    /// <summary>Runs against the FTP server on 127.0.0.1:21 that the test command starts.</summary>
    public class FTPTests
    {
        private const string Host = "127.0.0.1";
        private const string User = "brimebex";
        private const string Password = "ftp-secret";
        /// <summary>
        /// The server's root folder on disk, taken from BRIMEBEX_TEST_RUN or the current folder,
        /// with "ftp" appended.
        /// </summary>
        private static readonly string Home = Path.Combine(Environment.GetEnvironmentVariable("BRIMEBEX_TEST_RUN") ?? ".", "ftp");

        /// <summary>
        /// Wraps text as an ASCII stream to use as the source of an upload.
        /// </summary>
        private static MemoryStream Text(string text)
        {
            return new MemoryStream(Encoding.ASCII.GetBytes(text));
        }

        /// <summary>A peer on port 21 of the given address that sends its replies in turn, the first as the greeting and each next one after a command line.</summary>
        private sealed class Peer : IDisposable
        {
            private readonly TcpListener _listener;

            public Peer(IPAddress address, params string[] replies)
            {
                _listener = new TcpListener(address, 21);
                _listener.Start();
                // Serves a single client on a background task; the listener is already started, so
                // a client can connect as soon as the constructor returns.
                Task.Run(() =>
                {
                    using (TcpClient client = _listener.AcceptTcpClient())
                    using (StreamReader reader = new StreamReader(client.GetStream()))
                    {
                        foreach (string reply in replies)
                        {
                            byte[] bytes = Encoding.ASCII.GetBytes(reply + "\r\n");
                            client.GetStream().Write(bytes, 0, bytes.Length);
                            // A null line means the client closed the connection, so no further
                            // replies are sent.
                            if (reader.ReadLine() == null)
                                break;
                        }
                    }
                });
            }

            public void Dispose()
            {
                // Stopping the listener refuses further connections; the accepted client is closed
                // by its using block.
                _listener.Stop();
            }
        }

        [Fact]
        public void FTPLibraryTransfersAndManagesFiles()
        {
            // Both temporary paths are removed in the finally block whatever the asserts do.
            string local = Path.Combine(Path.GetTempPath(), "library-upload.txt");
            string downloads = Path.Combine(Path.GetTempPath(), "brimebex-downloads");
            File.WriteAllText(local, "library contents");
            Directory.CreateDirectory(downloads);
            FTPLibrary ftp = new FTPLibrary(Host, User, Password);
            try
            {
                Assert.True(ftp.Upload(local));
                // Reading the file from Home proves the upload reached the server's disk.
                Assert.Equal("library contents", File.ReadAllText(Path.Combine(Home, "library-upload.txt")));

                // Download takes a local folder and a remote name and saves the file under that
                // name in the folder.
                Assert.True(ftp.Download(downloads, "library-upload.txt"));
                Assert.Equal("library contents", File.ReadAllText(Path.Combine(downloads, "library-upload.txt")));

                Assert.Contains("library-upload.txt", ftp.GetFileList());
                // Each detail line ends with a space followed by the file name.
                Assert.Contains(ftp.GetFilesDetailList(), line => line.EndsWith(" library-upload.txt"));

                Assert.True(ftp.Rename("library-upload.txt", "library-renamed.txt"));
                Assert.True(File.Exists(Path.Combine(Home, "library-renamed.txt")));

                Assert.True(ftp.MakeDir("library-folder"));
                Assert.True(Directory.Exists(Path.Combine(Home, "library-folder")));
                // Appending a path to the host points the library at a subfolder; an empty folder
                // gives empty lists, not the null seen after a bad login at 335.
                Assert.Empty(new FTPLibrary(Host + "/library-folder", User, Password).GetFileList());
                Assert.Empty(new FTPLibrary(Host + "/library-folder", User, Password).GetFilesDetailList());

                Assert.True(ftp.DeleteFTPFile("library-renamed.txt"));
                Assert.False(File.Exists(Path.Combine(Home, "library-renamed.txt")));
            }
            finally
            {
                File.Delete(local);
                Directory.Delete(downloads, true);
            }
        }

        [Fact]
        public void FTPLibraryFailuresAreWrappedOrNull()
        {
            FTPLibrary ftp = new FTPLibrary(Host, User, Password);
            // Transfer failures come back as a plain Exception whose message starts with the
            // operation's prefix.
            Exception e = Assert.Throws<Exception>(() => ftp.Download(Path.GetTempPath(), "no-such-file.txt"));
            Assert.StartsWith("Download Error: ", e.Message);
            Assert.StartsWith("Delete Error: ", Assert.Throws<Exception>(() => ftp.DeleteFTPFile("no-such-file.txt")).Message);
            Assert.Null(new FTPLibrary(Host, User, "wrong").GetFileList());
            Assert.Null(new FTPLibrary(Host, User, "wrong").GetFilesDetailList());
        }

        [Fact]
        public void FTPHelperRefusesABadLogin()
        {
            // The constructor connects and logs in straight away, so a bad password fails there.
            Exception e = Assert.Throws<Exception>(() => new FTPHelper(Host, User, "wrong"));
            Assert.Equal("Unable to logon to remote host", e.Message);
        }

        [Fact]
        public void FTPHelperConnectsOverIPv6AndRefusesAServerThatIsNotThere()
        {
            // nothing listens on 127.0.0.2:21
            Assert.Equal("Connection to remote server failed", Assert.Throws<Exception>(() => new FTPHelper("127.0.0.2", User, Password)).Message);
            // A 421 greeting is reported with the same message as a host where nothing listens.
            using (new Peer(IPAddress.Parse("127.0.0.3"), "421 Service not available", "421 Service not available"))
                Assert.Equal("Connection to remote server failed", Assert.Throws<Exception>(() => new FTPHelper("127.0.0.3", User, Password)).Message);
            // The Peer answers the greeting, USER, PASS and PWD in turn, showing the helper can
            // log in to an IPv6 literal address.
            using (new Peer(IPAddress.IPv6Loopback, "220 Ready", "331 Password required", "230 Logged in", "257 \"/\" is the current directory"))
                Assert.StartsWith("257 ", new FTPHelper("::1", User, Password).CurrentWorkingDirectory());
        }

        [Fact]
        public void FTPHelperDrivesASession()
        {
            FTPHelper ftp = new FTPHelper(Host, User, Password);
            // Timeout is set once, before any transfer in the session.
            ftp.Timeout = 2000;

            Assert.StartsWith("215 ", ftp.GetHostSystemType());
            Assert.StartsWith("257 \"/\"", ftp.CurrentWorkingDirectory());
            Assert.StartsWith("257 ", ftp.MakeDirectory("helper-folder"));
            Assert.True(Directory.Exists(Path.Combine(Home, "helper-folder")));
            // Paths are relative to helper-folder until ChangeDirectoryUp at 383 returns to the
            // root.
            Assert.StartsWith("250 ", ftp.ChangeCurrentWorkingDirectory("helper-folder"));
            // listings of an empty folder, then of one with two files
            Assert.StartsWith("227 ", ftp.EnterPassiveTransferMode());
            // An empty folder gives an empty string for both listings.
            Assert.Equal("", ftp.ListFiles());
            ftp.EnterPassiveTransferMode();
            Assert.Equal("", ftp.FilteredFileList(""));
            foreach (string name in new[] { "a.txt", "b.txt" })
            {
                ftp.EnterPassiveTransferMode();
                Assert.StartsWith("226 ", ftp.UploadFile(name, Text(name)));
            }
            ftp.EnterPassiveTransferMode();
            string listing = ftp.ListFiles();
            // Each LIST line starts with "-", marking a regular file, and ends with CRLF.
            Assert.Matches("^-.* a\\.txt\r\n-.* b\\.txt\r\n$", listing);
            ftp.EnterPassiveTransferMode();
            Assert.Equal("a.txt\r\nb.txt\r\n", ftp.FilteredFileList(""));
            Assert.StartsWith("250 ", ftp.ChangeDirectoryUp());

            // ten transfers in a row, each landing its bytes
            ftp.EnterPassiveTransferMode();
            Assert.StartsWith("226 ", ftp.UploadFile("helper.txt", Text("line 0\r\n")));
            for (int i = 1; i < 10; i++)
            {
                ftp.EnterPassiveTransferMode();
                Assert.StartsWith("226 ", ftp.Append("helper.txt", Text("line " + i + "\r\n")));
            }
            // sent in ASCII mode, so the server keeps its own line ends, and sends them back as CRLF
            string lines = string.Concat(Enumerable.Range(0, 10).Select(i => "line " + i + "\n"));
            Assert.Equal(lines, File.ReadAllText(Path.Combine(Home, "helper.txt")));
            ftp.EnterPassiveTransferMode();
            Assert.Equal(lines.Replace("\n", "\r\n"), ftp.RetrieveFile("helper.txt"));
            ftp.EnterPassiveTransferMode();
            // The mainframe retrieval returns the same text as RetrieveFile for this file.
            Assert.Equal(lines.Replace("\n", "\r\n"), ftp.RetrieveMainframeFile("helper.txt"));
            // the next command reads its own reply
            Assert.StartsWith("257 \"/\"", ftp.CurrentWorkingDirectory());
            // a file of one byte, and one of many reads
            foreach (string text in new[] { "x", string.Concat(Enumerable.Range(0, 5000).Select(i => "row " + i + "\r\n")) })
            {
                ftp.EnterPassiveTransferMode();
                ftp.UploadFile("sized.txt", Text(text));
                ftp.EnterPassiveTransferMode();
                Assert.Equal(text, ftp.RetrieveFile("sized.txt"));
            }
            // The reply to this delete is not checked; the file exists because the loop uploaded
            // it.
            ftp.DeleteFile("sized.txt");

            // the session's type is ASCII, in which this server refuses SIZE
            Assert.Equal(0, ftp.GetFileSize("helper.txt"));
            // MDTM answers 213 followed by a 14-digit timestamp.
            Assert.Matches("^213 \\d{14}", ftp.ModifyFileDateTime("helper.txt"));
            Assert.StartsWith("200 ", ftp.IssueSiteCommand("CHMOD 600 helper.txt"));

            // RNFR must come first and its 350 reply means the server waits for RNTO.
            Assert.StartsWith("350 ", ftp.RenameFrom("helper.txt"));
            Assert.StartsWith("250 ", ftp.RenameTo("helper-renamed.txt"));
            Assert.True(File.Exists(Path.Combine(Home, "helper-renamed.txt")));
            Assert.StartsWith("250 ", ftp.DeleteFile("helper-renamed.txt"));
            Assert.False(File.Exists(Path.Combine(Home, "helper-renamed.txt")));
            // The paths include the folder because the working directory is the root; the folder
            // must be empty before RemoveDirectory.
            Assert.StartsWith("250 ", ftp.DeleteFile("helper-folder/a.txt"));
            Assert.StartsWith("250 ", ftp.DeleteFile("helper-folder/b.txt"));
            Assert.StartsWith("250 ", ftp.RemoveDirectory("helper-folder"));
            Assert.False(Directory.Exists(Path.Combine(Home, "helper-folder")));

            // whole multi-line replies
            Assert.Matches("^211-[\\s\\S]*\r\n211 [^\r\n]*\r\n$", ftp.HostStatus());
            Assert.Matches("^214-[\\s\\S]* MDTM [\\s\\S]*\r\n214 [^\r\n]*\r\n$", ftp.Help());
            // With a command name, Help returns a single 214 line.
            Assert.Matches("^214 Syntax: MDTM [^\r\n]*\r\n$", ftp.Help("MDTM"));
            Assert.StartsWith("200 ", ftp.ExecuteFTPNoOperation());
            // With no transfer running, Abort gets 225, Reinitialise answers 230, and Quit ends
            // the session with 221.
            Assert.StartsWith("225 ", ftp.Abort());
            Assert.StartsWith("230 ", ftp.Reinitialise());
            Assert.StartsWith("221 ", ftp.Quit());

            // Traffic stays readable after Quit; it records each command sent, with the PASS
            // argument masked so the real password never appears.
            string traffic = ftp.Traffic;
            Assert.Contains("RETR helper.txt\r\n", traffic);
            Assert.Contains("PASS ********", traffic);
            Assert.DoesNotContain(Password, traffic);
        }
    }
}
