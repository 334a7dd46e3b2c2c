using UnityEngine;

namespace AlreNor.Tools
{
	public static class DeviceDetector
	{
		public enum DEVICE_TYPE
		{
			PHONE,
			TABLET
		}

		private const float TabletMinDiagonalInches = 7f;
		// 4:3 and 16:10 screens are tablets, 16:9 and longer are phones.
		private const float TabletMaxAspectRatio = 1.65f;

		// By the screen diagonal in inches; when the dpi is unknown (0), by the screen's shape.
		public static DEVICE_TYPE GetDeviceType()
		{
			float width = Screen.width;
			float height = Screen.height;
			if (Screen.dpi > 0f)
			{
				float diagonal = Mathf.Sqrt(width * width + height * height) / Screen.dpi;
				return diagonal >= TabletMinDiagonalInches ? DEVICE_TYPE.TABLET : DEVICE_TYPE.PHONE;
			}
			float aspectRatio = Mathf.Max(width, height) / Mathf.Min(width, height);
			return aspectRatio < TabletMaxAspectRatio ? DEVICE_TYPE.TABLET : DEVICE_TYPE.PHONE;
		}
	}
}
