/*
 * Refreshes a recorder device's stored attributes by connecting through the Milestone SDK and
 * collecting trigger events from the configuration item whose address matches the device.
 * RefreshDevice deserializes the device data, registers the device, rebuilds the event list,
 * writes the serialized data back, and removes the connection unless persistence is enabled for
 * that device; failures are logged and the connection is handled the same way. GetCustomEvents
 * separately queries the management server's REST API for user-defined events, returning null on
 * any failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IR.Integration.Util;
using IR.Integriti.Integration.Interface;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using IR.Util;
using VideoOS.Platform;
using VideoOS.Platform.Login;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TS = IR.Util.TS;

namespace MilestoneCommon.PluginDescription;

public static class MilestoneRefreshDevice
{
    public static void RefreshDevice(DeviceInfo deviceInfo, string integrationName, IHostInterface hostInterface,
        int requiredVersionName)
    {
        // The licence for the required version is checked before any deserialization or connection
        // work starts.
        Licensing.EnsureVersionLicensed(hostInterface, requiredVersionName, false);

        // Make sure our device data and logging is ready to go
        var deviceData = SerializeHelper.DeserializeItem<MilestoneRecorderData>(deviceInfo.Attributes);

        // Verbosity falls back to Full when the device data or its details are missing.
        var logging = new LoggingOracle(integrationName, hostInterface, deviceData?.Details?.LogVerbosity ?? LogVerbosity.Full);

        try
        {
            logging.LogRefreshDevice(deviceInfo);

            // Start Milestone SDK
            if (!MilestoneSdkManager.RegisterDevice(deviceInfo)) throw new Exception(TS.Translate("Authentication Failed."));
        
            logging.LogRefreshDeviceConnected(deviceInfo);
            // The list is rebuilt from scratch, so events no longer on the server drop out of the
            // stored data.
            deviceData.DefinedEvents.Clear();
        
            var userDefinedEvents = Configuration.Instance.GetItems().ToList().Select(x =>
            {
                var address = deviceData?.Details?.Address?.ToLowerInvariant();
                if (x.Properties.TryGetValue("Address", out var xAddress) &&
                    !string.IsNullOrEmpty(address) &&
                    xAddress.ToLowerInvariant().Contains(address))
                {
                    // A matching item with no trigger events yields an empty, non-null list, which
                    // still ends the search.
                    return MilestoneSdkManager.FindChildrenOfKind(x, Kind.TriggerEvent).Select(item => new MilestoneItemData(item.FQID, item.Name)).ToList();
                }

                return null;
            }).FirstOrDefault(x => x != null);
    
            if (userDefinedEvents != null) deviceData.DefinedEvents.AddRange(userDefinedEvents);
    
            // The attributes are written back before the disconnect step, so they stay updated
            // even if a later step throws.
            deviceInfo.Attributes = SerializeHelper.SerializeItem(deviceData);
            if (!MilestonePersistedConnection.PersistedConnectionEnabled(deviceInfo.ID))
            {
                logging.LogRefreshDeviceDisconnecting(deviceInfo);
                MilestoneSdkManager.RemoveConnection(deviceInfo.ID);
            }
            
            logging.LogRefreshDeviceChanges(deviceInfo, new Dictionary<string, int>
            {
                { "UserDefinedEvents", deviceData.DefinedEvents.Count }
            });
        }
        catch (Exception e)
        {
            logging.WriteExceptionToLog("Error trying to refresh Event list.", e);
            // Mirrors the success path so a failed refresh does not leave a non-persisted
            // connection open.
            if (!MilestonePersistedConnection.PersistedConnectionEnabled(deviceInfo.ID)) MilestoneSdkManager.RemoveConnection(deviceInfo.ID);
        }
    }
    
    /// <summary>
    /// Reads user-defined events from the master site's configuration REST API, returning null when
    /// no identity token is cached or when the request or parsing fails.
    /// </summary>
    private static async Task<UserDefinedEventList> GetCustomEvents(LoggingOracle logging)
    {
        var environment = EnvironmentManager.Instance.MasterSite.ServerId;
        var hostname = environment.ServerHostname;
        var port = environment.Serverport;
        // Without cached settings the URL lacks its server part, but the check below returns
        // before the URL is used.
        var serverUrl = LoginSettingsCache.GetLoginSettings(hostname, port)?.Uri;
        var url = $"{serverUrl}API/rest/v1/mipconfiguration/userdefinedevents";
        
        var loginSettings = LoginSettingsCache.GetLoginSettings(hostname, port);

        if (loginSettings?.IdentityTokenCache == null)
        {
            return null;
        }

        using (var client = new HttpClient())
        {
            try
            {
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", loginSettings.Token);

                // Trigger relations are left out of the response; a non-success status throws and
                // the catch turns it into null.
                using (var response = await client.GetAsync(url + "?includeTriggerRelations=False"))
                {
                    response.EnsureSuccessStatusCode();
                    
                    var data = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<UserDefinedEventList>(data);
                }
            }
            catch (Exception e)
            {
                logging.WriteExceptionToLog("Error trying to refresh Event list.", e);
                return null;
            }
        }
    }
}
