/*
 * Bundles a detector mode with a detection conversion into an options object, chooses default
 * options from a device or its model, and declares a detector that streams detections
 * asynchronously and is disposed asynchronously.
 */
using Obrotec.Sdk.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Obrotec.Sdk.Detectors
{
    public class DetectorOptions
    {
        public DetectorMode Mode { get; set; }
        public DetectionConvertion Convertion { get; set; }

        public DetectorOptions(DetectorMode mode, DetectionConvertion convertion)
        {
            Mode = mode;
            Convertion = convertion;
        }

        /// <summary>
        /// Reads the device's model and hands it to the model overload, so both overloads give
        /// equal settings for the same model.
        /// </summary>
        public static DetectorOptions DefaultFor(IDevice device)
        {
            return DefaultFor(device.Model);
        }

        public static DetectorOptions DefaultFor(Device.Model.DeviceModel model)
        {
            // Every listed model and the fallback arm for any other model build OnlyWhenStreaming
            // with Relative conversion, so the model does not change the result.
            DetectorOptions options = model switch
            {
                Device.Model.DeviceModel.IQ => new DetectorOptions(DetectorMode.OnlyWhenStreaming, DetectionConvertion.Relative),
                Device.Model.DeviceModel.IQwithMic => new DetectorOptions(DetectorMode.OnlyWhenStreaming, DetectionConvertion.Relative),
                Device.Model.DeviceModel.Canvas => new DetectorOptions(DetectorMode.OnlyWhenStreaming, DetectionConvertion.Relative),
                Device.Model.DeviceModel.One => new DetectorOptions(DetectorMode.OnlyWhenStreaming, DetectionConvertion.Relative),
                _ => new DetectorOptions(DetectorMode.OnlyWhenStreaming, DetectionConvertion.Relative),
            };

            return options;
        }
    }

    public interface IDetector : IAsyncDisposable
    {
        IAsyncEnumerable<Detections> GetDetections(CancellationToken ct = default);
    }
}
