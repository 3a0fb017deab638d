// The start: a console program that does the Integriti host's part for the Milestone plug-in. It reads a host
// file (recorders with their settings, cameras and defined events), loads the plug-in with the stand-in host,
// builds each device's attributes through the default editor, begins the persisted connections as the
// Integration Server does, runs one job, prints what the host gets back, then stops the connections and unloads.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using IR.Integriti.Integration.Interface;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using IR.Util;
using MilestoneCommon;
using MilestonePlugin.PluginDescription;
using VideoOS.Platform;

/// <summary>
/// Runs as the host's side of the plug-in from the command line. Main builds everything from the
/// host file, runs one job through Run, then stops the connections and unloads the plug-in whether
/// the job succeeded or not.
/// </summary>
static class Program
{
    /// <summary>
    /// Printed when fewer than two arguments are given. It is also the message of the exception
    /// thrown for an unknown job or export kind, which Main reports with exit code 1.
    /// </summary>
    const string Usage = "usage: IntegritiHost <host file> describe | settings | connect [seconds] | export <camera> video|snapshot|thumbnail <start> <end>"
                         + " | ptz <camera> <command> [preset | x,y,z | stop] | edit-command [seconds] | children | refresh | invoke <command> <data> | view <camera> [seconds]";

    /// <summary>
    /// Set once in Main before the host file is read, because BuildRecorder and Edit call it while
    /// the recorders are built.
    /// </summary>
    static MilestonePluginDescription _plugin;
    /// <summary>
    /// The recorders of the host file in file order, each carrying its cameras in ChildrenDevices.
    /// The children and refresh jobs act on the first one only, so the file needs at least one
    /// recorder for them.
    /// </summary>
    static List<DeviceInfo> _recorders;

    [STAThread]
    static int Main(string[] args)
    {
        // A host file and a job name are both needed; a missing one gives exit code 2, while a
        // failing job gives 1.
        if (args.Length < 2)
        {
            Console.WriteLine(Usage);
            return 2;
        }

        _plugin = new MilestonePluginDescription();
        var host = new StandInHost { Out = Console.Out };
        // Both initializers get the same host before any other plug-in call.
        _plugin.Initialize(host);
        _plugin.InitialiseLPR(host);
        // Every Recorder element is built, with its cameras and events, before any connection
        // begins.
        _recorders = XElement.Load(args[0]).Elements("Recorder").Select(BuildRecorder).ToList();
        // Only recorders whose device type the plug-in allows a persisted connection are begun.
        // Cameras are never begun, because only the recorder list is walked.
        foreach (var recorder in _recorders.Where(r => _plugin.CanHavePersistedConnection(r.DeviceType)))
            _plugin.BeginPersistedConnection(recorder);

        var exitCode = 0;
        try
        {
            // Everything after the job name is handed to the job, for example the camera, kind,
            // start and end of export.
            Run(args[1], args.Skip(2).ToArray());
        }
        catch (Exception ex)
        {
            // Any exception from the job is reported by its type and message instead of ending the
            // program, so the finally block still runs.
            Console.WriteLine($"{args[1]} failed: {ex.GetType().Name}: {ex.Message}");
            exitCode = 1;
        }
        finally
        {
            // Runs after success and failure alike, so connections are stopped and the plug-in
            // unloaded before the exit code is returned.
            foreach (var recorder in _recorders)
                _plugin.StopPersistedConnection(recorder.ID);
            _plugin.Unload();
        }
        return exitCode;
    }

