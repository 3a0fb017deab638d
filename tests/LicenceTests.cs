/*
 * Checks that refreshing the recorder, refreshing its child devices, invoking a camera command and
 * opening the camera viewer are each refused on a connected Harness. Each refusal must be an
 * UnauthorizedAccessException whose message names version licence 26.
 */
using System;
using System.Windows.Forms;
using IR.Integriti.Integration.Interface;
using MilestoneCommon.PluginDescription;
using Xunit;

namespace MilestoneIntegration.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void Child_devices_refresh_commands_and_the_viewer_are_refused_without_the_licence()
        {
            using (var h = new Harness())
            using (var panel = new Panel())
            {
                var camera = h.Recorder.ChildrenDevices[0];
                // Each action is run on its own, and each one must throw; the Add Alarm command
                // data is its default object serialized.
                var refusals = new Action[]
                {
                    () => h.Plugin.RefreshChildDevices(h.Recorder),
                    () => h.Plugin.RefreshDevice(h.Recorder),
                    () => h.Plugin.InvokeCommand(camera, (long)MilestoneCommandType.AddAlarm, h.Plugin.SerializePluginObject(h.Plugin.GetCommand((long)MilestoneCommandType.AddAlarm, null))),
                    () => ((ICCTVVideoViewer)h.Plugin.CreateDeviceConnection(camera)).InitialiseUI(panel, null),
                };
                foreach (var refused in refusals)
                    Assert.Contains("version licence 26", Assert.Throws<UnauthorizedAccessException>(refused).Message);
                // The viewer must refuse before adding any control to the panel.
                Assert.Empty(panel.Controls);
            }
        }
    }
}
