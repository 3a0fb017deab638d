/*
 * Builds and tears down the plug-in and a recorder device for each test. The constructor points
 * MILESTONE_SITE at MilestoneSite.xml beside the test binaries and routes Console output into a
 * buffer. It then initializes the plug-in, stores recorder settings through the default editor,
 * adds two cameras and may begin the persisted connection. Dispose stops the connection, unloads
 * the plug-in and restores Console. Console and environment variables are process-wide, which is
 * why the assembly attribute turns off parallel test runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using IR.Integriti.Integration.Interface;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using MilestoneCommon;
using MilestonePlugin.PluginDescription;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MilestoneIntegration.Tests
{
    /// <summary>Does the host's part, as examples/IntegritiHost does: the plug-in loaded with the stand-in host on the
    /// sample VMS site, a recorder with the two cameras of that site, its persisted connection begun.</summary>
    sealed class Harness : IDisposable
    {
        /// <summary>
        /// These are the fixed ids the two cameras carry; the VMS must recognise them, since a
        /// random id is refused in the PTZ tests.
        /// </summary>
        public static readonly Guid FrontDoor = new Guid("ca000000-0000-0000-0000-000000000001"), CarPark = new Guid("ca000000-0000-0000-0000-000000000002");

        /// <summary>
        /// The original Console.Out is kept so that Dispose can restore it.
        /// </summary>
        readonly TextWriter _console = Console.Out;
        readonly StringWriter _vms = new StringWriter();

        public MilestonePluginDescription Plugin { get; } = new MilestonePluginDescription();
        public StandInHost Host { get; } = new StandInHost();
        public DeviceInfo Recorder { get; }

        public Harness(Action<RecorderConnectionDetails> settings = null, bool connect = true)
        {
            Environment.SetEnvironmentVariable("MILESTONE_SITE", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MilestoneSite.xml"));
            // The Synchronized wrapper guards the buffer, because VMS output can be written from
            // other threads while a test reads Vms.
            Console.SetOut(TextWriter.Synchronized(_vms));
            Plugin.Initialize(Host);
            Plugin.InitialiseLPR(Host);
            Recorder = new DeviceInfo { Name = "VMS", DeviceType = Plugin.RetrieveNewDeviceType() };
            // Settings start from the editor's defaults and get an address and a valid login; the
            // test's callback can then override any of these before they are saved.
            var details = (RecorderConnectionDetails)Plugin.RetrieveAttributesForDefaultEditor(Recorder);
            details.Address = "localhost";
            details.Name = "admin";
            details.Password = "secret";
            settings?.Invoke(details);
            Recorder.Attributes = Plugin.SerializeDeviceAttributes(Recorder, details);
            Recorder.ChildrenDevices.Add(Camera("Front Door", FrontDoor));
            Recorder.ChildrenDevices.Add(Camera("Car Park", CarPark));
            // Tests that only inspect descriptions or settings pass connect false, so no
            // connection is begun.
            if (connect)
                Plugin.BeginPersistedConnection(Recorder);
        }

        public DeviceInfo Camera(string name, Guid vmsId)
        {
            // The camera's parent is Recorder, so Recorder must be assigned before any camera is
            // made; its attributes are the camera editor's defaults, saved unchanged.
            var camera = new DeviceInfo { Name = name, DeviceId = vmsId, DeviceType = DeviceType.VideoCamera, ParentDevice = Recorder };
            camera.Attributes = Plugin.SerializeDeviceAttributes(camera, Plugin.RetrieveAttributesForDefaultEditor(camera));
            return camera;
        }

        /// <summary>The lines that the VMS printed for what it did.</summary>
        public string Vms => _vms.ToString();

        /// <summary>
        /// Polls every 20 ms and fails the test after 10 seconds; this is used for results the
        /// persisted connection delivers asynchronously.
        /// </summary>
        public static void Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            // The connection is stopped by recorder ID even when connect was false; Console is
            // restored last.
            Plugin.StopPersistedConnection(Recorder.ID);
            Plugin.Unload();
            Console.SetOut(_console);
        }
    }
}
