/*
 * Drives exports, snapshots and PTZ moves on the first camera of a connected Harness, Front Door.
 * Each test checks both the returned data and the lines the VMS printed. Export asks for a
 * four-second range from a given start. Recordings exist at Recorded, while two hours later there
 * are none, which gives the failure cases. Ptz builds a control request for the same camera, with
 * an optional preset identifier.
 */
using System;
using IR.Integriti.Integration.Interface;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using MilestoneCommon;
using Xunit;

namespace MilestoneIntegration.Tests
{
    public class ExportAndPtzTests
    {
        static readonly DateTimeOffset Recorded = new DateTimeOffset(2026, 12, 1, 8, 10, 0, TimeSpan.Zero);

        /// <summary>
        /// The end is the start plus 4 seconds, and the export test expects 5 frames for this
        /// range.
        /// </summary>
        static ExportCCTVFootageResult Export(Harness h, ExportCommand command, DateTimeOffset start) =>
            h.Plugin.Export(new ExportCCTVFootageRequest { DeviceInfo = h.Recorder.ChildrenDevices[0], Command = command, StartTime = start, EndTime = start.AddSeconds(4) });

        /// <summary>
        /// Only the first two bytes are tested, the JPEG start-of-image marker FF D8, so the array
        /// must hold at least two bytes.
        /// </summary>
        static bool IsJpeg(byte[] data) => data[0] == 0xFF && data[1] == 0xD8;

        [Theory]
        [InlineData(FileExtension.Mkv)]
        [InlineData(FileExtension.Avi)]
        public void Export_writes_the_frames_of_the_range_in_the_recorders_file_type(FileExtension extension)
        {
            // The recorder's FileExtension setting picks the container: the result carries the
            // enum name, for example "Mkv", while the VMS output holds the lower-case ".mkv".
            using (var h = new Harness(d => d.FileExtension = extension))
            {
                var result = Export(h, ExportCommand.Export, Recorded);
                Assert.Equal(extension.ToString(), result.FileExtension);
                Assert.True(IsJpeg(result.ExportData));
                Assert.Contains($"exported 5 frames of camera Front Door", h.Vms);
                Assert.Contains($".{extension.ToString().ToLowerInvariant()}", h.Vms);
            }
        }

        [Fact]
        public void Snapshot_is_the_frame_at_the_start_and_fails_outside_the_recording()
        {
            using (var h = new Harness())
            {
                var snapshot = Export(h, ExportCommand.Snapshot, Recorded);
                Assert.Equal(".jpg", snapshot.FileExtension);
                Assert.True(IsJpeg(snapshot.ExportData));

                // Outside the recording, a snapshot throws ArgumentException and an export throws
                // a plain Exception, since Assert.Throws requires the exact type; ExportThumbnail
                // throws ArgumentNullException even at a recorded time.
                Assert.Equal("Snapshot not found", Assert.Throws<ArgumentException>(() => Export(h, ExportCommand.Snapshot, Recorded.AddHours(2))).Message);
                Assert.StartsWith("Export Failed: No recordings", Assert.Throws<Exception>(() => Export(h, ExportCommand.Export, Recorded.AddHours(2))).Message);
                Assert.Throws<ArgumentNullException>(() => Export(h, ExportCommand.ExportThumbnail, Recorded));
            }
        }

        static void Ptz(Harness h, PtzCommand command, bool start = true, string preset = null) =>
            h.Plugin.SendPTZCommand(new AdvancedCCTVPtzControlRequest(h.Recorder.ChildrenDevices[0], command, start) { PresetIdentifier = preset });

        [Fact]
        public void Ptz_moves_at_the_recorders_speed_and_stops()
        {
            // A PanSpeed of 50 shows as pan speed 0.5 in the printed line, while tilt, left unset,
            // moves at 1; UpLeft gives pan -1, tilt -1 and zoom 0.
            using (var h = new Harness(d => d.PanSpeed = 50))
            {
                Ptz(h, PtzCommand.UpLeft);
                Assert.Contains("camera Front Door moves pan -1 at 0.5, tilt -1 at 1, zoom 0 at 0", h.Vms);
                // The same command with start false ends the movement.
                Ptz(h, PtzCommand.UpLeft, start: false);
                Assert.Contains("camera Front Door stops moving", h.Vms);
            }
        }

        [Fact]
        public void Ptz_presets_are_found_by_number_or_id_and_a_missing_one_fails()
        {
            using (var h = new Harness())
            {
                // Preset "2" leads to the preset named Driveway, and Home leads to Gate; "3" is
                // unknown, and the error message ends with that identifier.
                Ptz(h, PtzCommand.Preset, preset: "2");
                Assert.Contains("camera Front Door goes to preset Driveway", h.Vms);
                Ptz(h, PtzCommand.Home);
                Assert.Contains("camera Front Door goes to preset Gate", h.Vms);
                Assert.Contains("does not exist: 3", Assert.Throws<Exception>(() => Ptz(h, PtzCommand.Preset, preset: "3")).Message);
            }
        }

        [Fact]
        public void Ptz_of_a_camera_that_is_on_no_connected_recorder_is_refused()
        {
            using (var h = new Harness())
            {
                // The ghost camera's ParentDevice is the recorder, but its random id is not one
                // the VMS knows, so the PTZ request is refused.
                var ghost = h.Camera("Ghost", Guid.NewGuid());
                var error = Assert.Throws<Exception>(() => h.Plugin.SendPTZCommand(new AdvancedCCTVPtzControlRequest(ghost, PtzCommand.Up, true)));
                Assert.Contains("invalid device guid", error.Message);
            }
        }
    }
}
