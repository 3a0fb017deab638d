/*
 * Defines the configuration saved with a Milestone recorder. A MilestoneRecorderData root holds
 * one RecorderConnectionDetails with the PTZ speed, connection, evidence, export and overlay
 * settings, plus a list of MilestoneItemData entries for the recorder's defined events. On each
 * setting, the IR attributes supply its display name, description and category, and Display
 * GroupName places it in a group. The event list is read back elsewhere to fill an event lookup,
 * whose selected value is an entry's ItemFQID. All three classes are marked Serializable and have
 * public setters, so a serializer can rebuild them.
 */
using System;
using System.Collections.Generic;
using IR.Integration.Util;
using IR.Integriti.Integration.Interface;
using IR.Util.Translation;

namespace MilestoneCommon
{
    /// <summary>
    /// Contains our custom data that is saved with our Milestone Recorders
    /// </summary>
    [Serializable]
    public class MilestoneRecorderData
    {
        /// <summary>
        /// Creates both members up front, so a new recorder record starts with default settings and
        /// an empty event list instead of nulls. The setters are public, so a caller or
        /// deserializer can still replace either member with null.
        /// </summary>
        public MilestoneRecorderData()
        {
            Details = new RecorderConnectionDetails();
            DefinedEvents = new List<MilestoneItemData>();
        }

        public RecorderConnectionDetails Details { get; set; }

        /// <summary>
        /// Holds the events defined for this recorder. ctlEditEventCommand binds this list as the
        /// choices for an event command, showing each entry's Name and storing its ItemFQID.
        /// </summary>
        public List<MilestoneItemData> DefinedEvents { get; set; }
    }

    /// <summary>
    /// Data for the Recorder server connection
    /// </summary>
    [Serializable]
    public class RecorderConnectionDetails : ServerConnectionDetailsBase
    {
        #region PTZ
        /// <summary>
        /// Range(1, int.MaxValue) rejects zero and negative speeds whenever validation runs. The
        /// default of 100 means a new recorder pans at full speed, and tilt and zoom below follow
        /// the same rule.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(1, int.MaxValue)]
        [IRDisplayName("Pan Speed")]
        [IRDescription("Select the speed of Pan PTZ operations, as a percentage of the maximum speed.")]
        [IRCategory("PTZ Control")]
        [System.ComponentModel.DataAnnotations.Display(GroupName = "PTZ Control/")]
        public int PanSpeed { get; set; } = 100;

        [System.ComponentModel.DataAnnotations.Range(1, int.MaxValue)]
        [IRDisplayName("Tilt Speed")]
        [IRDescription("Select the speed of Tilt PTZ operations, as a percentage of the maximum speed.")]
        [IRCategory("PTZ Control")]
        [System.ComponentModel.DataAnnotations.Display(GroupName = "PTZ Control/")]
        public int TiltSpeed { get; set; } = 100;

        [System.ComponentModel.DataAnnotations.Range(1, int.MaxValue)]
        [IRDisplayName("Zoom Speed")]
        [IRDescription("Select the speed of Zoom PTZ operations, as a percentage of the maximum speed.")]
        [IRCategory("PTZ Control")]
        [System.ComponentModel.DataAnnotations.Display(GroupName = "PTZ Control/")]
        public int ZoomSpeed { get; set; } = 100;

        #endregion

        #region Connection
        /// <summary>
        /// Chooses which credentials are used to log in. With the current-Windows-user option, the
        /// identity comes from the integration server or from each client machine, so one setting
        /// can log in as different users.
        /// </summary>
        [IRDescription("The type of authentication to use when connecting to the Server.\r\nSelect 'Basic' to connect using the Username and Password of a Basic User that has been configured in the Management software, select 'Windows User' to connect using the Username and Password of a Windows User that has been configured in the Management software and select 'Current Windows User' to connect using the username and password of the Windows User currently logged into the Integriti Integration Server for Persisted Connections and Refreshing the device, and the Windows User currently logged into the Client machine when viewing video from Integriti Clients.")]
        [IRCategory("Connection")]
        [IRDisplayName("Authentication Type")]
        [System.ComponentModel.DataAnnotations.Display(GroupName = "Connection/")]
        public LoginType AuthType { get; set; }

        /// <summary>
        /// Expected to be blank unless AuthType is the Windows User option, so a null or empty
        /// value is normal here.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(GroupName = "Connection/")]
        [IRDescription("If an 'Authentication Type' of 'Windows User' is selected, this property should be set to the domain of the Windows User to use to log in.\r\nThis property should be left blank for any other 'Authentication Type'.")]
        [IRCategory("Connection")]
        [IRDisplayName("Domain (Optional)")]
        public string Domain { get; set; }

