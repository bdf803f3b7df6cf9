/*
 * Writes FileContents to FileName inside the Destination folder, creating the folder when it is
 * missing and appending when the file already exists.
 */
using System.IO;

namespace BRIMEBEX.Notifications.FlatFile
{
    public class FlatFileHelper : INotifier
    {
        public string Destination { get { return _destination; } set { _destination = value; } }
        public string FileContents { get { return _fileContents; } set { _fileContents = value; } }
        public string FileName { get { return _fileName; } set { _fileName = value; } }
        string _destination = string.Empty;
        string _fileContents = string.Empty;
        string _fileName = string.Empty;
        string _location = string.Empty;

        public FlatFileHelper()
        {
        }

        public void Send()
        {
            // The path is rebuilt on each Send with a backslash separator, so property changes
            // between calls take effect.
            _location = _destination + @"\" + _fileName;

            if (!Directory.Exists(_destination))
            {
                Directory.CreateDirectory(_destination);
            }

            FileStream fs;

            if (!File.Exists(_location))
                fs = File.Create(_location);
            else
                fs = File.Open(_location, FileMode.Append, FileAccess.Write);

            StreamWriter streamWriter = new StreamWriter(fs);
            streamWriter.Write(_fileContents);
            streamWriter.Flush();
            // Closing the writer also closes the file stream, which releases the file for the next
            // Send.
            streamWriter.Close();
        }
    }
}
