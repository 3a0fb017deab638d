// Stand-in for the Integriti host SDK (Inner Range): the helpers that a plug-in calls (serialization,
// translation, licensing, logging through the host, command enum attributes). Only the members that the
// Milestone plug-in calls, written from its calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using IR.Integriti.Integration.Interface;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using IR.Logging;
using IR.Util.Translation;

namespace IR.Logging
{
    public enum LogLevel { Error, Warning, Information, Debug, Verbose }
}

namespace IR.Util.Translation
{
    [AttributeUsage(AttributeTargets.All)]
    public class IRDescriptionAttribute : DescriptionAttribute
    {
        public IRDescriptionAttribute(string description) : base(description) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class IRDisplayNameAttribute : DisplayNameAttribute
    {
        public IRDisplayNameAttribute(string displayName) : base(displayName) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class IRCategoryAttribute : CategoryAttribute
    {
        public IRCategoryAttribute(string category) : base(category) { }
    }
}

namespace IR.Util
{
    /// <summary>Stores plug-in objects as XML text, as the host keeps them.</summary>
    public static class SerializeHelper
    {
        public static string SerializeItem<T>(T item)
        {
            using (var writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, item);
                return writer.ToString();
            }
        }

        /// <summary>Reads an object back; null where the text is empty or is not a <typeparamref name="T"/>.</summary>
        public static T DeserializeItem<T>(this string text) where T : class
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            try
            {
                using (var reader = new StringReader(text))
                    return new XmlSerializer(typeof(T)).Deserialize(reader) as T;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }

    /// <summary>The host's translation: the text itself, with its arguments filled in.</summary>
    public static class TS
    {
        public static string Translate(string text, params object[] args)
        {
            if (args == null || args.Length == 0)
                return text;
            var formatted = string.Format(CultureInfo.CurrentCulture, text, args);
            return formatted == text ? text + ": " + string.Join(", ", args) : formatted;
        }

        public static string TranslateFS(string format, params object[] args) => Translate(format, args);
    }

    /// <summary>Shows an enum by its <see cref="IRDescriptionAttribute"/> and reads it back from that text or its name.</summary>
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type) : base(type) { }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Enum e)
                return IR.Integration.Util.Misc.GetDescription(e);
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                foreach (Enum e in Enum.GetValues(EnumType))
                    if (string.Equals(IR.Integration.Util.Misc.GetDescription(e), text.Trim(), StringComparison.OrdinalIgnoreCase))
                        return e;
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}

namespace Support
{
    /// <summary>The host's string table, by string id.</summary>
    public static class StringResources
    {
        static readonly Dictionary<int, string> Strings = new Dictionary<int, string>
        {
            { 9637, "1" }, // the home position: a camera's first preset
            { 9640, "PTZ preset does not exist: " },
        };

        public static string ReadString(int id) => Strings.TryGetValue(id, out var text) ? text : $"#{id}";
    }
}

namespace IR.Integration.Util
{
    public enum LogVerbosity { Normal, Debug, Full }

    public enum ImageFileFormat { Jpeg, Png, Bmp, Gif }

    [AttributeUsage(AttributeTargets.Field)]
    public class CommandEditControlTypeAttribute : Attribute
    {
        public CommandEditControlTypeAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class CommandDataTypeAttribute : Attribute
    {
        public CommandDataTypeAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class CommandSupportedDeviceTypesAttribute : Attribute
    {
        public CommandSupportedDeviceTypesAttribute(params DeviceType[] deviceTypes) { DeviceTypes = deviceTypes; }
        public DeviceType[] DeviceTypes { get; }
    }

    /// <summary>Marks a text property that holds a comma separated list of the values of an enum.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EnumListAttribute : Attribute
    {
        public EnumListAttribute(Type enumType) { EnumType = enumType; }
        public Type EnumType { get; }
    }

    /// <summary>Reads the command attributes of a plug-in's command enum.</summary>
    public static class CommandEnumExtensions
    {
        static T Attribute<T>(Enum value) where T : Attribute =>
            value.GetType().GetField(value.ToString())?.GetCustomAttribute<T>();

        public static List<PluginCommand> ListSupportedCommands(this Type commandEnum, DeviceType deviceType)
        {
            return Enum.GetValues(commandEnum).Cast<Enum>()
                .Where(c => Attribute<CommandSupportedDeviceTypesAttribute>(c)?.DeviceTypes.Contains(deviceType) == true)
                .Select(c => new PluginCommand { Id = Convert.ToInt64(c), Name = Misc.GetDescription(c) })
                .ToList();
        }

        public static Type RetrieveEditorType(this Enum command) => Attribute<CommandEditControlTypeAttribute>(command)?.Type;

        /// <summary>The command's data: the given data where it is of the command's type, else a new one.</summary>
        public static object GetCommand(this Enum command, object data)
        {
            var dataType = Attribute<CommandDataTypeAttribute>(command)?.Type;
            if (dataType == null || dataType.IsInstanceOfType(data))
                return data;
            return Activator.CreateInstance(dataType);
        }
    }

    public static class Misc
    {
        public static string GetDescription(Enum value) =>
            value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();

        public static List<T> ConvertCommaSeparatedStringToEnumList<T>(string text) where T : struct, Enum
        {
            var converter = new IR.Util.EnumDescriptionTypeConverter(typeof(T));
            return (text ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => (T)converter.ConvertFrom(s.Trim())).ToList();
        }

        /// <summary>The format of an image from its first bytes; null where it is none of the known ones.</summary>
        public static ImageFileFormat? DetectImageFormat(byte[] data)
        {
            bool Starts(params byte[] magic) => data != null && data.Length >= magic.Length && magic.Select((b, i) => data[i] == b).All(x => x);
            if (Starts(0xFF, 0xD8, 0xFF)) return ImageFileFormat.Jpeg;
            if (Starts(0x89, 0x50, 0x4E, 0x47)) return ImageFileFormat.Png;
            if (Starts(0x42, 0x4D)) return ImageFileFormat.Bmp;
            if (Starts(0x47, 0x49, 0x46, 0x38)) return ImageFileFormat.Gif;
            return null;
        }

        public static string ToFileExtension(this ImageFileFormat format) => format == ImageFileFormat.Jpeg ? "jpg" : format.ToString().ToLowerInvariant();
    }

    public static class Licensing
    {
        /// <summary>Stands in for the site's licence, which this site does not hold: always refuses.</summary>
        public static void EnsureVersionLicensed(IHostInterface hostInterface, int requiredVersionLicense, bool logRefusal = true)
        {
            var message = $"This integration requires version licence {requiredVersionLicense}, which this site is not licensed for.";
            if (logRefusal)
                hostInterface?.WriteLog("Licensing", LogLevel.Error, message);
            throw new UnauthorizedAccessException(message);
        }
    }

    public static class DeviceHelper
    {
        /// <summary>The existing child with that device id (renamed where the name changed), or a new camera.</summary>
        public static DeviceInfo CreateOrUpdateChildDevice(List<DeviceInfo> existingChildren, Guid deviceId, string name)
        {
            var child = existingChildren?.FirstOrDefault(c => c.DeviceId == deviceId)
                        ?? new DeviceInfo { DeviceId = deviceId, DeviceType = DeviceType.VideoCamera };
            child.Name = name;
            return child;
        }
    }

    public static class AssemblyLoaderHelpers
    {
        /// <summary>Looks for a native library shipped beside the plug-in; the host would load it on Windows.</summary>
        public static bool LoadCPPLibrary(string relativePath) =>
            File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath.Replace('\\', Path.DirectorySeparatorChar)));

