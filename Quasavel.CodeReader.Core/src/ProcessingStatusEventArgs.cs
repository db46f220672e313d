/*
 * Event data for a processing task's status, with a timestamp, elapsed time and optional text.
 * Each public constructor sets Time to the local current time, and the constructor used decides
 * the status: a task alone means Started, a task plus duration means Completed, and the third
 * takes any status.
 */
using System;

namespace Quasavel.CodeReader.Core
{

    public class ProcessingStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Leaves Time at its default value and sets the status to Init.
        /// </summary>
        private ProcessingStatusEventArgs()
        {
            ProcessingStatus = ProcessingStatus.Init;
        }

        public ProcessingStatusEventArgs(ProcessingTask processingTask)
        {
            ProcessingTask = processingTask;
            ProcessingStatus = ProcessingStatus.Started;
            Time = DateTime.Now;
        }

        public ProcessingStatusEventArgs(ProcessingTask processingTask, TimeSpan timeSpend)
        {
            ProcessingTask = processingTask;
            TimeSpend = timeSpend;
            ProcessingStatus = ProcessingStatus.Completed;
            Time = DateTime.Now;
        }

        public ProcessingStatusEventArgs(ProcessingTask processingTask, TimeSpan timeSpend, ProcessingStatus status, String statusText = null)
        {
            ProcessingTask = processingTask;
            TimeSpend = timeSpend;
            ProcessingStatus = status;
            Time = DateTime.Now;
            StatusText = statusText;
        }

        public ProcessingStatus ProcessingStatus { get; set; }

        public ProcessingTask ProcessingTask { get; set; }

        public TimeSpan TimeSpend { get; set; }

        public DateTime Time { get; private set; }

        /// <summary>
        /// True for Completed, Warning and Failed; Init, Started and other statuses give false.
        /// </summary>
        public Boolean IsCompleted
        {
            get
            {
                return ProcessingStatus == ProcessingStatus.Completed || ProcessingStatus == ProcessingStatus.Warning ||
                       ProcessingStatus == ProcessingStatus.Failed;
            }
        }

        public String StatusText { get; set; }

    }
}
