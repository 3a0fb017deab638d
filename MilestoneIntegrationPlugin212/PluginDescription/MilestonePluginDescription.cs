/*
 * Describes a video recorder integration to the host framework and routes its work to helper
 * classes. Initialize stores the host interface in a static property and starts the SDK manager
 * and SDK environment, and Unload shuts the manager down. Recorders are the only devices that can
 * be created, and cameras are their only children. A recorder's attributes are stored as
 * serialized MilestoneRecorderData, of which only Details is edited, while a camera stores
 * MilestoneItemData. Camera viewing, PTZ and export all deserialize the parent recorder's
 * attributes to get connection details, and the static HostInterface and LPRInterface are shared
 * by every instance and helper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using IR.Integration.Util;
using IR.Integriti.Integration.Interface;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using IR.Util;
using MilestoneCommon;
using MilestoneCommon.PluginDescription;
using VideoOS.Platform;
using VideoOS.Platform.SDK.Export;
using Environment = VideoOS.Platform.SDK.Export.Environment;

namespace MilestonePlugin.PluginDescription
{
	public class MilestonePluginDescription : IVideoIntegration, IIntegrationSummary, IPluginDescription, ISpecifyTargetProcessorType, ISpecifyLicenseRequirements, ISpecifySupportedTransitions, IUseDefaultConfigurationEditor, IPersistedConnection, IHasChildDevices, IExportCCTVFootage, IAdvancedCCTVPtzControl, ICommandProvider, IRefreshDevice, ILicencePlateRecognitionProvider
	{
		/// <summary>
		/// Static and shared by all instances, and set only by Initialize, so any helper called
		/// before Initialize receives null.
		/// </summary>
		private static IHostInterface _hostInterface;
		public static IHostInterface HostInterface
		{
			get { return _hostInterface; }
			private set { _hostInterface = value; }
		}

		public const string INTEGRATION_NAME = "Milestone";

		public Guid PluginId
		{
			get { return new Guid("{1CCBD07F-A179-4063-9084-4ADED3CD9883}"); }
		}

		public string IntegrationType
		{
			get { return "VideoRecorder"; }
		}
		public string IntegrationName
		{
			// The version comes from the executing assembly's file version, so the display name
			// follows whatever version the built assembly carries.
			get { return INTEGRATION_NAME + " Integration " + IntegrationVersion; }
		}
		public string IntegrationVersion
		{
			get { return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion; }
		}
		public string PluginName
		{
			get { return IntegrationName + " " + IntegrationVersion + " " + IntegrationType; }
		}
		public object CompanyLogo { get { return Properties.Resources.MilestoneLogo; } }

		public object GetProductLogo(DeviceInfo deviceInfo)
		{
			return null;
		}

		public ProcessorType GetTargetProcessorType()
		{
			return ProcessorType.Both;
		}

		/// <summary>
		/// HostInterface is assigned first because the SDK manager is handed the same value and
		/// helpers read the static property later.
		/// </summary>
		public void Initialize(IHostInterface hostInterface)
		{
			HostInterface = hostInterface;

			// start the Milestone SDK and the persisted connections' messaging
			MilestoneSdkManager.InitializeManager(IntegrationName, HostInterface);

			//Milestone Cpde from the SDK.
			Environment.Initialize();
		}

		public void Unload()
		{
			MilestoneSdkManager.Shutdown();
		}

		/// <summary>
		/// This value is passed on to the video viewer, the refresh helpers and the command
		/// invoker, so they all check the same version licence.
		/// </summary>
		public int RequiredVersionLicense { get { return 26; } }
		public List<int> RequiredFeatureLicenses { get { return new List<int> { 5 }; } }

		public List<DeviceType> GetCreatableDeviceTypes()
		{
			return new List<DeviceType> { DeviceType.VideoRecorder };
		}

		public DeviceType RetrieveNewDeviceType()
		{
			// GetCreatableDeviceTypes holds a single entry, so this always yields VideoRecorder.
			return GetCreatableDeviceTypes().First();
		}

		public List<DeviceType> GetPossibleChildTypes(DeviceType parentType)
		{
			if (parentType != DeviceType.VideoRecorder)
				return new List<DeviceType>();

			return new List<DeviceType> { DeviceType.VideoCamera };
		}

		public bool CanHavePersistedConnection(DeviceType deviceType)
		{
			// This reuses the creatable list, so only recorders keep a persisted connection, which
			// matches the guard in BeginPersistedConnection.
			return GetCreatableDeviceTypes().Contains(deviceType);
		}

		public bool CanRefreshDevice(DeviceType deviceType)
		{
			return deviceType == DeviceType.VideoRecorder;
		}

		public AudioCommand GetSupportedAudioCommands(DeviceType deviceType)
		{
			return AudioCommand.Speaker;
		}
		public PlaybackCommand GetSupportedPlaybackCommands(DeviceType deviceType)
		{
			// The flags are OR-combined into one mask, and RewindFast appears twice, which leaves
			// the combined value unchanged.
			return PlaybackCommand.DateTime | PlaybackCommand.VerifyPlayback | PlaybackCommand.SkipForward | PlaybackCommand.RewindFast | PlaybackCommand.SkipBackward | PlaybackCommand.ForwardFast | PlaybackCommand.RewindFast | PlaybackCommand.PlayLive | PlaybackCommand.PlayBackwards | PlaybackCommand.PlayForward;
		}

		public PtzCommand GetSupportedPtzCommands(DeviceType deviceType)
		{
			// PTZ is offered only on cameras; recorders report PtzCommand.None.
			return deviceType == DeviceType.VideoCamera
				? PtzCommand.PtzControl | PtzCommand.ManualRotate | PtzCommand.ListPositions | PtzCommand.GoHome | PtzCommand.GoToPreset | PtzCommand.StopPtz | PtzCommand.GetPtzPositions | PtzCommand.ZoomIn | PtzCommand.ZoomOut | PtzCommand.StopZoom | PtzCommand.MoveNorth | PtzCommand.MoveSouth | PtzCommand.MoveEast | PtzCommand.MoveWest | PtzCommand.StopMove
				: PtzCommand.None;
		}

		public ExportCommand GetSupportedExportCommands(DeviceType deviceType)
		{
			return ExportCommand.RetrieveStatus | ExportCommand.ExportVideo;
		}

		/// <summary>
		/// The editor for a recorder works on Details alone, while a camera is edited as its whole
		/// MilestoneItemData. A null result from DeserializeItem is treated as a new device and
		/// gets default values, and any other device type falls through to null.
		/// </summary>
		public object RetrieveAttributesForDefaultEditor(DeviceInfo context)
		{
			DeviceType deviceType = context.DeviceType;
			switch (deviceType)
			{
				case DeviceType.VideoRecorder:
					//try to deserialize the recorder data as the correct type
					var recorderData = SerializeHelper.DeserializeItem<MilestoneRecorderData>(context.Attributes);
					if (recorderData != null)
						return recorderData.Details;
					//if deserialization fails we're creating a new device

					//return the object for a new recorder
					return new RecorderConnectionDetails();
				case DeviceType.VideoCamera:
					//try to deserialize the camera data as the correct type
					var itemData = SerializeHelper.DeserializeItem<MilestoneItemData>(context.Attributes);
					if (itemData != null)
						return itemData;
					//if deserialization fails we're creating a new device

					//return the object for a new camera
					return new MilestoneItemData();

			}

			//in case something went terribly terribly wrong
			return null;
		}

		/// <summary>
		/// Reverses RetrieveAttributesForDefaultEditor and must stay in step with it. For a
		/// recorder, only Details arrived from the editor, so it is merged back into the stored
		/// recorder data.
		/// </summary>
		public string SerializeDeviceAttributes(DeviceInfo context, object attributes)
		{
			//determine the type of device were serializing
			var deviceType = context.DeviceType;

			switch (deviceType)
			{
				case DeviceType.VideoRecorder:
					var recorderConnection = attributes as RecorderConnectionDetails;
					// A wrong attribute type breaks out of the switch and the method returns null.
					if (recorderConnection == null)
						break;
					//if we're dealing with a recorder, fetch the original version of the recorder
					var existingRecorderData = SerializeHelper.DeserializeItem<MilestoneRecorderData>(context.Attributes)
						?? new MilestoneRecorderData();

					//set just the editable values on the existing version of the recorder
					//so we maintain the other properties and fields
					existingRecorderData.Details = recorderConnection;

					return SerializeHelper.SerializeItem(existingRecorderData);

				case DeviceType.VideoCamera:
					var itemData = attributes as MilestoneItemData;
					if (itemData != null)
						return SerializeHelper.SerializeItem(itemData);
					break;
			}

			//something has gone horribly wrong
			return null;
		}

		public object RetrieveCustomRepositoryEditorForField(DeviceInfo context, string fieldName)
		{
			//milestone does not want a custom editor
			return null;
		}

		public Type RetrieveEditorType(DeviceInfo context)
		{
			//milestone does not want a custom type
			return null;
		}

		public string SerializePluginObject(object data)
		{
			// Only objects derived from BaseCommand are serialized; anything else yields null.
			if (data is BaseCommand command)
				return SerializeHelper.SerializeItem(command);

			return null;
		}

		public List<Transitions> GetSupportedTransitions()
		{
			// Joins the framework's transitions, the values of the persisted connection's
			// transition map and PresetGoto. The final Distinct removes overlaps between these
			// sources, for example a transition both lists contain.
			var toReturn = IntegrationTransitions.GetTransitions().ToList();
			toReturn.AddRange(MilestonePersistedConnection.SupportedTransitions.Values.Distinct());
			toReturn.Add(Transitions.PresetGoto);
			return toReturn.Distinct().ToList();
		}

		public List<Transitions> GetEnabledTransitions(DeviceInfo device)
		{
			return null;
		}

		/// <summary>
		/// Only cameras get a live connection object, and recorders are handled through the
		/// persisted connection. RetrieveDeviceConnectionType must return the matching type for the
		/// same cases.
		/// </summary>
		public IDeviceConnection CreateDeviceConnection(DeviceInfo deviceInfo)
		{
			var type = deviceInfo.DeviceType;

			if (type == DeviceType.VideoCamera)
				return new MilestoneVideoViewer(deviceInfo, IntegrationName, HostInterface, RequiredVersionLicense);

			return null;
		}

		public Type RetrieveDeviceConnectionType(DeviceInfo deviceInfo)
		{
			var type = deviceInfo.DeviceType;

			if (type == DeviceType.VideoCamera)
				return typeof(MilestoneVideoViewer);

			return null;
		}

		public List<DeviceInfo> RefreshChildDevices(DeviceInfo parentInfo)
		{
			return MilestoneRefreshChildDevices.RefreshChildDevices(parentInfo, IntegrationName, HostInterface, RequiredVersionLicense);
		}

		public void RefreshDevice(DeviceInfo deviceInfo)
		{
			MilestoneRefreshDevice.RefreshDevice(deviceInfo, IntegrationName, HostInterface, RequiredVersionLicense);
		}

		public void BeginPersistedConnection(DeviceInfo device)
		{
			// Other device types are ignored, consistent with CanHavePersistedConnection.
			if (device.DeviceType != DeviceType.VideoRecorder)
				return;

			// LPRInterface is read when the call is made, so if InitialiseLPR has not run yet the
			// connection receives null.
			MilestonePersistedConnection.BeginPersistedConnection(device, HostInterface, IntegrationName, LPRInterface);
		}

		/// <summary>
		/// There is no device type check here; the persisted connection helper is given only the
		/// id.
		/// </summary>
		public void StopPersistedConnection(Guid deviceId)
		{
			MilestonePersistedConnection.StopPersistedConnection(deviceId);
		}

		public ExportCCTVFootageResult Export(ExportCCTVFootageRequest request)
		{
			// Export needs the camera's parent recorder for connection details, so a request
			// without a device or parent returns null instead of a result.
			var recorderInfo = request.DeviceInfo?.ParentDevice;

			if (recorderInfo == null)
				return null;

			var recorderDetails =
				SerializeHelper.DeserializeItem<MilestoneRecorderData>(request.DeviceInfo.ParentDevice.Attributes)
					.Details;

			// Logging verbosity comes from the recorder's stored details, so each recorder can log
			// at its own level.
			var loggingOracle = new LoggingOracle(IntegrationName, HostInterface, recorderDetails.LogVerbosity);

			return MilestoneFootageExporter.Export(request, recorderDetails, loggingOracle, null);
		}

		public void SendPTZCommand(AdvancedCCTVPtzControlRequest request)
		{
			// Unlike Export, a missing request or device raises an exception here instead of
			// returning null.
			if (request?.DeviceInfo == null)
				throw new Exception("SendPTZCommand given null request");

			var recorderDetails =
				SerializeHelper.DeserializeItem<MilestoneRecorderData>(request.DeviceInfo.ParentDevice.Attributes)
					.Details;

			// The SDK manager resolves the camera against the recorder's connection, and a null
			// item means the camera's ID was not found.
			var item = MilestoneSdkManager.GetCameraItem(request.DeviceInfo, recorderDetails);

			if (item == null)
				throw new Exception("SendPTZCommand given invalid device guid: " + request.DeviceInfo.ID + " which was not found on any connected recorders");

			MilestonePTZController.SendPTZCommand(new LoggingOracle(IntegrationName, HostInterface, recorderDetails.LogVerbosity), request, recorderDetails, item);
		}

		public Type RetrieveCommandEditorType(long commandId)
		{
			// commandId is the numeric value of a MilestoneCommandType member, and GetCommand and
			// InvokeCommand cast it back the same way.
			return ((MilestoneCommandType)commandId).RetrieveEditorType(); //convert the enum back to our type
		}

		public List<PluginCommand> GetCommands(DeviceInfo device)
		{
			return typeof(MilestoneCommandType).ListSupportedCommands(device.DeviceType);
		}

		/// <summary>
		/// The command data is deserialized as BaseCommand and then converted by the command type
		/// into its concrete command.
		/// </summary>
		public object GetCommand(long commandId, string serializedCommandData)
		{
			return ((MilestoneCommandType)commandId).GetCommand(SerializeHelper.DeserializeItem<BaseCommand>(serializedCommandData));
		}

		public bool InvokeCommand(DeviceInfo deviceInfo, long commandId, string serializedCommandData)
		{
			return MilestoneCommandInvoker.InvokeCommand(deviceInfo, (MilestoneCommandType)commandId, SerializeHelper.DeserializeItem<BaseCommand>(serializedCommandData), IntegrationName, HostInterface, RequiredVersionLicense);
		}

		/// <summary>
		/// Static so that persisted connections started from any instance share the one LPR
		/// interface that InitialiseLPR supplies.
		/// </summary>
		public static ILicencePlateRecognitionInterface LPRInterface { get; private set; }

		public void InitialiseLPR(ILicencePlateRecognitionInterface lprInterface)
		{
			LPRInterface = lprInterface;
		}
	}
}
