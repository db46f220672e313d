/*
 * Carries a progress snapshot from the installer's copy loop: the byte total of files to copy, the
 * bytes handled so far, and the destination path about to be written, which is empty in the final
 * report.
 */
using System;

namespace InstallSettings
{
    public class ExecuteEventArgs : EventArgs
    {
        public long TotalBytes
        {
            get;
            set;
        }

        public long ProcessedBytes
        {
            get;
            set;
        }

        public string CurrentFile
        {
            get;
            set;
        }

        public ExecuteEventArgs(long totalBytes, long processedBytes, string currentFile)
        {
            TotalBytes = totalBytes;
            ProcessedBytes = processedBytes;
            CurrentFile = currentFile;
        }
    }
}
