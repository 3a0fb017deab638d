/*
 * Rebuilds the list of camera child devices for a Milestone recorder device. The recorder's
 * address, taken from the device attributes, is matched against the HWAddress of every configured
 * hardware item. Cameras under each matching item become child devices. The connection made for
 * the refresh is removed afterwards unless a persisted connection is enabled for this parent.
 */
namespace MilestoneCommon.PluginDescription
{
    using IR.Integration.Util;
    using IR.Integriti.Integration.Interface;
    using IR.Integriti.Integration.Interface.InterfaceTypes;
    using IR.Util;
    using System.Collections.Generic;
    using System.Linq;
    using VideoOS.Platform;

    public static class MilestoneRefreshChildDevices
    {
        public static List<DeviceInfo> RefreshChildDevices(DeviceInfo parentInfo, string integrationName, IHostInterface hostInterface, int requiredVersionNumber)
        {
            // The licence check comes before any deserialisation or connection work.
            Licensing.EnsureVersionLicensed(hostInterface, requiredVersionNumber);
            var newChildren = new List<DeviceInfo>();
            var recorderData = parentInfo.Attributes.DeserializeItem<MilestoneRecorderData>();
            // Falls back to Debug verbosity when the attributes hold no recorder data or details.
            var oracle = new LoggingOracle(integrationName, hostInterface, recorderData?.Details?.LogVerbosity ?? LogVerbosity.Debug);
            oracle.LogRefreshingChildDevices(parentInfo);
            if (!MilestoneSdkManager.RegisterDevice(parentInfo))
            {
                oracle.LogRefreshChildDevicesUnableToConnect(parentInfo);
            }
            oracle.LogRefreshChildDevicesConnected(parentInfo);
            // All configuration items are scanned, and only those carrying an HWAddress property
            // are considered.
            var items = Configuration.Instance.GetItems().ToList();
            foreach (var hardware in items)
            {
                if (!hardware.Properties.TryGetValue("HWAddress", out var address))
                {
                    continue;
                }

                // The match is a case-insensitive substring test, so the stored recorder address
                // only needs to appear somewhere within the hardware address.
                if (!(address.ToLowerInvariant().Contains(recorderData.Details.Address.ToLowerInvariant())))
                {
                    continue;
                }

                foreach (var child in MilestoneSdkManager.FindChildrenOfKind(hardware, Kind.Camera))
                {
                    // Existing children and the camera's object id are passed so an existing child
                    // device can be updated in place of a new one.
                    newChildren.Add(DeviceHelper.CreateOrUpdateChildDevice(parentInfo.ChildrenDevices, child.FQID.ObjectId, child.Name));
                }
            }

            if (!MilestonePersistedConnection.PersistedConnectionEnabled(parentInfo.ID))
            {
                oracle.LogRefreshChildDevicesDisconnecting(parentInfo);
                MilestoneSdkManager.RemoveConnection(parentInfo.ID);
            }

            // parentInfo.ChildrenDevices is not replaced here. It is only compared with the new
            // list for logging, and the caller receives the new list.
            oracle.LogRefreshChildDevicesChanges(parentInfo, parentInfo.ChildrenDevices, newChildren);
            return newChildren;
        }
    }
}
