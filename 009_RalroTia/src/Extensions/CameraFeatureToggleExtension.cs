using RalroTia.Models;
using Obrotec.Sdk.Models;
using System;

namespace RalroTia.Extensions
{
	public static class CameraFeatureToggleExtension
	{
        /// <summary>
        /// Both Off toggles map to the same FramingMode.Off, so the mode alone cannot tell which
        /// feature was switched off; unknown toggles throw NotImplementedException.
        /// </summary>
        public static Sdk.Models.FramingMode ToFramingValue(this CameraFeatureToggle featureToggle)
        {
            return featureToggle switch
            {
                CameraFeatureToggle.GeniusFramingOff => Sdk.Models.FramingMode.Off,
                CameraFeatureToggle.GeniusFramingOn => Sdk.Models.FramingMode.GeniusFramingMode,
                CameraFeatureToggle.DirectorOff => Sdk.Models.FramingMode.Off,
                CameraFeatureToggle.DirectorOn => Sdk.Models.FramingMode.DirectorFramingMode,
                _ => throw new NotImplementedException($"{nameof(CameraFeatureToggle)}.{featureToggle} not supported.")
            };
        }
    }
}
