// Stand-in for the Integriti host itself (Integration Server / client): it hands a plug-in this host interface
// and records what the plug-in reports. The site's licence is the SDK stand-in's Licensing, which always refuses.
using System;
using System.Collections.Generic;
using System.IO;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using IR.Logging;

namespace IR.Integriti.Integration.Interface
{
    public class StandInHost : IHostInterface, ILicencePlateRecognitionInterface
    {
        readonly object _sync = new object();

        public List<string> Log { get; } = new List<string>();
        public List<ReviewEntry> Review { get; } = new List<ReviewEntry>();
        public List<string> DeviceStates { get; } = new List<string>();
        public List<LicensePlateDetectedDetails> PlateReads { get; } = new List<LicensePlateDetectedDetails>();

        /// <summary>Where each report is printed as it arrives; null to only record it.</summary>
        public TextWriter Out { get; set; }

        void Record<T>(List<T> list, T item, string line)
        {
            lock (_sync)
            {
                list.Add(item);
                Out?.WriteLine(line);
            }
        }

        public void WriteLog(string integrationName, LogLevel level, string message) =>
            Record(Log, $"{level}: {message}", $"log     {level}: {message}");

        public void AddReviewEntry(ReviewEntry entry) =>
            Record(Review, entry, $"review  [{entry.Transition}] {entry.Source?.Name}: {entry.Text}" + (entry.Snapshot != null ? $" (snapshot .{entry.Snapshot.FileExtension}, {entry.Snapshot.Data.Length} bytes)" : ""));

        public void UpdateDeviceState(Guid deviceId, DeviceState state, string description) =>
            Record(DeviceStates, $"{deviceId} {state} {description}", $"state   {deviceId} {state} ({description})");

        public void LicencePlateDetected(LicensePlateDetectedDetails details) =>
            Record(PlateReads, details, $"plate   {details.Plate} at {details.Camera?.Name}, {details.Confidence}%" + (details.Snapshot != null ? $", snapshot .{details.Snapshot.FileExtension}" : "") + $": {details.ExtraDetails}");

        /// <summary>A copy of the records, taken under the lock (reports arrive on other threads).</summary>
        public List<T> Snapshot<T>(List<T> list)
        {
            lock (_sync)
                return new List<T>(list);
        }
    }
}
