using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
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
        private static readonly string Home = Path.Combine(Environment.GetEnvironmentVariable("BRIMEBEX_TEST_RUN") ?? ".", "ftp");

        private static MemoryStream Text(string text)
        {
            return new MemoryStream(Encoding.ASCII.GetBytes(text));
        }

        [Fact]
        public void FTPLibraryTransfersAndManagesFiles()
        {
            string local = Path.Combine(Path.GetTempPath(), "library-upload.txt");
            string downloads = Path.Combine(Path.GetTempPath(), "brimebex-downloads");
            File.WriteAllText(local, "library contents");
            Directory.CreateDirectory(downloads);
            FTPLibrary ftp = new FTPLibrary(Host, User, Password);
            try
            {
                Assert.True(ftp.Upload(local));
                Assert.Equal("library contents", File.ReadAllText(Path.Combine(Home, "library-upload.txt")));

                Assert.True(ftp.Download(downloads, "library-upload.txt"));
                Assert.Equal("library contents", File.ReadAllText(Path.Combine(downloads, "library-upload.txt")));

                Assert.Contains("library-upload.txt", ftp.GetFileList());
                Assert.Contains(ftp.GetFilesDetailList(), line => line.EndsWith(" library-upload.txt"));

                Assert.True(ftp.Rename("library-upload.txt", "library-renamed.txt"));
                Assert.True(File.Exists(Path.Combine(Home, "library-renamed.txt")));

                Assert.True(ftp.MakeDir("library-folder"));
                Assert.True(Directory.Exists(Path.Combine(Home, "library-folder")));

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
            Exception e = Assert.Throws<Exception>(() => ftp.Download(Path.GetTempPath(), "no-such-file.txt"));
            Assert.StartsWith("Download Error: ", e.Message);
            Assert.StartsWith("Delete Error: ", Assert.Throws<Exception>(() => ftp.DeleteFTPFile("no-such-file.txt")).Message);
            Assert.Null(new FTPLibrary(Host, User, "wrong").GetFileList());
            Assert.Null(new FTPLibrary(Host, User, "wrong").GetFilesDetailList());
        }

        [Fact]
        public void FTPHelperRefusesABadLogin()
        {
            Exception e = Assert.Throws<Exception>(() => new FTPHelper(Host, User, "wrong"));
            Assert.Equal("Unable to logon to remote host", e.Message);
        }

        [Fact]
        public void FTPHelperDrivesASession()
        {
            FTPHelper ftp = new FTPHelper(Host, User, Password);
            ftp.Timeout = 2000;

            Assert.StartsWith("215 ", ftp.GetHostSystemType());
            Assert.StartsWith("257 \"/\"", ftp.CurrentWorkingDirectory());
            Assert.StartsWith("257 ", ftp.MakeDirectory("helper-folder"));
            Assert.True(Directory.Exists(Path.Combine(Home, "helper-folder")));
            Assert.StartsWith("250 ", ftp.ChangeCurrentWorkingDirectory("helper-folder"));
            Assert.StartsWith("257 \"/helper-folder\"", ftp.CurrentWorkingDirectory());
            Assert.StartsWith("250 ", ftp.ChangeDirectoryUp());

            Assert.StartsWith("227 ", ftp.EnterPassiveTransferMode());
            Assert.StartsWith("226 ", ftp.UploadFile("helper.txt", Text("first line\r\n")));
            ftp.EnterPassiveTransferMode();
            Assert.StartsWith("226 ", ftp.Append("helper.txt", Text("second line\r\n")));
            // sent in ASCII mode, so the server keeps its own line ends
            Assert.Equal("first line\nsecond line\n", File.ReadAllText(Path.Combine(Home, "helper.txt")));

            ftp.EnterPassiveTransferMode();
            Assert.Contains("helper.txt", ftp.ListFiles());
            ftp.EnterPassiveTransferMode();
            Assert.Equal("helper.txt\r\n", ftp.FilteredFileList("helper.txt"));
            ftp.EnterPassiveTransferMode();
            ftp.RetrieveFile("helper.txt");
            Assert.Contains("RETR helper.txt\r\n125 Data connection already open. Transfer starting.\r\n226 Transfer complete.", ftp.Traffic);

            // the server tells sizes in binary mode only
            ftp.State.Socket.Send(Encoding.ASCII.GetBytes("TYPE I\r\n"));
            ftp.State.Socket.Receive(new byte[256]);
            Assert.Equal(23, ftp.GetFileSize("helper.txt"));
            Assert.Matches("^213 \\d{14}", ftp.ModifyFileDateTime("helper.txt"));
            Assert.StartsWith("200 ", ftp.IssueSiteCommand("CHMOD 600 helper.txt"));

            Assert.StartsWith("350 ", ftp.RenameFrom("helper.txt"));
            Assert.StartsWith("250 ", ftp.RenameTo("helper-renamed.txt"));
            Assert.True(File.Exists(Path.Combine(Home, "helper-renamed.txt")));
            Assert.StartsWith("250 ", ftp.DeleteFile("helper-renamed.txt"));
            Assert.False(File.Exists(Path.Combine(Home, "helper-renamed.txt")));
            Assert.StartsWith("250 ", ftp.RemoveDirectory("helper-folder"));
            Assert.False(Directory.Exists(Path.Combine(Home, "helper-folder")));

            ftp.HostStatus();
            ftp.Help();
            Assert.StartsWith("200 ", ftp.ExecuteFTPNoOperation());
            Assert.StartsWith("225 ", ftp.Abort());
            Assert.StartsWith("230 ", ftp.Reinitialise());
            Assert.StartsWith("221 ", ftp.Quit());

            string traffic = ftp.Traffic;
            Assert.Contains("211", traffic);
            Assert.Contains("214", traffic);
            Assert.Contains("PASS ********", traffic);
            Assert.DoesNotContain(Password, traffic);
        }
    }
}
