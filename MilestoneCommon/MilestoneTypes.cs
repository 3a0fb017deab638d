/*
 * Defines the command payloads, all of which derive from an empty BaseCommand. The XmlInclude list
 * on BaseCommand lets XmlSerializer write and read each listed subtype through a BaseCommand
 * reference, so any new command class must be added to that list.
 */
using System;
using System.Xml.Serialization;
using VideoOS.Platform;

namespace MilestoneCommon
{
        #region VMS data types

    [Serializable]
    [XmlInclude(typeof(MilestoneAddAlarmCommand))]
    [XmlInclude(typeof(MilestoneUpdateAlarmCommand))]
    [XmlInclude(typeof(MilestoneEventCommand))]
    [XmlInclude(typeof(MilestonePtzComamndData))]
    public class BaseCommand
    { }

    [Serializable]
    public class MilestoneEventCommand : BaseCommand
    {
        [IR.Util.Translation.IRDescription("The FQID of the Event to be triggered")]
        public FQID EventFQID { get; set; }
    }

    [Serializable]
    public class MilestonePtzComamndData : BaseCommand
    {
        /// <summary>Id of PTZ preset</summary>
        [IR.Util.Translation.IRCategory("Command Details")]
        [IR.Util.Translation.IRDisplayName("Ptz Id")]
        [IR.Util.Translation.IRDescription("The Id of the Ptz Preset/Pattern to run on the selected camera")]
        public string PtzId { get; set; }
    }
    #endregion
}
