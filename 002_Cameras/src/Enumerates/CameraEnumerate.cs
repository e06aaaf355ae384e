using System;
using System.Collections.Generic;
using System.Linq;

namespace Cameras.Enumerates
{
	public sealed class CameraEnumerate
	{
		/// <summary>
		/// Returns one camera per detected device whose serial number is configured. The list is
		/// empty when nothing matches. Passing no arguments searches every sensor type.
		/// </summary>
		public static List<Camera> GetCameras(params BrireToInf[] infs)
		{
			// A null array throws here. A configuration listed more than once contributes its type
			// only once.
			var _cameras1 = infs.Select(i => i.SensorType).Distinct().ToList() ?? new List<EnumSensorType>();

			var _cameras2 = new List<ICameraInfo>();

			// An empty configuration, or one that lists None, means every sensor type is searched.
			// None itself has no case below, so it adds no cameras.
			if ((_cameras1.Count == 0) || _cameras1.Contains(EnumSensorType.None))
			{
				foreach (var value in Enum.GetValues(typeof(EnumSensorType)))
				{
					if (!_cameras1.Contains((EnumSensorType)value))
						_cameras1.Add((EnumSensorType)value);
				}
			}

			// Sorting by enum value fixes the order of the returned list, whatever order the
			// configurations came in.
			foreach (var _sensorType in _cameras1.OrderBy(i => i))
			{
				switch (_sensorType)
				{
					case EnumSensorType.CamB:
						try
						{
							// A vendor driver that is missing or throws gives no cameras for that
							// vendor, and the other vendors are still searched.
							var _enumerate = new Cameras.Basler.BaslerEnumerate();
							_cameras2.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;

					case EnumSensorType.CamH:
						try
						{
							var _enumerate = new Cameras.Hikrobot.HikrobotEnumerate();
							_cameras2.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;

					case EnumSensorType.CamT:
						try
						{
							var _enumerate = new Cameras.Toupcam.ToupcamEnumerate();
							_cameras2.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;

					case EnumSensorType.CamTCL:
						try
						{
							var _enumerate = new Cameras.ToupcamCameraLink.ToupcamCameraLinkEnumerate();
							_cameras2.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;

					case EnumSensorType.CamHam:
						try
						{
							var _enumerate = new Cameras.Hamamatsu.HamamatsuEnumerate();
							_cameras2.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;

					case EnumSensorType.CamMV:
						try
						{
							var _enumerate = new Cameras.MindVision.MindVisionEnumerate();
							_cameras2.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;

					case EnumSensorType.CamTH:
						try
						{
							var _enumerate = new Cameras.Zenlano.ZenlanoEnumerate();
							_cameras2.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;

					case EnumSensorType.CamTHCL:
						try
						{
							var _enumerate = new Cameras.ZenlanoCameraLink.ZenlanoCameraLinkEnumerate();
							_cameras2.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;

					case EnumSensorType.CamR:
						try
						{
							var _enumerate = new Cameras.Ruichuang.RuichuangEnumerate();
							_cameras2.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;

					case EnumSensorType.CamTG:
						try
						{
							var _enumerate = new Cameras.ThermoGroup.ThermoGroupEnumerate();
							_cameras2.AddRange(_enumerate.GetCameras());
						}
						catch
						{
						}
						break;
				}
			}

			var _multiHead = new List<Camera>();

			foreach (var _cameraInfo in _cameras2)
			{
				// Cameras whose serial number matches no configuration are dropped. If two
				// configurations share a serial number, only the first one is used.
				var _dcfInf = infs.FirstOrDefault(i => i.SensorSN == _cameraInfo.SensorSN);
				if (_dcfInf != null)
				{
					// The camera class is chosen by the type the driver reported, not by the
					// configured type.
					switch (_cameraInfo.SensorType)
					{
						case EnumSensorType.CamB:
							_multiHead.Add(new Cameras.Basler.BaslerCamera(_cameraInfo, _dcfInf));
							continue;

						case EnumSensorType.CamH:
							_multiHead.Add(new Cameras.Hikrobot.HikrobotCamera(_cameraInfo, _dcfInf));
							continue;

						case EnumSensorType.CamT:
							_multiHead.Add(new Cameras.Toupcam.ToupcamCamera(_cameraInfo, _dcfInf));
							continue;

						case EnumSensorType.CamTCL:
							_multiHead.Add(new Cameras.ToupcamCameraLink.ToupcamCameraLinkCamera(_cameraInfo, _dcfInf));
							continue;

						case EnumSensorType.CamHam:
							_multiHead.Add(new Cameras.Hamamatsu.HamamatsuCamera(_cameraInfo, _dcfInf));
							continue;

						case EnumSensorType.CamMV:
							_multiHead.Add(new Cameras.MindVision.MindVisionCamera(_cameraInfo, _dcfInf));
							continue;

						case EnumSensorType.CamTH:
							_multiHead.Add(new Cameras.Zenlano.ZenlanoCamera(_cameraInfo, _dcfInf));
							continue;

						case EnumSensorType.CamTHCL:
							_multiHead.Add(new Cameras.ZenlanoCameraLink.ZenlanoCameraLinkCamera(_cameraInfo, _dcfInf));
							continue;

						case EnumSensorType.CamR:
							_multiHead.Add(new Cameras.Ruichuang.RuichuangCamera(_cameraInfo, _dcfInf));
							continue;

						case EnumSensorType.CamTG:
							_multiHead.Add(new Cameras.ThermoGroup.ThermoGroupCamera(_cameraInfo, _dcfInf));
							continue;

						// A reported type with no camera class here is skipped.
						default:
							continue;
					}
				}
			}

			return _multiHead;
		}
	}
}