    static DeviceInfo BuildRecorder(XElement element)
    {
        var recorder = new DeviceInfo { Name = (string)element.Attribute("Name"), DeviceType = _plugin.RetrieveNewDeviceType() };
        // Edit runs first, so the attributes hold the plug-in's defaults with the file's settings
        // applied before the events are added to them.
        recorder.Attributes = Edit(recorder, element);

        // the user-defined events that an earlier refresh of the recorder stored with it
        var stored = SerializeHelper.DeserializeItem<MilestoneRecorderData>(recorder.Attributes);
        // Each Event element becomes a TriggerEvent item named by its Name attribute. A missing or
        // malformed VmsId makes Guid.Parse throw, which aborts startup.
        stored.DefinedEvents.AddRange(element.Elements("Event").Select(e => new MilestoneItemData(new FQID { ObjectId = Guid.Parse((string)e.Attribute("VmsId")), Kind = Kind.TriggerEvent }, (string)e.Attribute("Name"))));
        // Re-serialized so that the recorder's stored attributes carry the appended events.
        recorder.Attributes = SerializeHelper.SerializeItem(stored);

        foreach (var element2 in element.Elements("Camera"))
        {
            var camera = new DeviceInfo
            {
                Name = (string)element2.Attribute("Name"),
                DeviceId = Guid.Parse((string)element2.Attribute("VmsId")),
                DeviceType = _plugin.GetPossibleChildTypes(recorder.DeviceType).First(),
                ParentDevice = recorder,
            };
            // Edit is called after ParentDevice and DeviceId are set, so the plug-in builds the
            // camera's attributes knowing its recorder.
            camera.Attributes = Edit(camera, element2);
            recorder.ChildrenDevices.Add(camera);
        }
        return recorder;
    }

    /// <summary>What the host's default editor does: the settings of the file applied to the plug-in's object, stored as the plug-in serializes it.</summary>
    static string Edit(DeviceInfo device, XElement element)
    {
        var attributes = _plugin.RetrieveAttributesForDefaultEditor(device);
        foreach (var setting in element.Elements("Setting"))
        {
            var name = (string)setting.Attribute("Name");
            // A setting may give either the property's name or its display name, and the first
            // match wins. An unknown name stops startup with an error that names the device.
            var property = TypeDescriptor.GetProperties(attributes).Cast<PropertyDescriptor>().FirstOrDefault(p => p.Name == name || p.DisplayName == name)
                           ?? throw new ArgumentException($"{device.Name} has no setting '{name}'");
            // The text is converted by the property's own converter, so "true" fills a bool and
            // "8080" an int. Text the converter cannot read throws.
            property.SetValue(attributes, property.Converter.ConvertFromInvariantString((string)setting.Attribute("Value")));
        }
        return _plugin.SerializeDeviceAttributes(device, attributes);
    }

    /// <summary>
    /// Cameras of all recorders in file order, enumerated anew on each use.
    /// </summary>
    static IEnumerable<DeviceInfo> Cameras => _recorders.SelectMany(r => r.ChildrenDevices);

    /// <summary>
    /// Camera names are matched exactly; with duplicates, the first in file order is taken.
    /// </summary>
    static DeviceInfo Camera(string name) => Cameras.FirstOrDefault(c => c.Name == name) ?? throw new ArgumentException($"No camera '{name}' in the host file");

