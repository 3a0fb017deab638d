/*
 * Exports footage for a camera through the Milestone SDK and returns the bytes with a file
 * extension. Export picks one of three paths: a video clip written to AVI or MKV, a single JPEG
 * frame near a requested time, or a JPEG of the image a supplied viewer control is showing. The
 * clip and frame paths register the parent recorder and look up the camera first. The snapshot
 * path uses only the viewer control. The static constructor loads a native library before any
 * export runs.
 */
using System;
using System.IO;
using System.Linq;
using IR.Integration.Util;
using System.Threading;
using System.Collections.Generic;
using IR.Integriti.Integration.Interface;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using VideoOS.Platform.Client;

namespace MilestoneCommon.PluginDescription
{
    public static class MilestoneFootageExporter
    {
        /// <summary>
        /// A static constructor runs once, before the first member access, so OVRC.dll is loaded
        /// ahead of any SDK exporter use.
        /// </summary>
        static MilestoneFootageExporter()
        {
            AssemblyLoaderHelpers.LoadCPPLibrary("OVRC.dll");
        }

        public static ExportCCTVFootageResult Export(ExportCCTVFootageRequest request, RecorderConnectionDetails recorderData, LoggingOracle loggingOracle, ImageViewerControl imageViewerControl)
        {
            switch (request.Command)
            {
                case ExportCommand.Export:
                    return ExportMilestoneFootage(request, recorderData, loggingOracle);
                case ExportCommand.Snapshot:
                    return ExportFrame(request, recorderData, loggingOracle);
                case ExportCommand.ExportThumbnail:
                    return ExportBookmarkSnapshot(request, loggingOracle, imageViewerControl);
                default:
                    throw new Exception("Command is not supported: " + Misc.GetDescription(request.Command) + Environment.NewLine + $"Device * {request.DeviceInfo.Name}");
            }
        }

        /// <summary>
        /// The temp file supplies the directory and base name for the exporter. After export, the
        /// expected file is the temp path with its extension replaced by the description of
        /// recorderData.FileExtension.
        /// </summary>
        private static ExportCCTVFootageResult ExportMilestoneFootage(ExportCCTVFootageRequest exportCCTV, RecorderConnectionDetails recorderData, LoggingOracle loggingOracle)
        {
            loggingOracle.LogExportStarted(exportCCTV);

            // GetTempFileName creates an empty file on disk; the finally block deletes it.
            var outputFile = Path.GetTempFileName();
            string fileNameWithNewExtension = null;

            // An unsupported file extension throws here, before the try block.
            var exporter = GetExporter(recorderData, outputFile);

            try
            {
                exporter.Path = Path.GetDirectoryName(outputFile);
                exporter.Init();

                // The return value is not checked; a missing camera is caught by the null check
                // below.
                MilestoneSdkManager.RegisterDevice(exportCCTV.DeviceInfo.ParentDevice);

                var cameraItem =            
                        MilestoneSdkManager.GetCameraItem(exportCCTV.DeviceInfo, recorderData) ??
                        throw new Exception("Milestone Camera Not Found. Ensure that Camera exists on recorder.");

                exporter.CameraList = new List<VideoOS.Platform.Item>() { cameraItem };
                // Microphones related to the camera are added as audio tracks alongside its video.
                exporter.AudioList = cameraItem.GetRelated().Where(t => t.FQID.Kind == VideoOS.Platform.Kind.Microphone).ToList();

                if (exporter.StartExport(exportCCTV.StartTime.UtcDateTime, exportCCTV.EndTime.UtcDateTime) == false)
                {
                    throw new Exception("Export Failed: " + exporter.LastErrorString);
                }

                // Polls Progress every 100 ms until it reaches 100. A positive LastError aborts
                // with the exporter's error text. There is no timeout, so the loop keeps waiting
                // while progress stalls without an error.
                int progress = 0;
                do
                {
                    progress = exporter.Progress;

                    if (exporter.LastError > 0)
                    {
                        throw new Exception(exporter.LastErrorString);
                    }

                    Thread.Sleep(100);

                } while (progress < 100);

                loggingOracle.LogExportCompleted(exportCCTV);

                fileNameWithNewExtension = Path.ChangeExtension(outputFile, Misc.GetDescription(recorderData.FileExtension));

                if (File.Exists(fileNameWithNewExtension) == false)
                {
                    throw new Exception("Exported file not found");
                }

                return new ExportCCTVFootageResult
                {
                    FileExtension = recorderData.FileExtension.ToString(),
                    ExportData = File.ReadAllBytes(fileNameWithNewExtension)
                };
            }
            finally
            {
                // EndExport runs on both success and failure, before the temporary files are
                // removed.
                exporter.EndExport();

                if(File.Exists(outputFile))
                {
                    File.Delete(outputFile);
                }

                if (fileNameWithNewExtension != null && File.Exists(fileNameWithNewExtension))
                {
                    File.Delete(fileNameWithNewExtension);
                }
            }
        }