        /// <summary>The path of an assembly in the integration's own folder, or null where it is not there.</summary>
        public static string GetAssemblyLocation(string assemblyName, string integrationName, bool is64Bit)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, integrationName ?? "", is64Bit ? "x64" : "x86", assemblyName);
            return File.Exists(path) ? path : null;
        }
    }

    /// <summary>The host's base for the connection settings of a server: where it is and how to log in.</summary>
    [Serializable]
    public class ServerConnectionDetailsBase
    {
        [IRCategory("Connection")]
        [IRDisplayName("Address")]
        [IRDescription("The host name or address of the server.")]
        public string Address { get; set; }

        [IRCategory("Connection")]
        [IRDisplayName("Username")]
        [IRDescription("The user to log in as.")]
        public string Name { get; set; }

        [IRCategory("Connection")]
        [IRDisplayName("Password")]
        [IRDescription("The password of the user.")]
        public string Password { get; set; }

        [IRCategory("Logging")]
        [IRDisplayName("Log Verbosity")]
        [IRDescription("How much the integration writes to the log.")]
        public LogVerbosity LogVerbosity { get; set; }
    }

    /// <summary>A persisted connection to a device, as the host SDK keeps it.</summary>
    public class ConnectionDetails
    {
        public Guid Id { get; set; }
        public DeviceInfo Device { get; set; }
        public LoggingOracle LoggingOracle { get; set; }
        /// <summary>The child devices of the connection by their id on the joined system.</summary>
        public ConcurrentDictionary<Guid, DeviceInfo> DeviceMap { get; } = new ConcurrentDictionary<Guid, DeviceInfo>();
    }

    /// <summary>The host SDK's base of a plug-in's connection manager.</summary>
    public abstract class BaseSDKManager<TConnection, TDetails>
    {
        protected abstract TDetails GetDeviceDetails(DeviceInfo deviceInfo);
        protected abstract LoggingOracle CreateLoggingOracle(TDetails deviceDetails, DeviceInfo deviceInfo);
        protected abstract TConnection CreateConnection(LoggingOracle loggingOracle, DeviceInfo deviceInfo, TDetails details);
        protected abstract string GetConnectionAddress(TDetails details);
        protected abstract string GetConnectionAddress(TConnection connection);
        protected abstract string GetUsername(TDetails details);
        protected abstract void Disconnect(TConnection connection);
    }

    public static class LicensePlateRecognition
    {
        public enum LPRMonitoringType { LPRRead }

        public static void LicensePlateRecognised(LoggingOracle loggingOracle, ILicencePlateRecognitionInterface lprInterface, LPRMonitoringType monitoringType, LicensePlateDetectedDetails details)
        {
            if (lprInterface == null)
            {
                loggingOracle.WriteToLog(LogLevel.Warning, $"Plate {details.Plate} read, but the host has no LPR interface");
                return;
            }
            loggingOracle.WriteToLog(LogLevel.Information, $"{monitoringType}: plate {details.Plate} at {details.Camera?.Name}");
            lprInterface.LicencePlateDetected(details);
        }
    }

    public static class IntegrationTransitions
    {
        /// <summary>The transitions of the entries that the host SDK writes itself (see <see cref="LoggingOracle"/>).</summary>
        public static IEnumerable<Transitions> GetTransitions() => LoggingOracle.OwnTransitions;
    }
}
