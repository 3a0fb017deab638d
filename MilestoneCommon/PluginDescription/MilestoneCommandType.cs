/*
 * Defines the commands this integration offers, each tied by attributes to a display label, the
 * data type holding its settings and the device type it targets; only triggering an event also
 * names an edit control. The numeric values are what get stored, so every member keeps its
 * explicit number.
 */
using System.ComponentModel;
using IR.Integration.Util;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using IR.Util;
using IR.Util.Translation;

namespace MilestoneCommon.PluginDescription;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum MilestoneCommandType
{
    // NOTE: Cannot be changed around because this is what is stored in the databse, SO DONT CHANGE IT !!!!

    [IRDescription("Trigger Event")]
    [CommandEditControlType(typeof(ctlEditEventCommand))]
    [CommandDataType(typeof(MilestoneEventCommand))]
    [CommandSupportedDeviceTypes(DeviceType.VideoRecorder)]
    //Event
    TriggerEvent = 1,

    //PTZ
    [CommandSupportedDeviceTypes(DeviceType.VideoCamera)]
    [CommandDataType(typeof(MilestonePtzComamndData))]
    [IRDescription("Send Camera To PTZ Preset")]
    PtzPreset = 2,
    
    [CommandDataType(typeof(MilestoneAddAlarmCommand))]
    [CommandSupportedDeviceTypes(DeviceType.VideoCamera)]
    [IRDescription("Add Alarm")]
    AddAlarm = 3,
    
    /// <summary>
    /// Unlike adding an alarm, which targets a camera, updating one targets the recorder.
    /// </summary>
    [CommandSupportedDeviceTypes(DeviceType.VideoRecorder)]
    [CommandDataType(typeof(MilestoneUpdateAlarmCommand))] 
    [IRDescription("Update Alarm")]
    UpdateAlarm = 4,
}