        private static VideoOS.Platform.Data.IExporter GetExporter(RecorderConnectionDetails connectionDetails, string outputFileName)
        {
            switch (connectionDetails.FileExtension)
            {
                case FileExtension.Avi:
                    // AVI export uses the "mpeg4-ms" codec and the configured audio sample rate;
                    // MKV needs only a file name.
                    return new VideoOS.Platform.Data.AVIExporter() { 
                        Filename = Path.GetFileNameWithoutExtension(outputFileName),
                        Codec = "mpeg4-ms",
                        AudioSampleRate = GetSampleRate(connectionDetails.AudioSampleRate)
                    };
                case FileExtension.Mkv:
                    return new VideoOS.Platform.Data.MKVExporter() { Filename = Path.GetFileNameWithoutExtension(outputFileName) };
                default:
                    throw new ArgumentException("Unknown file extension, export not support, type * " + Misc.GetDescription(connectionDetails.FileExtension), "recorderData.FileExtension");
            }
        }

        /// <summary>
        /// Maps the configured enum to Hz: EightThousand gives 8000, SixteenThousand gives 16000
        /// and FourtyThousand gives 44100. Any other value throws.
        /// </summary>
        private static int GetSampleRate(AudioSampleRate sampleRate)
        {
            switch (sampleRate)
            {
                case AudioSampleRate.EightThousand:
                    return 8000;
                case AudioSampleRate.SixteenThousand:
                    return 16000;
                case AudioSampleRate.FourtyThousand:
                    return 44100;
            }

            throw new ArgumentException("Sample rate is not supported, sample rate *" + Misc.GetDescription(sampleRate), "sampleRate");
        }

        /// <summary>
        /// Asks the JPEG source for at most one frame in a 5-second window from the start time. A
        /// frame is rejected if none comes back or its time is more than 5 seconds from the
        /// request. For a request at time T, a frame at T+4s is returned and one at T+6s throws
        /// "Snapshot not found".
        /// </summary>
        private static ExportCCTVFootageResult ExportFrame(ExportCCTVFootageRequest exportCCTV, RecorderConnectionDetails recorderData, LoggingOracle loggingOracle)
        {
            loggingOracle.LogExportStarted(exportCCTV);

            MilestoneSdkManager.RegisterDevice(exportCCTV.DeviceInfo.ParentDevice);

            var jpegVideoSource = new VideoOS.Platform.Data.JPEGVideoSource(
                                        MilestoneSdkManager.GetCameraItem(exportCCTV.DeviceInfo, recorderData) ??
                                            throw new Exception("Milestone Camera Not Found. Ensure that Camera exists on recorder."));

            jpegVideoSource.Init();

            var frame = jpegVideoSource.Get(exportCCTV.StartTime.UtcDateTime, TimeSpan.FromSeconds(5), 1).FirstOrDefault() as VideoOS.Platform.Data.JPEGData;

            if (frame == null || Math.Abs((frame.DateTime.ToUniversalTime() - exportCCTV.StartTime.UtcDateTime).TotalSeconds) > 5)
            {
                throw new ArgumentException("Snapshot not found");
            }

            loggingOracle.LogExportCompleted(exportCCTV);

            return new ExportCCTVFootageResult()
            {
                FileExtension = ".jpg",
                ExportData = frame.Bytes
            };
        }

        /// <summary>
        /// Needs the viewer control that the caller supplies and never touches the SDK connection.
        /// It encodes the currently displayed image as JPEG in memory; a null viewer throws
        /// ArgumentNullException.
        /// </summary>
        private static ExportCCTVFootageResult ExportBookmarkSnapshot(ExportCCTVFootageRequest request, LoggingOracle log, ImageViewerControl imageViewer)
        {
            if (imageViewer == null)
            {
                throw new ArgumentNullException("imageViewerControl", IR.Util.TS.Translate($"Cannot run command, Show Bookmark Dialog always returns null for this type * {request.Command}"));
            }

            log.LogExportStarted(request);

            using (var ms = new MemoryStream())
            {
                imageViewer.GetCurrentDisplayedImageAsBitmap().Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);

                log.LogExportCompleted(request);

                return new ExportCCTVFootageResult
                {
                    FileExtension = ".jpg",
                    ExportData = ms.ToArray()
                };
            }
        }
    }
}
