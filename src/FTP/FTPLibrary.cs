using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;

/// <summary>
/// FTP file transfer library
/// 
/// Provides functionalities to plug in FTP element within the 
/// dotnet application.
/// 
/// </summary>
namespace BRIMEBEX.FTP
{
    public class FTPLibrary
    {
        private string FTPServerIP { get;set;}
        private string FTPUserID { get; set; }
        private string FTPPassword { get; set; }

        public FTPLibrary(string ftpServerIP, string ftpUserID, string ftpPassword)
        {
            FTPServerIP = ftpServerIP;
            FTPUserID   = ftpUserID;
            FTPPassword = ftpPassword;
        }

        /// <summary>
        /// Uploading file in the FTP site
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool Upload(string filename)
        {
            FileInfo fileInf = new FileInfo(filename);

            //Open the file to be transferred
            FtpWebRequest reqFTP;
            reqFTP = (FtpWebRequest)FtpWebRequest.Create(
                new Uri("ftp://" + FTPServerIP + "/" + fileInf.Name));
            reqFTP.Credentials = new NetworkCredential(FTPUserID, FTPPassword);
            reqFTP.KeepAlive = false;
            reqFTP.Method = "STOR";
            reqFTP.UseBinary = true;
            reqFTP.ContentLength = fileInf.Length;
            int buffLength = 2048;
            byte[] buff = new byte[buffLength];
            int contentLength;
            FileStream fs = fileInf.OpenRead();
            try
            {
                //Stream to upload file
                Stream strm = reqFTP.GetRequestStream();

                //Read from source file and send to destination
                contentLength = fs.Read(buff, 0, buffLength);
                while (contentLength != 0)
                {
                    strm.Write(buff, 0, contentLength);
                    contentLength = fs.Read(buff, 0, buffLength);
                }

                //Close the file stream
                strm.Close();
                fs.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("Upload Error: " + ex.Message, ex);
            }
            finally
            {
                // releases the local file after a failure too
                fs.Close();
            }
            return true;
        }

        /// <summary>
        /// Download file from the FTP site
        /// </summary>
        /// <param name="destinationFilePath"></param>
        /// <param name="remoteFileName"></param>
        /// <returns></returns>
        public bool Download(string destinationFilePath, string remoteFileName)
        {
            FileStream outputFile = null;
            try
            {
                //Create file to save downloaded file
                outputFile = new FileStream(destinationFilePath + "\\" + remoteFileName, FileMode.Create);

                /* Create an FTP Request */
                FtpWebRequest ftpRequest;
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + FTPServerIP + "//" + remoteFileName));

                /* Log in to the FTP Server */
                ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                ftpRequest.UseBinary = true;
                ftpRequest.Credentials = new NetworkCredential(FTPUserID, FTPPassword);


                /* Get the FTP Server's Response Stream */
                FtpWebResponse ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                Stream ftpStream = ftpResponse.GetResponseStream();

                int buffLength = 2048;
                int contentLength;
                byte[] buff = new byte[buffLength];

