/*
 * Exercises the plug-in's command surface: which command names a recorder and its first camera
 * offer, which editor type a command id maps to, and how command data serialized to XML comes back
 * through GetCommand. The first test uses a Harness that never connects, so only device data is
 * involved. The second uses a bare plugin description. The third hosts the event editor in a shown
 * Form, so that validation pushes the chosen value into the command.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using IR.Integriti.Integration.Interface;
using IR.Util;
using MilestoneCommon;
using MilestoneCommon.PluginDescription;
using VideoOS.Platform;
using Xunit;

namespace MilestoneIntegration.Tests
{
    public class CommandTests
    {
        [Fact]
        public void Commands_are_offered_on_the_device_they_act_on_with_the_trigger_event_editor()
        {
            using (var h = new Harness(connect: false))
            {
                // The recorder offers Trigger Event and Update Alarm, while the first child camera
                // offers the PTZ preset and Add Alarm commands; Assert.Equal compares these as
                // ordered sequences, so the order of names matters too.
                Assert.Equal(new[] { "Trigger Event", "Update Alarm" }, h.Plugin.GetCommands(h.Recorder).Select(c => c.Name));
                Assert.Equal(new[] { "Send Camera To PTZ Preset", "Add Alarm" }, h.Plugin.GetCommands(h.Recorder.ChildrenDevices[0]).Select(c => c.Name));
                Assert.Equal(typeof(ctlEditEventCommand), h.Plugin.RetrieveCommandEditorType((long)MilestoneCommandType.TriggerEvent));
                // Add Alarm has no custom editor type, so null is expected for it.
                Assert.Null(h.Plugin.RetrieveCommandEditorType((long)MilestoneCommandType.AddAlarm));
            }
        }

        [Fact]
        public void Command_data_round_trips_through_xml_and_other_text_gives_new_data()
        {
            var plugin = new MilestonePlugin.PluginDescription.MilestonePluginDescription();
            var data = new BaseCommand[]
            {
                new MilestoneEventCommand { EventFQID = new FQID { ObjectId = Guid.NewGuid(), Kind = Kind.TriggerEvent } },
                new MilestonePtzComamndData { PtzId = "2" },
                new MilestoneAddAlarmCommand { Message = "Door forced", Priority = 1 },
                new MilestoneUpdateAlarmCommand { ID = Guid.NewGuid().ToString(), State = 11 },
            };
            // The command id is i + 1, so the test relies on ids 1 to 4 giving the event, PTZ, add
            // alarm and update alarm types in the array's order.
            for (var i = 0; i < data.Length; i++)
            {
                var xml = plugin.SerializePluginObject(data[i]);
                var back = plugin.GetCommand(i + 1, xml);
                Assert.IsType(data[i].GetType(), back);
                // Serializing the parsed object again must reproduce the same XML text, so no
                // field is lost in the round trip.
                Assert.Equal(xml, plugin.SerializePluginObject(back));
                // An empty string, and on the next line the XML of the following command type (the
                // modulo wraps the last index back to 0), must both still yield an object of the
                // id's own type.
                Assert.IsType(data[i].GetType(), plugin.GetCommand(i + 1, ""));
                Assert.IsType(data[i].GetType(), plugin.GetCommand(i + 1, plugin.SerializePluginObject(data[(i + 1) % data.Length])));
            }
        }

        [Fact]
        public void The_trigger_event_editor_lists_the_recorders_events_and_stores_the_chosen_one()
        {
            var gate = new FQID { ObjectId = Guid.NewGuid(), Kind = Kind.TriggerEvent };
            var recorderData = new MilestoneRecorderData();
            recorderData.DefinedEvents.Add(new MilestoneItemData(new FQID { ObjectId = Guid.NewGuid(), Kind = Kind.TriggerEvent }, "Lights on"));
            recorderData.DefinedEvents.Add(new MilestoneItemData(gate, "Open gate"));
            var command = new MilestoneEventCommand();

            using (var form = new Form())
            using (var editor = new ctlEditEventCommand())
            {
                // InitializeControl gets the recorder's serialized data, which holds the
                // DefinedEvents the editor lists; DataSource then supplies the command that
                // receives the choice.
                form.Controls.Add(editor);
                ((ICommandEditor)editor).InitializeControl(new IR.Integriti.Integration.Interface.InterfaceTypes.DeviceInfo { Attributes = SerializeHelper.SerializeItem(recorderData) });
                ((ICommandEditor)editor).DataSource = command;
                form.Show();

                // Single throws unless exactly one LookUpEdit is a direct child of the editor.
                var lookUp = editor.Controls.OfType<LookUpEdit>().Single();
                // While the command's EventFQID is unset, the lookup shows its prompt, and its
                // items are the event names in the order they were added.
                Assert.Equal("Select an Event...", lookUp.Text);
                Assert.Equal(new[] { "Lights on", "Open gate" }, lookUp.Items.Cast<string>());

                // Setting EditValue to an FQID selects by value and shows the matching name; the
                // command is checked only after ValidateChildren has run and returned true.
                lookUp.EditValue = gate;
                Assert.Equal("Open gate", lookUp.Text);
                Assert.True(form.ValidateChildren());
                Assert.Equal(gate, command.EventFQID);
            }
        }
    }
}
