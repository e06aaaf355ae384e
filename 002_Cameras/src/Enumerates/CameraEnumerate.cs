/*
 * Builds camera objects for configured sensors by asking each selected vendor's enumerator for
 * connected devices, then keeping only devices whose serial number appears in the given
 * configuration entries. Vendor selection comes from the entries' sensor types, and the class used
 * for each device comes from the type its enumerator reported. Output order follows the enum order
 * of vendors, then each enumerator's own order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cameras.Enumerates
{
	public sealed class CameraEnumerate
	{
		/// <summary>
		/// Returns an empty list when no discovered device matches an entry; a vendor whose
		/// enumeration throws contributes nothing, and the other vendors are still queried.
		/// </summary>
		public static List<Camera> GetCameras(params BrireToInf[] infs)
		{
			// Distinct keeps a vendor from being enumerated twice when several entries share a
			// sensor type.
			var _sensorTypes = infs.Select(i => i.SensorType).Distinct().ToList() ?? new List<EnumSensorType>();

			var _cameraInfos = new List<ICameraInfo>();

			// An empty argument list, or any entry typed None, widens the search to every enum
			// value. For example, entries typed CamH and None query all vendors, not just CamH.
			if ((_sensorTypes.Count == 0) || _sensorTypes.Contains(EnumSensorType.None))
			{
				foreach (var value in Enum.GetValues(typeof(EnumSensorType)))
				{
					if (!_sensorTypes.Contains((EnumSensorType)value))
						_sensorTypes.Add((EnumSensorType)value);
				}
			}

			// Ordering by the enum's numeric value makes vendor order stable regardless of entry
			// order; None has no case here and is skipped.
			foreach (var _sensorType in _sensorTypes.OrderBy(i => i))
			{
				switch (_sensorType)
				{
					case EnumSensorType.CamB:
						// Any exception from this vendor is swallowed, so its cameras are silently
						// absent.
						try
						{
							var _enumerate = new Cameras.Basler.BaslerEnumerate();
							_cameraInfos.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;

					case EnumSensorType.CamH:
						try
						{
							var _enumerate = new Cameras.Hikrobot.HikrobotEnumerate();
							_cameraInfos.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;

					case EnumSensorType.CamT:
						try
						{
							var _enumerate = new Cameras.Toupcam.ToupcamEnumerate();
							_cameraInfos.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;

					case EnumSensorType.CamTCL:
						try
						{
							var _enumerate = new Cameras.ToupcamCameraLink.ToupcamCameraLinkEnumerate();
							_cameraInfos.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;

					case EnumSensorType.CamHam:
						try
						{
							var _enumerate = new Cameras.Hamamatsu.HamamatsuEnumerate();
							_cameraInfos.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;

					case EnumSensorType.CamMV:
						try
						{
							var _enumerate = new Cameras.MindVision.MindVisionEnumerate();
							_cameraInfos.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;

					case EnumSensorType.CamTH:
						try
						{
							var _enumerate = new Cameras.Zenlano.ZenlanoEnumerate();
							_cameraInfos.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;

					case EnumSensorType.CamTHCL:
						try
						{
							var _enumerate = new Cameras.ZenlanoCameraLink.ZenlanoCameraLinkEnumerate();
							_cameraInfos.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;

					case EnumSensorType.CamR:
						try
						{
							var _enumerate = new Cameras.Ruichuang.RuichuangEnumerate();
							_cameraInfos.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;

					case EnumSensorType.CamTG:
						try
						{
							var _enumerate = new Cameras.ThermoGroup.ThermoGroupEnumerate();
							_cameraInfos.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;
				}
			}

			var _cameras = new List<Camera>();

			foreach (var _cameraInfo in _cameraInfos)
			{
				// Matching is by serial number only, so an entry typed None or another vendor
				// still binds. With duplicate serials, the first entry wins. Devices without a
				// matching entry are dropped.
				var _inf = infs.FirstOrDefault(i => i.SensorSN == _cameraInfo.SensorSN);
				if (_inf != null)
				{
					// The camera class follows the discovered device's type, not the matched
					// entry's.
					switch (_cameraInfo.SensorType)
					{
						case EnumSensorType.CamB:
							_cameras.Add(new Cameras.Basler.BaslerCamera(_cameraInfo, _inf));
							continue;

						case EnumSensorType.CamH:
							_cameras.Add(new Cameras.Hikrobot.HikrobotCamera(_cameraInfo, _inf));
							continue;

						case EnumSensorType.CamT:
							_cameras.Add(new Cameras.Toupcam.ToupcamCamera(_cameraInfo, _inf));
							continue;

						case EnumSensorType.CamTCL:
							_cameras.Add(new Cameras.ToupcamCameraLink.ToupcamCameraLinkCamera(_cameraInfo, _inf));
							continue;

						case EnumSensorType.CamHam:
							_cameras.Add(new Cameras.Hamamatsu.HamamatsuCamera(_cameraInfo, _inf));
							continue;

						case EnumSensorType.CamMV:
							_cameras.Add(new Cameras.MindVision.MindVisionCamera(_cameraInfo, _inf));
							continue;

						case EnumSensorType.CamTH:
							_cameras.Add(new Cameras.Zenlano.ZenlanoCamera(_cameraInfo, _inf));
							continue;

						case EnumSensorType.CamTHCL:
							_cameras.Add(new Cameras.ZenlanoCameraLink.ZenlanoCameraLinkCamera(_cameraInfo, _inf));
							continue;

						case EnumSensorType.CamR:
							_cameras.Add(new Cameras.Ruichuang.RuichuangCamera(_cameraInfo, _inf));
							continue;

						case EnumSensorType.CamTG:
							_cameras.Add(new Cameras.ThermoGroup.ThermoGroupCamera(_cameraInfo, _inf));
							continue;

						// Devices reporting a type with no case here are skipped.
						default:
							continue;
					}
				}
			}

			return _cameras;
		}
	}
}
