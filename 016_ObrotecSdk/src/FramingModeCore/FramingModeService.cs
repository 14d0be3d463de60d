/*
 * Switches a camera between manual framing and its automatic framing features over gRPC, and reads
 * back which one is active. SetFramingMode either stops every supported feature for Manual, or
 * starts one feature and, for director modes, also sets the director sub-mode through
 * DirectorModeHelper. GetFramingMode queries the status of each supported feature and picks one
 * result by a fixed priority. Both paths read the supported-mode list from a shared DeviceCache
 * and hand their work to ResultHelper together with the optional success callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obrotec.CameraProto;
using Obrotec.Device.Client.Grpc;
using Obrotec.Device.Model;
using Obrotec.Sdk.Common;
using Obrotec.Sdk.Devices;
using Obrotec.Sdk.Extensions;
using Obrotec.Sdk.Models;
using Microsoft.Extensions.Logging;
using StatusCode = Obrotec.CameraProto.StatusCode;

namespace Obrotec.Sdk.FramingModeCore
{
    internal class FramingModeService
    {
        private readonly ICameraGrpcClient _client;
        /// <summary>
        /// Decides which camera feature each mode maps to, and which director variant the getter
        /// checks support for.
        /// </summary>
        private readonly DeviceModel _model;
        /// <summary>
        /// May be null; SetFramingMode and GetFramingMode both pass it unchanged to ResultHelper.
        /// </summary>
        private readonly Action _onSuccess;
        private readonly ILogger<FramingModeService> _logger;
        /// <summary>
        /// Shared list of the modes the device supports; it can include Manual, which both readers
        /// filter out before mapping modes to features.
        /// </summary>
        private readonly DeviceCache<IList<FramingMode>> _supportedFramingModes;

        public FramingModeService(
            ICameraGrpcClient client,
            DeviceCache<IList<FramingMode>> supportedFramingModes,
            DeviceModel model,
            Action onSuccess = null
        )
        {
            _client = client;
            _model = model;
            _onSuccess = onSuccess;
            _supportedFramingModes = supportedFramingModes;
            _logger = Obrotec.Logging.LogFactory.CreateLogger<FramingModeService>();
        }

        /// <summary>
        /// Manual goes to EnableManualFraming and every other value goes to SetAutoFramingMode; the
        /// lambda returns that task directly, so ResultHelper receives the device status task.
        /// </summary>
        public async Task<Result> SetFramingMode(FramingMode value, CancellationToken ct)
        {
            return await ResultHelper.TryExecuteAndReturnResult(
                () =>
                {
                    return value switch
                    {
                        FramingMode.Manual => EnableManualFraming(ct),
                        _ => SetAutoFramingMode(value, ct),
                    };
                },
                nameof(SetFramingMode),
                _onSuccess
            ).ConfigureAwait(false);
        }

        public async Task<Result<FramingMode>> GetFramingMode(CancellationToken ct)
        {
            return await ResultHelper.TryExecuteAndWrapAsResult(
                async () =>
                {
                    return await GetFramingModeInternal(ct).ConfigureAwait(false);
                },
                _onSuccess
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// Only modes present in the cache are queried, so an unsupported feature counts as
        /// disabled. When several features report enabled, the order GeniusFraming, GalleryView,
        /// director, Manual decides: for example, autozoom off, gallery view on and director on
        /// gives GalleryView. The director sub-mode is fetched even when director is off, and
        /// DirectorModeHelper.GetDirectorMode falls back to Director when the camera rejects that
        /// endpoint.
        /// </summary>
        private async Task<FramingMode> GetFramingModeInternal(CancellationToken ct)
        {
            var capabilities = await _supportedFramingModes.GetCached(ct).ConfigureAwait(false);
            var supportedFramingModes = capabilities
                .Where(framingMode => framingMode != FramingMode.Manual)
                .ToList();

            var gfStatus = await GetSupportedCnnFeatureStatus(supportedFramingModes, FramingMode.GeniusFraming, Feature.Autozoom, ct).ConfigureAwait(false);
            // Both variants are checked against Feature.Director; only the mode looked up in the
            // supported list changes with the model.
            var directorStatus = await GetSupportedCnnFeatureStatus(supportedFramingModes, _model is DeviceModel.C1 or DeviceModel.C1MTR
                        ? FramingMode.SpeakerCentricDirector  // C1 devices (FO_SRC) only support SpeakerCentric
                        : FramingMode.Director, Feature.Director, ct).ConfigureAwait(false);
            var galleryViewStatus = await GetSupportedCnnFeatureStatus(supportedFramingModes, FramingMode.GalleryView, Feature.GalleryView, ct).ConfigureAwait(false);

            // Genius framing reports its state inside AzStatus, unlike the other two features; a
            // null status from the helper means disabled.
            var gfEnabled = gfStatus?.AzStatus.AzEnabled ?? false;
            var gvEnabled = galleryViewStatus?.Enabled ?? false;
            var directorEnabled = directorStatus?.Enabled ?? false;
            var isSpeakerCentricDirectorMode = await DirectorModeHelper.GetDirectorMode(_client, ct).ConfigureAwait(false) == FramingMode.SpeakerCentricDirector;

            return gfEnabled ? FramingMode.GeniusFraming
             : gvEnabled ? FramingMode.GalleryView
             : directorEnabled ? (isSpeakerCentricDirectorMode ? FramingMode.SpeakerCentricDirector : FramingMode.Director)
             : FramingMode.Manual;

        }

        /// <summary>
        /// Returns null when the mode is absent from supportedModes, in which case no RPC is made.
        /// It also returns null when the device answers with a non-OK code, which is logged.
        /// Callers treat null as disabled.
        /// </summary>
        private async Task<CNNStatus> GetSupportedCnnFeatureStatus(IEnumerable<FramingMode> supportedModes, FramingMode framingMode, Feature feature, CancellationToken ct)
        {
            if (supportedModes.Contains(framingMode))
            {
                var status = await _client.GetCnnFeatureStatus(new CnnFeature { Feature = feature }, ct: ct).ConfigureAwait(false);
                if (status.Code == StatusCode.Ok)
                {
                    return status;
                }
                else
                {
                    _logger.LogWarning("GetCnnFeatureStatus('{Feature}') failed. RPC result {StatusCode}.", feature, status);
                }
            }

            return null;

        }

        private async Task<DeviceStatus> EnableManualFraming(CancellationToken ct)
        {
            // Manual is dropped because ToFramingFeature has no mapping for it.
            var supportedFramingModes = (await _supportedFramingModes.GetCached(ct).ConfigureAwait(false))
                .Where(x => x != FramingMode.Manual);

            // Distinct matters because Director and SpeakerCentricDirector both map to
            // Feature.Director on L1, S1, C1 and C1MTR, so that feature is stopped only once.
            foreach (var framingFeature in supportedFramingModes.Select(ToFramingFeature).Distinct())
            {
                // Each automatic feature is stopped; Manual is simply the state with
                // none of them started.
                var status = await _client.SetCnnFeature(new CnnFeature
                {
                    Mode = Mode.Stop,
                    Feature = framingFeature
                }, ct: ct).ConfigureAwait(false);

                // Stops at the first failure, so features handled earlier stay stopped while later
                // ones are left untouched.
                if (status.Code != StatusCode.Ok)
                {
                    return status;
                }
            }

            // Also reached when the supported list holds only Manual or nothing, in which case no
            // RPC is sent.
            return new DeviceStatus { Code = StatusCode.Ok };
        }

        /// <summary>
        /// GeniusFraming and GalleryView only start their feature. For example, Director on a Crew
        /// device starts SegmentedDirector and then sets the director sub-mode to the "default"
        /// string.
        /// </summary>
        private async Task<DeviceStatus> SetAutoFramingMode(FramingMode value, CancellationToken ct)
        {
            var deviceStatus = await _client.SetCnnFeature(new CnnFeature
            {
                Feature = ToFramingFeature(value),
                Mode = Mode.Start
            }, ct: ct).ConfigureAwait(false);

            // The director sub-mode is set only after the feature is successfully started; a
            // failed feature call is returned as is.
            return deviceStatus.Code == StatusCode.Ok && value is FramingMode.Director or FramingMode.SpeakerCentricDirector
                        // this call will not fail on devices which do not support director mode. Its a way of making this set FramingMode.Director equivalent to FramingMode.Director + FramingMode.Gallery on devices which did not support director mode.
                        ? await DirectorModeHelper.SetDirectorModeIgnoreNotSupportedErrors(_client, value, ct).ConfigureAwait(false)
                        : deviceStatus;
        }

        /// <summary>
        /// A feature can serve more than one mode: on S1, Director and SpeakerCentricDirector both
        /// give Feature.Director, and the two are told apart only by the director sub-mode string.
        /// </summary>
        private Feature ToFramingFeature(FramingMode value)
        {
            // GalleryView, Director and SpeakerCentricDirector map only for the listed models;
            // Crew maps Director to SegmentedDirector and nothing for SpeakerCentricDirector.
            // Any other pair throws.
            return value switch
            {
                FramingMode.GalleryView when
                    _model == DeviceModel.L1 ||
                    _model == DeviceModel.S1 ||
                    _model == DeviceModel.C1 ||
                    _model == DeviceModel.C1MTR => Feature.GalleryView,
                FramingMode.Director when
                    (
                        _model == DeviceModel.L1 ||
                        _model == DeviceModel.S1 ||
                        _model == DeviceModel.C1 ||
                        _model == DeviceModel.C1MTR
                    ) => Feature.Director,
                FramingMode.Director when _model == DeviceModel.Crew => Feature.SegmentedDirector,
                FramingMode.SpeakerCentricDirector when
                    _model == DeviceModel.L1 ||
                    _model == DeviceModel.S1 ||
                    _model == DeviceModel.C1 ||
                    _model == DeviceModel.C1MTR => Feature.Director,
                FramingMode.GeniusFraming => Feature.Autozoom,
                _ => throw new NotSupportedException($"{value} not yet supported by the {_model.GetDeviceName()}."),
            };
        }
    }
}
