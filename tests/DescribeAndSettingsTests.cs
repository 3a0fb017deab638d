/*
 * Checks what the plug-in reports about itself and how device settings pass through the default
 * editor. The first test reads identity, logo size, the recorder and camera type hierarchy, the
 * licence number and the transition list. The second writes recorder and camera attributes through
 * RetrieveAttributesForDefaultEditor and SerializeDeviceAttributes and reads them back. It also
 * shows that the recorder's stored DefinedEvents survive a settings edit. Both tests use a Harness
 * that never connects.
 */
using System.Drawing;
using System.Linq;
using IR.Integriti.Integration.Interface;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using IR.Util;
using MilestoneCommon;
using MilestoneCommon.PluginDescription;
using Xunit;

namespace MilestoneIntegration.Tests
{
    public class DescribeAndSettingsTests
    {
        [Fact]
        public void Describe_gives_identity_device_types_and_transitions()
        {
            using (var h = new Harness(connect: false))
            {
                Assert.Equal("Milestone Integration " + h.Plugin.IntegrationVersion, h.Plugin.IntegrationName);
                Assert.Equal(new Size(64, 64), ((Image)h.Plugin.CompanyLogo).Size);
                // Only VideoRecorder can be created at top level, and only VideoCamera can be its
                // child; Assert.Single fails on any extra entry.
                Assert.Equal(DeviceType.VideoRecorder, Assert.Single(h.Plugin.GetCreatableDeviceTypes()));
                Assert.Equal(DeviceType.VideoCamera, Assert.Single(h.Plugin.GetPossibleChildTypes(DeviceType.VideoRecorder)));
                Assert.True(h.Plugin.CanHavePersistedConnection(DeviceType.VideoRecorder));
                Assert.Equal(26, h.Plugin.RequiredVersionLicense);
                var transitions = h.Plugin.GetSupportedTransitions();
                Assert.Contains(Transitions.PresetGoto, transitions);
                Assert.Contains(Transitions.OnlineTick, transitions);
                // Every transition the persisted connection maps to must also be offered by the
                // plug-in, and the list must hold no duplicate, since its count must equal its
                // distinct count.
                Assert.All(MilestonePersistedConnection.SupportedTransitions.Values, t => Assert.Contains(t, transitions));
                Assert.Equal(transitions.Count, transitions.Distinct().Count());
            }
        }

        [Fact]
        public void Settings_are_stored_through_the_default_editor_and_keep_the_stored_events()
        {
            using (var h = new Harness(d =>
                   {
                       d.FileExtension = FileExtension.Mkv;
                       d.PanSpeed = 40;
                   }, connect: false))
            {
                // An event is added straight into the stored recorder data, so the later settings
                // save can be shown to keep it; its null FQID means only the name is checked.
                var stored = h.Recorder.Attributes.DeserializeItem<MilestoneRecorderData>();
                stored.DefinedEvents.Add(new MilestoneItemData(null, "Open gate"));
                h.Recorder.Attributes = SerializeHelper.SerializeItem(stored);

                // The details handed to the default editor are rebuilt from the stored attributes,
                // so the Mkv and 40 set through the Harness constructor come back.
                var details = (RecorderConnectionDetails)h.Plugin.RetrieveAttributesForDefaultEditor(h.Recorder);
                Assert.Equal(FileExtension.Mkv, details.FileExtension);
                Assert.Equal(40, details.PanSpeed);
                details.TiltSpeed = 20;
                // Saving the edited details merges them into the recorder data: TiltSpeed 20 is
                // stored and the single added event is still there.
                h.Recorder.Attributes = h.Plugin.SerializeDeviceAttributes(h.Recorder, details);

                var again = h.Recorder.Attributes.DeserializeItem<MilestoneRecorderData>();
                Assert.Equal(20, again.Details.TiltSpeed);
                Assert.Equal("Open gate", again.DefinedEvents.Single().Name);

                var camera = h.Recorder.ChildrenDevices[0];
                var cameraData = (MilestoneItemData)h.Plugin.RetrieveAttributesForDefaultEditor(camera);
                cameraData.UseDigitalPtz = true;
                camera.Attributes = h.Plugin.SerializeDeviceAttributes(camera, cameraData);
                Assert.True(((MilestoneItemData)h.Plugin.RetrieveAttributesForDefaultEditor(camera)).UseDigitalPtz);
                // Recorder details given for a camera produce null rather than an exception.
                Assert.Null(h.Plugin.SerializeDeviceAttributes(camera, details));
            }
        }
    }
}
