/*
 * Pairs a file that failed to install with the exception raised while copying it, so failures are
 * collected rather than thrown.
 */
using System;

namespace InstallSettings
{
    public class ErrorInfo
    {
        public ErrorInfo()
        {
            
        }

        public ErrorInfo(FileItem fileItem, Exception exception)
        {
            FileItem = fileItem;
            Exception = exception;
        }

        public FileItem FileItem
        {
            get; set;
        }

        public Exception Exception
        {
            get; set;
        }
    }
}
