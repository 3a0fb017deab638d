/*
 * Checks what the persisted connection delivers to the host once it has begun: review entries with
 * their transitions and sources, camera states, and plate reads with snapshots. Events arrive
 * asynchronously, so tests wait with Harness.Until before asserting. Review finds the first entry
 * whose text contains a given phrase. The login tests check that a wrong password yields a single
 * error entry, and that Windows and Basic logins with plain or scheme-and-port addresses start the
 * connection.
 */
using System.Linq;
using IR.Integriti.Integration.Interface;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using MilestoneCommon;
using Xunit;

namespace MilestoneIntegration.Tests
{
    public class PersistedConnectionTests
    {
        /// <summary>
        /// Returns null while no entry matches, which the Until conditions rely on.
        /// </summary>
        static ReviewEntry Review(Harness h, string text) => h.Host.Snapshot(h.Host.Review).FirstOrDefault(r => r.Text.Contains(text));

        [Fact]
        public void Connect_brings_the_alarm_event_camera_states_and_plate_read_to_the_host()
        {
            using (var h = new Harness(d => d.AutoSaveEventSnapshotsToEvidence = "LPR"))
            {
                // Waits for all four deliveries together: a plate read, states for both cameras,
                // and the analytics and camera-moved entries; the plain assertions that follow
                // depend on each of these having arrived.
                Harness.Until(() => h.Host.Snapshot(h.Host.PlateReads).Any() && h.Host.Snapshot(h.Host.DeviceStates).Count == 2 && Review(h, "ObjectAppeared") != null && Review(h, "Camera moved") != null);

                Assert.Equal(Transitions.OnlineTick, Review(h, "Persisted connection started").Transition);
                var alarm = Review(h, "Person at the door");
                Assert.Equal(Transitions.MotionStarted, alarm.Transition);
                Assert.Equal("Front Door", alarm.Source.Name);
                Assert.Equal(Transitions.AlarmTick, Review(h, "Camera moved").Transition);
                Assert.Equal(Transitions.MotionStarted, Review(h, "MotionStarted: Milestone Event Type").Transition);
                // Each kind of event maps to its own transition; for example, the event typed
                // MotionStarted gives MotionStarted, while its online report gives
                // EventOnlineTick.
                Assert.Equal(Transitions.EventOnlineTick, Review(h, "Online: MotionStarted").Transition);

                var states = h.Host.Snapshot(h.Host.DeviceStates);
                // State strings read "<device ID> <status> <detail>": Front Door is online and
                // responding, and Car Park is offline with an error.
                Assert.Contains($"{h.Recorder.ChildrenDevices[0].ID} Online Responding", states);
                Assert.Contains($"{h.Recorder.ChildrenDevices[1].ID} Offline Error", states);

                var plate = Assert.Single(h.Host.Snapshot(h.Host.PlateReads));
                Assert.Equal("ABC123", plate.Plate);
                Assert.Equal(93, plate.Confidence);
                // The plate read points at the very Car Park device object, carries a jpg snapshot
                // and lists the colour in its extra details.
                Assert.Same(h.Recorder.ChildrenDevices[1], plate.Camera);
                Assert.Equal("jpg", plate.Snapshot.FileExtension);
                Assert.Contains("White", plate.ExtraDetails);
            }
        }

        [Fact]
        public void A_refused_login_ends_in_the_failed_to_begin_entry()
        {
            using (var h = new Harness(d => d.Password = "wrong"))
            {
                // This is checked at once, without Until, so the failed login must already be
                // recorded as the only review entry when the constructor returns.
                var failed = Assert.Single(h.Host.Snapshot(h.Host.Review));
                Assert.Equal(Transitions.Error, failed.Transition);
                Assert.Contains("refused the login of 'admin'", failed.Text);
            }
        }

        [Theory]
        [InlineData(LoginType.Windows, "guard", "watch", "localhost")]
        [InlineData(LoginType.Basic, "admin", "secret", "http://localhost:80")]
        public void A_windows_user_and_an_address_with_scheme_and_port_log_in(LoginType authType, string name, string password, string address)
        {
            using (var h = new Harness(d =>
                   {
                       d.AuthType = authType;
                       d.Domain = "CORP";
                       d.Name = name;
                       d.Password = password;
                       d.Address = address;
                   }))
                Assert.Equal(Transitions.OnlineTick, h.Host.Snapshot(h.Host.Review)[0].Transition);
        }

        [Fact]
        public void An_event_from_a_source_that_is_not_a_child_device_still_reaches_the_review()
        {
            using (var h = new Harness())
            {
                // The source is named from the recorder name and the event type, and its parent is
                // the recorder, although it is not one of ChildrenDevices.
                Harness.Until(() => Review(h, "ConfigurationChanged") != null);
                var entry = Review(h, "ConfigurationChanged");
                Assert.Equal(Transitions.ConfigurationChanged, entry.Transition);
                Assert.Equal("VMS - Event of type XProtect Demo", entry.Source.Name);
                Assert.Same(h.Recorder, entry.Source.ParentDevice);
            }
        }

        [Theory]
        [InlineData("LPR", false)]
        [InlineData("LPR,Analytics", true)]
        public void An_analytics_event_without_a_plate_carries_its_snapshot_only_when_analytics_is_selected(string autoSave, bool snapshot)
        {
            // Only the presence of "Analytics" in the comma-separated setting decides whether the
            // analytics entry carries a snapshot; both settings include LPR, so the plate read
            // arrives in both cases.
            using (var h = new Harness(d => d.AutoSaveEventSnapshotsToEvidence = autoSave))
            {
                Harness.Until(() => Review(h, "ObjectAppeared") != null);
                var entry = Review(h, "ObjectAppeared");
                Assert.Equal(Transitions.EventAlarmFault, entry.Transition);
                Assert.Contains("Person | Person | 1", entry.Text);
                Assert.Equal(snapshot, entry.Snapshot != null);
                Assert.Single(h.Host.Snapshot(h.Host.PlateReads));
            }
        }
    }
}
