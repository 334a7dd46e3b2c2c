/*
 * Value helpers: coroutine-driven tweens of int, float, Vector2 and Vector3 values, 2D angle and
 * rotation math, random offsets, and conversions among hex strings, byte arrays, textures and
 * sprites. Each tween reports its eased value through a callback once per frame, then calls it
 * exactly with the target, then calls the optional finish callback.
 */
using UnityEngine;
using System.Collections;
using AlreNor.Services.GameTools;
using static AlreNor.Services.GameTools.Easings;
using AlreNor.Tools.Unity;

namespace AlreNor.Tools.Extensions
{
	public static class ValueExtension
	{
        static Vector2 centeredPivot = new Vector2(0.5f, 0.5f);

        public static void IncrementTo(this int start, int target, float duration, System.Action<int> stepAction, System.Action finishAction = null, EasingFunctions easing = EasingFunctions.Linear) {
			MainThreadExecutor.instance.StartCoroutine(IntSubCountTo(start, target, duration, stepAction, finishAction, easing));
        }

		private static IEnumerator IntSubCountTo(int start, int target, float duration, System.Action<int> stepAction, System.Action finishAction = null, EasingFunctions easing = EasingFunctions.Linear) {
			float diff = target - start;
			float initialValue = start;
			// realtimeSinceStartup is used, so the tween ignores Time.timeScale and keeps running
			// while the game is paused.
			var lastTime = Time.realtimeSinceStartup;
			float timer = 0;
			
			while (timer < duration) {
				float progress = timer/duration;
				progress = Easings.Interpolate(progress, easing);

				// Example, linear easing from 0 to 100 over 2 s: at timer 0.5 progress is 0.25 and
				// the step gets 25; the int cast truncates toward zero.
				start = (int)(initialValue + progress * diff);
				
				stepAction.Invoke(start);

				yield return null;
				timer += Time.realtimeSinceStartup - lastTime;
				lastTime = Time.realtimeSinceStartup;
			}

			// The loop stops on elapsed time, so its last step is rarely the target itself; this
			// call lands on it. A duration of 0 or less skips the loop, leaving only this call.
			stepAction.Invoke(target);

			if (finishAction != null) finishAction.Invoke();
		}

		public static void IncrementTo(this float start, float target, float duration, System.Action<float> stepAction, System.Action finishAction = null, EasingFunctions easing = EasingFunctions.Linear) {
			MainThreadExecutor.instance.StartCoroutine(FloatSubCountTo(start, target, duration, stepAction, finishAction, easing));
		}

		private static IEnumerator FloatSubCountTo(float start, float target, float duration, System.Action<float> stepAction, System.Action finishAction = null, EasingFunctions easing = EasingFunctions.Linear) {
			float diff = target - start;
			float initialValue = start;
			var lastTime = Time.realtimeSinceStartup;
			float timer = 0;
			
			while (timer < duration) {
				float progress = timer/duration;
				progress = Easings.Interpolate(progress, easing);

				start = (initialValue + progress * diff);
				
				stepAction.Invoke(start);

				yield return null;
				timer += Time.realtimeSinceStartup - lastTime;
				lastTime = Time.realtimeSinceStartup;
			}

			stepAction.Invoke(target);

			if (finishAction != null) finishAction.Invoke();
		}

		public static void IncrementTo(this Vector2 start, Vector2 target, float duration, System.Action<Vector2> stepAction, System.Action finishAction = null, EasingFunctions easing = EasingFunctions.Linear) {
			Vector2 diff = target - start;
			// Tweens a 0-to-1 factor with the float version and scales diff by it, so easing and
			// timing match the scalar tweens.
			IncrementTo(0f, 1f, duration, (val) => {
				stepAction.Invoke(start + diff * val);
			}, finishAction, easing);
		}

        public static void IncrementTo(this Vector3 start, Vector3 target, float duration, System.Action<Vector3> stepAction, System.Action finishAction = null, EasingFunctions easing = EasingFunctions.Linear) {
			Vector3 diff = target - start;
			IncrementTo(0f, 1f, duration, (val) => {
				stepAction.Invoke(start + diff * val);
			}, finishAction, easing);
		}

        public static Vector2 DegreeToVector2(this float degree) {
			return (degree * Mathf.Deg2Rad).RadianToVector2();
		}

        public static Vector2 RadianToVector2(this float radian) {
            return new Vector2(Mathf.Cos(radian), Mathf.Sin(radian));
		}
        
		public static bool AlmostEqual(this float a, float b, float epsilon) {
			return System.Math.Abs(a - b) < epsilon;
		}

        /// <summary>
        /// Counterclockwise 2D rotation: (1, 0) turned by 90 degrees gives about (0, 1).
        /// </summary>
        public static Vector2 Rotate(this Vector2 v, float degrees) {
            float sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
            float cos = Mathf.Cos(degrees * Mathf.Deg2Rad);
			
            float tx = v.x;
            float ty = v.y;
            v.x = (cos * tx) - (sin * ty);
            v.y = (sin * tx) + (cos * ty);
            return v;
        }
        
        public static Vector2 Random(this Vector2 v, float range) {
            return Random(v, range, range);
        }
		
        /// <summary>
        /// The incoming components are discarded and replaced with fresh values in [-range, range];
        /// negative ranges are mirrored first.
        /// </summary>
        public static Vector2 Random(this Vector2 v, float rangeX, float rangeY) {
            if (rangeX < 0) rangeX = -rangeX;
			if (rangeY < 0) rangeY = -rangeY;
			
			v.x = UnityEngine.Random.Range(-rangeX, rangeX);
			v.y = UnityEngine.Random.Range(-rangeY, rangeY);
			
			return v;
		}
		
		public static System.Array GetEnumValues(this System.Enum value) {
			return System.Enum.GetValues(value.GetType());
		}

		/*
		 * STRING VALUE EXTENSIONS
		 */

		public static byte[] ToByteArray(this string str) {
			// Parses hyphen-separated hex pairs, e.g. "0A-FF" becomes {10, 255}; a part that is
			// not valid hex makes Convert.ToByte throw.
			string[] chars = str.Split('-');
			byte[] chs = new byte[chars.Length];
			for (int i = 0; i < chars.Length; i++) chs[i] = System.Convert.ToByte(chars[i], 16);
			return chs;
		}
		
		
		/*
		 * BYTE[] VALUE EXTENSIONS
		 */

		public static byte[] GetBytes(this Texture2D texture) {
			return texture.EncodeToPNG();
		}

		public static Texture2D ToTexture2D(this byte[] array, int width, int height) {
			Texture2D tex = new Texture2D(width, height);
			// LoadImage resizes the texture to the encoded image, so width and height only set the
			// starting size; its bool result is not checked.
			tex.LoadImage(array);
			return tex;
		}

        public static Sprite ToSprite(this byte[] array, int width, int height) {
            var tex = ToTexture2D(array, width, height);
			// The sprite rectangle uses the given width and height with a centered pivot, so they
			// should match the decoded image's size.
			return Sprite.Create(tex, new Rect(0, 0, width, height), centeredPivot);
		}

    }
}
