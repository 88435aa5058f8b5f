using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Alpha.Log
{
    /// <summary>
    /// Appends lines to one file, opening it on first use.
    /// </summary>
    public class FileLog : ILog
    {
        string fileName = null;
        FileStream fs = null;
        StreamWriter writer = null;
        readonly Object syncObj = new object();
        bool isOpen = false;

        public FileLog(string file)
        {
            fileName = file;
        }

        public void Log(string line)
        {
            // Holds the lock that Open and Close take, so a line is never written to a writer
            // that another thread is closing, and lines from several threads do not mix.
            lock (syncObj)
            {
                if (!isOpen)
                {
                    Open();
                }
                writer.WriteLine(line);
                writer.Flush();
            }
        }

        public void Open()
        {
            lock (syncObj)
            {
                if (!isOpen)
                {
                    // gb2312 is used so Chinese text keeps its bytes; FileMode.Append creates the
                    // file if it is missing.
                    writer = new StreamWriter(File.Open(fileName, FileMode.Append), Encoding.GetEncoding("gb2312"));
                    isOpen = true;
                }
            }
        }

        /// <summary>
        /// Closing also closes the underlying FileStream; a later Log reopens the file.
        /// </summary>
        public void Close()
        {
            lock (syncObj)
            {
                if (isOpen)
                {
                    writer.Close();
                    isOpen = false;
                }
            }
        }

        public bool IsOpen
        {
            get
            {
                return isOpen;
            }
        }

    }
}