        /// <summary>
        /// Defaults to false, so by default a non-secure connection is not refused.
        /// </summary>
        [IRCategory("Connection")]
        [System.ComponentModel.DataAnnotations.Display(GroupName = "Connection/")]
        [IRDescription("If checked, requires a secure connection to the server. Not supported by VMS versions older than 2021 R1.")]
        [IRDisplayName("Allow Secure Connection Only")]
        public bool AllowSecureConnectionOnly { get; set; }
        #endregion

        #region Evidence

        /// <summary>
        /// Stored as a string rather than as a SupportedSnapshotEvents value, and the EnumList
        /// attribute ties it to that enum's members. An empty selection means no snapshots are
        /// saved automatically.
        /// </summary>
        [IRDisplayName("Auto-Save Event Snapshots To Evidence Vault")]
        [IRDescription("Select the types of events to automatically save associated Snapshots to the Evidence Vault for (where Snapshots are available).\r\nIf none are selected, no Snapshots will be automatically saved to the Evidence Vault.")]
        [IRCategory("Evidence Vault")]
        [System.ComponentModel.DataAnnotations.Display(GroupName = "Evidence/")]
        [EnumList(typeof(SupportedSnapshotEvents))]
        public string AutoSaveEventSnapshotsToEvidence { get; set; }

        #endregion

        #region export

        /// <summary>
        /// Like AudioSampleRate below, starts at the enum's zero value until a user picks one.
        /// </summary>
        [IRDisplayName("File Name Extension")]
        [IRDescription("Select the file name extension.")]
        [IRCategory("Export")]
        [System.ComponentModel.DataAnnotations.Display(GroupName = "Export/")]
        public FileExtension FileExtension { get; set; }

        [IRDisplayName("Audio Sample Rate")]
        [IRDescription("If Audio can be exported with the corresponding video the chosen sample rate will be applied.")]
        [IRCategory("Export")]
        [System.ComponentModel.DataAnnotations.Display(GroupName = "Export/")]
        public AudioSampleRate AudioSampleRate { get; set; }
        #endregion

        #region overlays

        /// <summary>
        /// The three overlay flags default to false and apply to the streams of every child camera
        /// of this recorder, not to one camera.
        /// </summary>
        [IRDisplayName("Camera Name Overlay")]
        [IRDescription("Set to true to add an overlay containing the Camera's Name to any video streams opened for child Cameras of this Recorder.")]
        [IRCategory("Overlays")]
        [System.ComponentModel.DataAnnotations.Display(GroupName = "Overlays/")]
        public bool CameraName { get; set; }

        [IRDisplayName("Live Indicator")]
        [IRDescription("Set to true to add an overlay containing an indication of whether the current stream is live to any video streams opened for child Cameras of this Recorder.")]
        [IRCategory("Overlays")]
        [System.ComponentModel.DataAnnotations.Display(GroupName = "Overlays/")]
        public bool LiveIndicator { get; set; }

        /// <summary>
        /// Has no visible effect on live streams, so enabling it changes only the playback of
        /// recorded footage.
        /// </summary>
        [IRDisplayName("Time Stamp Overlay")]
        [IRDescription("Set to true to add an overlay containing the current Timestamp of the stream to any video streams opened for child Cameras of this Recorder.\r\nTimestamp will only show when playing recorded footage, and will not show on live streams.")]
        [IRCategory("Overlays")]
        [System.ComponentModel.DataAnnotations.Display(GroupName = "Overlays/")]
        public bool TimeStamp { get; set; }
        #endregion
    }

    /// <summary>
    /// One named item of a recorder, identified by its Milestone FQID, and used as an entry of
    /// DefinedEvents.
    /// </summary>
    [Serializable]
    public class MilestoneItemData
    {
        /// <summary>
        /// Kept beside the FQID constructor because serializers such as XmlSerializer, and designer
        /// data binding, create instances without arguments.
        /// </summary>
        public MilestoneItemData() { }

        /// <summary>
        /// Stores the given FQID and name as they are; neither is checked for null.
        /// </summary>
        public MilestoneItemData(VideoOS.Platform.FQID eventFQID, string name)
        {
            this.ItemFQID = eventFQID;
            this.Name = name;
        }

        #region PTZ

        /// <summary>
        /// A per-item choice between digital and physical PTZ in live view; it defaults to
        /// physical.
        /// </summary>
        [IRDescription("Select to use digital PTZ in live view rather than physical PTZ. Suitable for cameras that don't have PTZ support.")]
        [IRCategory("PTZ")]
        [IRDisplayName("Use Digital PTZ")]
        public bool UseDigitalPtz { get; set; }
        #endregion
        /// <summary>
        /// Serves as the lookup's ValueMember, so this is the value written to
        /// MilestoneEventCommand.EventFQID when the item is picked.
        /// </summary>
        public VideoOS.Platform.FQID ItemFQID { get; set; }
        public string Name { get; set; }

        #region Overrides
        public override string ToString()
        {
            return "";
        }
        #endregion
    }
}