                /* Read from the FTP Server and Write to the Output File, * until all the bytes read = 0 */
                contentLength = ftpStream.Read(buff, 0, buffLength);
                while (contentLength > 0)
                {
                    outputFile.Write(buff, 0, contentLength);
                    contentLength = ftpStream.Read(buff, 0, buffLength);
                }
                ftpStream.Close();
                outputFile.Close();
                ftpResponse.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("Download Error: " + ex.Message, ex);
            }
            finally
            {
                // releases the local file after a failure too
                if (outputFile != null)
                    outputFile.Close();
            }
            return true;
        }

        /// <summary>
        /// Delete file from the FTP site
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool DeleteFTPFile(string fileName)
        {
            try
            {
                FtpWebRequest ftpRequest = (FtpWebRequest)FtpWebRequest.Create(
                    new Uri("ftp://" + FTPServerIP + "/" + fileName));
                ftpRequest.Credentials = new NetworkCredential(FTPUserID, FTPPassword);
                ftpRequest.KeepAlive = false;
                ftpRequest.Method = WebRequestMethods.Ftp.DeleteFile;
                string result = String.Empty;
                FtpWebResponse response = (FtpWebResponse)ftpRequest.GetResponse();
                Stream datastream = response.GetResponseStream();
                StreamReader sr = new StreamReader(datastream);
                result = sr.ReadToEnd();
               
                sr.Close();
                datastream.Close();
                response.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("Delete Error: " + ex.Message, ex);
            }

            return true;
        }

        /// <summary>
        /// Get the file names and file details belong to specific folder in FTP site
        /// </summary>
        /// <returns></returns>
        public string[] GetFilesDetailList()
        {
            try
            {
                /* Create an FTP Request */
                StringBuilder result = new StringBuilder();
                FtpWebRequest ftpRequest;
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + FTPServerIP + "/"));

                /* Log in to the FTP Server */
                ftpRequest.Credentials = new NetworkCredential(FTPUserID, FTPPassword);

                /* When in doubt, use these options */
                ftpRequest.Method = WebRequestMethods.Ftp.ListDirectoryDetails;

                /* Establish Return Communication with the FTP Server */
                WebResponse response = ftpRequest.GetResponse();

                /* Get the FTP Server's Response Stream */
                StreamReader ftpReader = new StreamReader(response.GetResponseStream());

                /* Store the Raw Response */
                string line = ftpReader.ReadLine();
                while (line != null)
                {
                    result.Append(line);
                    result.Append("\n");
                    line = ftpReader.ReadLine();
                }

                /* Resource Cleanup */
                if (result.Length > 0)
                    result.Remove(result.ToString().LastIndexOf("\n"), 1);
                ftpReader.Close();
                response.Close();

                // an empty folder gives an empty list
                return result.Length > 0 ? result.ToString().Split('\n') : new string[0];
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Get the file names belong to specific folder in FTP site
        /// </summary>
        /// <returns></returns>
        public string[] GetFileList()
        {
            StringBuilder result = new StringBuilder();
            try
            {
                /* Create an FTP Request */

                FtpWebRequest ftpRequest;
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + FTPServerIP + "/"));
                ftpRequest.UseBinary = true;

                ftpRequest.Credentials = new NetworkCredential(FTPUserID, FTPPassword);

                /* When in doubt, use these options */
                ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory;

                /* Establish Return Communication with the FTP Server */
                WebResponse response = ftpRequest.GetResponse();

                /* Get the FTP Server's Response Stream */
                StreamReader ftpReader = new StreamReader(response.GetResponseStream());

                /* Store the Raw Response */
                string line = ftpReader.ReadLine();
                while (line != null)
                {
                    result.Append(line);
                    result.Append("\n");
                    line = ftpReader.ReadLine();
                }

                /* Resource Cleanup */
                if (result.Length > 0)
                    result.Remove(result.ToString().LastIndexOf('\n'), 1);
                ftpReader.Close();
                response.Close();

                // an empty folder gives an empty list
                return result.Length > 0 ? result.ToString().Split('\n') : new string[0];
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Get the size of the file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private long GetFileSize(string filename)
        {
            FtpWebRequest ftpRequest;
            long fileSize = 0;
            try
            {
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + FTPServerIP + "/" + filename));
                ftpRequest.Method = WebRequestMethods.Ftp.GetFileSize;
                ftpRequest.UseBinary = true;
                ftpRequest.Credentials = new NetworkCredential(FTPUserID, FTPPassword);

                FtpWebResponse response = (FtpWebResponse)ftpRequest.GetResponse();
                Stream responseStream = response.GetResponseStream();
                fileSize = response.ContentLength;
                responseStream.Close();
                response.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("Get file size Error: " + ex.Message, ex);
            }
            return fileSize;
        }

        /// <summary>
        /// Rename file name in the given folder  in FTP site
        /// </summary>
        /// <param name="currentFilename"></param>
        /// <param name="newFilename"></param>
        /// <returns></returns>
        public bool Rename(string currentFilename, string newFilename)
        {
            try
            {
                FtpWebRequest ftpRequest;
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + FTPServerIP + "/" + currentFilename));
                ftpRequest.Method = WebRequestMethods.Ftp.Rename;
                ftpRequest.RenameTo = newFilename;
                ftpRequest.UseBinary = true;
                ftpRequest.Credentials = new NetworkCredential(FTPUserID, FTPPassword);

                FtpWebResponse response = (FtpWebResponse)ftpRequest.GetResponse();
                Stream responseStream = response.GetResponseStream();

                responseStream.Close();
                response.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("Rename file Error: " + ex.Message, ex);
            }
            return true;
        }

        /// <summary>
        /// creating new folder in the FTP site
        /// </summary>
        /// <param name="dirName"></param>
        /// <returns></returns>
        public bool MakeDir(string dirName)
        {
            try
            {
                FtpWebRequest ftpRequest;
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + FTPServerIP + "/" + dirName));
                ftpRequest.Method = WebRequestMethods.Ftp.MakeDirectory;
                ftpRequest.UseBinary = true;
                ftpRequest.Credentials = new NetworkCredential(FTPUserID, FTPPassword);

                FtpWebResponse response = (FtpWebResponse)ftpRequest.GetResponse();
                Stream responseStream = response.GetResponseStream();

                responseStream.Close();
                response.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("Make directory Error: " + ex.Message, ex);
            }
            return true;
        }

    }
}
