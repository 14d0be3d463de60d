using RalroTia.Models;
using Obrotec.Sdk.Models;
using System;

namespace RalroTia.Extensions
{
	public static class CameraFeatureToggleExtension
	{
        /// <summary>
        /// Both Off toggles map to the same FramingMode.Manual, so the mode alone cannot tell which
        /// feature was switched off; unknown toggles throw NotImplementedException.
        /// </summary>
        public static FramingMode ToFramingValue(this CameraFeatureToggle featureToggle)
        {
            return featureToggle switch
            {
                CameraFeatureToggle.GeniusFramingOff => FramingMode.Manual,
                CameraFeatureToggle.GeniusFramingOn => FramingMode.GeniusFraming,
                CameraFeatureToggle.DirectorOff => FramingMode.Manual,
                CameraFeatureToggle.DirectorOn => FramingMode.Director,
                _ => throw new NotImplementedException($"{nameof(CameraFeatureToggle)}.{featureToggle} not supported.")
            };
        }
    }
}
