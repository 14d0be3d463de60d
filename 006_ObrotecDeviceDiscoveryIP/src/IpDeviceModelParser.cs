using Obrotec.Device.Discovery.IP.Models;
using System;
using System.Collections.Immutable;
using System.Linq;

namespace Obrotec.Device.Discovery.IP
{
	internal static class IpDeviceModelParser
	{
		/// <summary>
		/// ImmutableHashSet has no defined order, so if two patterns could match the same name,
		/// FirstOrDefault may return either. Entries with an Unknown model still mark the maker
		/// as Obrotec.
		/// </summary>
		public static readonly IImmutableSet<IpDeviceModelInfo> OBROTEC_FALCON_MODELS = ImmutableHashSet.Create(
			new IpDeviceModelInfo(Device.Model.Manufacturer.Obrotec, Device.Model.DeviceModel.Unknown, Device.Model.DeviceConstant.Obrotec.ModelNameRegEx.FalconXL),
			new IpDeviceModelInfo(Device.Model.Manufacturer.Obrotec, Device.Model.DeviceModel.Unknown, Device.Model.DeviceConstant.Obrotec.ModelNameRegEx.FalconLite),
			new IpDeviceModelInfo(Device.Model.Manufacturer.Obrotec, Device.Model.DeviceModel.C1, Device.Model.DeviceConstant.Obrotec.ModelNameRegEx.C1),
			new IpDeviceModelInfo(Device.Model.Manufacturer.Obrotec, Device.Model.DeviceModel.L1, Device.Model.DeviceConstant.Obrotec.ModelNameRegEx.L1),
			new IpDeviceModelInfo(Device.Model.Manufacturer.Obrotec, Device.Model.DeviceModel.S1, Device.Model.DeviceConstant.Obrotec.ModelNameRegEx.S1),
			new IpDeviceModelInfo(Device.Model.Manufacturer.Obrotec, Device.Model.DeviceModel.Unknown, Device.Model.DeviceConstant.Obrotec.ModelNameRegEx.FlierXL),
			new IpDeviceModelInfo(Device.Model.Manufacturer.Obrotec, Device.Model.DeviceModel.Unknown, Device.Model.DeviceConstant.Obrotec.ModelNameRegEx.FlierLite)
		);

		public static IpDeviceModelInfo FromFalconModelName(string modelName, CameraMode cameraMode = CameraMode.Normal)
		{
			// A null name is treated as empty. If nothing matches, the result has an Unknown
			// maker and model, and the pattern "\b\B" can never match anything.
			return ConvertToCrewBasedOnCameraMode(OBROTEC_FALCON_MODELS.FirstOrDefault(m => m.Pattern.IsMatch((modelName ?? string.Empty).Trim()))
				?? new IpDeviceModelInfo(Device.Model.Manufacturer.Unknown, Device.Model.DeviceModel.Unknown, "\\b\\B"), cameraMode);
		}

		private static IpDeviceModelInfo ConvertToCrewBasedOnCameraMode(IpDeviceModelInfo info, CameraMode cameraMode)
		{
			// CrewSecondary always throws, even for a name that matched no pattern.
			if (cameraMode == CameraMode.CrewSecondary)
			{
				throw new ArgumentOutOfRangeException(nameof(cameraMode), $"Camera mode {cameraMode} not supported");
			}
			// Only L1 in CrewPrimary mode becomes Crew. Every other model is returned
			// unchanged in that mode.
			if (info is {Model: Device.Model.DeviceModel.L1} && cameraMode == CameraMode.CrewPrimary)
			{
				return new IpDeviceModelInfo(info.Manufacturer, Device.Model.DeviceModel.Crew, "\\b\\B");
			}
			return info;
		}
	}
}
