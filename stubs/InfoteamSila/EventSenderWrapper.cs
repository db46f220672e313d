// Stand-in for the native SiLA host's event sender, which Quasavel.CodeReader.SilaProvider.Stub gets from the host to send an error event.
// The host hands the event's continuation tasks (ContinuationTask XML in the StringBuilder) to the client,
// which chooses one; the host writes the choice back into the same XML as its SelectedTask.
// Here the choice is made through SelectedTaskType (set by the caller standing for the client); when it is
// not set, the first task offered (the default task) is chosen.

using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Ch.InfoteamSoftware.Sila.CsBaseTypes;

namespace ch.infoteamsoftware.sila.serviceprovider.webservice
{
    /// <summary>
    /// Sends events of a plug-in to the host's client.
    /// </summary>
    public class EventSenderWrapper
    {
        /// <summary>
        /// TaskType the client chooses; null chooses the first task offered.
        /// </summary>
        public string SelectedTaskType { get; set; }

        /// <summary>
        /// Sends an error event with its continuation tasks and waits for the client's choice,
        /// which is added to <paramref name="continuationTask"/> as its SelectedTask.
        /// </summary>
        public CsSilaReturnValue SendErrorEvent(CsSilaReturnValue returnValue, StringBuilder continuationTask)
        {
            Stopwatch watch = Stopwatch.StartNew();
            XDocument doc = XDocument.Parse(continuationTask.ToString());

            var offered = doc.Root.Elements("DefaultTask").Concat(doc.Root.Elements("Task"))
                .Select(task => (string)task.Element("TaskType")).ToList();
            string chosen = SelectedTaskType ?? offered.FirstOrDefault();
            if (chosen == null || !offered.Contains(chosen))
            {
                throw new InvalidOperationException(string.Format("Task '{0}' is not offered by the error event.", chosen));
            }

            doc.Root.Elements("SelectedTask").Remove();
            doc.Root.Add(new XElement("SelectedTask", new XElement("TaskType", chosen)));
            continuationTask.Clear();
            continuationTask.Append(doc.Declaration).Append(doc.Root.ToString(SaveOptions.DisableFormatting));

            return new CsSilaReturnValue
            {
                deviceClass = returnValue.deviceClass,
                returnCode = 1,
                Message = string.Format("Error event answered with task '{0}'.", chosen),
                realDuration = (int)watch.Elapsed.TotalSeconds,
            };
        }
    }
}