    static void Run(string job, string[] args)
    {
        switch (job)
        {
            case "describe": Describe(); break;
            case "settings":
                // Recorders are listed first, then all cameras, each with its non-Misc properties
                // as the editor would show them.
                foreach (var device in _recorders.Concat(Cameras))
                {
                    Console.WriteLine($"{device.Name} ({device.DeviceType}):");
                    var attributes = _plugin.RetrieveAttributesForDefaultEditor(device);
                    foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(attributes))
                        if (p.Category != "Misc")
                            Console.WriteLine($"  {p.Category} / {p.DisplayName} = {p.Converter.ConvertToInvariantString(p.GetValue(attributes))}");
                }
                break;
            case "connect":
                // The job only waits, 5 seconds by default, so the persisted connections begun in
                // Main run before the finally block stops them.
                Thread.Sleep(TimeSpan.FromSeconds(args.Length > 0 ? double.Parse(args[0]) : 5));
                break;
            case "export": Export(Camera(args[0]), args[1], DateTimeOffset.Parse(args[2]), DateTimeOffset.Parse(args[3])); break;
            // ElementAtOrDefault gives null when no third argument is given.
            case "ptz": Ptz(Camera(args[0]), args[1], args.ElementAtOrDefault(2)); break;
            // With no argument the seconds are 0, so the editor window stays open until it is
            // closed by hand.
            case "edit-command": EditCommand(args.Length > 0 ? double.Parse(args[0]) : 0); break;
            case "children":
                foreach (var child in _plugin.RefreshChildDevices(_recorders[0]))
                    Console.WriteLine($"child: {child.Name} ({child.DeviceType}, {child.DeviceId})");
                break;
            case "refresh":
                _plugin.RefreshDevice(_recorders[0]);
                // Prints the attributes after RefreshDevice, showing what the refresh stored on
                // the recorder.
                Console.WriteLine(_recorders[0].Attributes);
                break;
            case "invoke": Invoke(args[0], args[1]); break;
            case "view": View(Camera(args[0]), args.Length > 1 ? double.Parse(args[1]) : 0); break;
            default: throw new ArgumentException(Usage);
        }
    }

    static void Describe()
    {
        Console.WriteLine($"plug-in: {_plugin.PluginName} ({_plugin.PluginId})");
        Console.WriteLine($"integration: {_plugin.IntegrationName}, type {_plugin.IntegrationType}, version {_plugin.IntegrationVersion}");
        // The cast throws if the logo is not an Image, which fails the describe job.
        var logo = (Image)_plugin.CompanyLogo;
        Console.WriteLine($"logo: {logo.Width}x{logo.Height}");
        Console.WriteLine($"runs on: {_plugin.GetTargetProcessorType()}");
        Console.WriteLine($"licences: version {_plugin.RequiredVersionLicense}, features {string.Join(", ", _plugin.RequiredFeatureLicenses)}");
        var types = _plugin.GetCreatableDeviceTypes();
        // Creatable types and their child types, with Distinct so a type reached both ways is
        // described once.
        foreach (var type in types.Concat(types.SelectMany(_plugin.GetPossibleChildTypes)).Distinct())
        {
            // A device carrying only its type, enough for the per-device queries below.
            var device = new DeviceInfo { DeviceType = type };
            Console.WriteLine($"device type {type}: children [{string.Join(", ", _plugin.GetPossibleChildTypes(type))}], persisted connection {_plugin.CanHavePersistedConnection(type)}, refresh {_plugin.CanRefreshDevice(type)}, viewer {_plugin.RetrieveDeviceConnectionType(device)?.Name ?? "none"}");
            Console.WriteLine($"  PTZ: {_plugin.GetSupportedPtzCommands(type)}");
            Console.WriteLine($"  export: {_plugin.GetSupportedExportCommands(type)}; audio: {_plugin.GetSupportedAudioCommands(type)}; playback: {_plugin.GetSupportedPlaybackCommands(type)}");
            foreach (var command in _plugin.GetCommands(device))
                Console.WriteLine($"  command {command.Id} '{command.Name}', editor {_plugin.RetrieveCommandEditorType(command.Id)?.Name ?? "default"}");
        }
        var transitions = _plugin.GetSupportedTransitions();
        Console.WriteLine($"transitions ({transitions.Count}): {string.Join(", ", transitions)}");
    }

    static void Export(DeviceInfo camera, string kind, DateTimeOffset start, DateTimeOffset end)
    {
        // An unknown kind throws with the usage text.
        var command = kind == "video" ? ExportCommand.Export : kind == "snapshot" ? ExportCommand.Snapshot : kind == "thumbnail" ? ExportCommand.ExportThumbnail : throw new ArgumentException(Usage);
        var result = _plugin.Export(new ExportCCTVFootageRequest { DeviceInfo = camera, Command = command, StartTime = start, EndTime = end });
        // For camera "Door", kind video and extension ".AVI", this gives Door-video.avi in the
        // current directory.
        var file = Path.GetFullPath($"{camera.Name}-{kind}.{result.FileExtension.TrimStart('.').ToLowerInvariant()}");
        File.WriteAllBytes(file, result.ExportData);
        Console.WriteLine($"exported {file}: extension {result.FileExtension}, {result.ExportData.Length} bytes");
    }

    static void Ptz(DeviceInfo camera, string command, string argument)
    {
        // The command name is matched ignoring case. The boolean is false only for the argument
        // "stop" and true otherwise, including when no argument is given. The raw argument is
        // always passed as the preset identifier.
        var request = new AdvancedCCTVPtzControlRequest(camera, (PtzCommand)Enum.Parse(typeof(PtzCommand), command, true), argument != "stop") { PresetIdentifier = argument };
        if (request.Command == PtzCommand.AbsolutePosition)
        {
            // For "0.5,-0.2,1" this sets X 0.5, Y -0.2, Z 1. Fewer than three numbers throws
            // IndexOutOfRangeException, and a missing argument throws NullReferenceException.
            var xyz = argument.Split(',').Select(double.Parse).ToArray();
            request.AbsolutePositionX = xyz[0];
            request.AbsolutePositionY = xyz[1];
            request.AbsolutePositionZ = xyz[2];
        }
        _plugin.SendPTZCommand(request);
        // Waits 200 ms before returning, so the stop and unload in Main come at least that long
        // after the command is sent.
        Thread.Sleep(200);
    }

    static void EditCommand(double seconds)
    {
        var recorder = _recorders[0];
        // Takes the first command of the first recorder that has its own editor type; First throws
        // if none has one.
        var command = _plugin.GetCommands(recorder).First(c => _plugin.RetrieveCommandEditorType(c.Id) != null);
        // The editor is created by reflection, given the recorder, then given a fresh command
        // object from GetCommand to edit.
        var editor = (Control)Activator.CreateInstance(_plugin.RetrieveCommandEditorType(command.Id));
        ((ICommandEditor)editor).InitializeControl(recorder);
        ((ICommandEditor)editor).DataSource = _plugin.GetCommand(command.Id, null);
        using (var form = new Form { Text = $"{command.Name} - {recorder.Name}", ClientSize = editor.Size })
        {
            form.Controls.Add(editor);
            if (seconds > 0)
                new System.Windows.Forms.Timer { Interval = (int)(seconds * 1000), Enabled = true }.Tick += (s, e) => form.Close();
            Application.Run(form);
        }
        // Runs after the window closes and prints the command object as the editor left it,
        // serialized by the plug-in.
        Console.WriteLine(_plugin.SerializePluginObject(((ICommandEditor)editor).DataSource));
    }

    static void Invoke(string commandName, string data)
    {
        foreach (var device in _recorders.Concat(Cameras))
        {
            // Recorders are searched before cameras, and a command matches by name or by its id as
            // a string.
            var command = _plugin.GetCommands(device).FirstOrDefault(c => c.Name == commandName || c.Id.ToString() == commandName);
            if (command == null)
                continue;
            // Data starting with "<" is passed as it stands. Otherwise it is read as Name=Value
            // pairs separated by ';' and split at the first '=' only, so "A=1;B=x=y" sets A to "1"
            // and B to "x=y". An unknown name or a pair without '=' throws.
            if (!data.StartsWith("<"))
            {
                var commandData = _plugin.GetCommand(command.Id, null);
                foreach (var pair in data.Split(';').Select(p => p.Split(new[] { '=' }, 2)))
                {
                    var property = TypeDescriptor.GetProperties(commandData)[pair[0]];
                    property.SetValue(commandData, property.Converter.ConvertFromInvariantString(pair[1]));
                }
                data = _plugin.SerializePluginObject(commandData);
            }
            Console.WriteLine($"invoke '{command.Name}' on {device.Name}: {_plugin.InvokeCommand(device, command.Id, data)}");
            // Only the first device offering the command is invoked.
            return;
        }
        throw new ArgumentException($"No device offers the command '{commandName}'");
    }

    /// <summary>
    /// Prints each frame time the viewer reports, so the view job shows whether video arrives.
    /// </summary>
    class Notifier : IViewerNotification
    {
        public void NotifyReceivedFrame(DateTime frameTime) => Console.WriteLine($"frame {frameTime}");
    }

    static void View(DeviceInfo camera, double seconds)
    {
        var viewer = (ICCTVVideoViewer)_plugin.CreateDeviceConnection(camera);
        using (var form = new Form { Text = camera.Name, ClientSize = new Size(640, 480) })
        {
            // The viewer is given its form before Connect is called.
            viewer.InitialiseUI(form, new Notifier());
            Console.WriteLine($"viewer connected: {viewer.Connect(true)}");
            if (seconds > 0)
                new System.Windows.Forms.Timer { Interval = (int)(seconds * 1000), Enabled = true }.Tick += (s, e) => form.Close();
            Application.Run(form);
            // Runs after the window closes, inside the using block, so the connection is destroyed
            // before the form is disposed.
            viewer.DestroyConnection();
        }
    }
}
