// Stand-in for the ProCamera2D camera package (Com.LuisPedroFonseca.ProCamera2D): a small replacement that follows its
// targets each LateUpdate inside numeric boundaries, keeps forward-focus values and plays cinematics. Not the real package.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
	public class CameraTarget
	{
		public Transform TargetTransform;
		public float TargetInfluenceH = 1f;
		public float TargetInfluenceV = 1f;
		public Vector2 TargetOffset;
	}

	public class ProCamera2D : MonoBehaviour
	{
		public static ProCamera2D Instance { get; private set; }

		public List<CameraTarget> CameraTargets = new List<CameraTarget>();

		void Awake()
		{
			Instance = this;
		}

		/// <summary>
		/// duration is ignored, so the target pulls with full influence from the next LateUpdate,
		/// where ProCamera2D raises its influence over that many seconds.
		/// </summary>
		public CameraTarget AddCameraTarget(Transform targetTransform, float targetInfluenceH = 1f, float targetInfluenceV = 1f, float duration = 0f, Vector2 targetOffset = default(Vector2))
		{
			CameraTarget target = new CameraTarget { TargetTransform = targetTransform, TargetInfluenceH = targetInfluenceH, TargetInfluenceV = targetInfluenceV, TargetOffset = targetOffset };
			CameraTargets.Add(target);
			return target;
		}

		public void RemoveCameraTarget(Transform targetTransform)
		{
			CameraTargets.RemoveAll(t => t.TargetTransform == targetTransform);
		}

		public void RemoveAllCameraTargets()
		{
			CameraTargets.Clear();
		}

		public void MoveCameraInstantlyToPosition(Vector2 cameraPos)
		{
			transform.position = new Vector3(cameraPos.x, cameraPos.y, transform.position.z);
		}

		// The influence-weighted mean of the live targets, plus the forward focus, kept inside the boundaries.
		void LateUpdate()
		{
			CameraTargets.RemoveAll(t => t.TargetTransform == null);
			ProCamera2DCinematics cinematics = GetComponent<ProCamera2DCinematics>();
			if (CameraTargets.Count == 0 || (cinematics != null && cinematics.IsPlaying))
				return;
			float x = 0, y = 0, weightH = 0, weightV = 0;
			foreach (CameraTarget t in CameraTargets)
			{
				Vector3 p = t.TargetTransform.position;
				x += (p.x + t.TargetOffset.x) * t.TargetInfluenceH;
				y += (p.y + t.TargetOffset.y) * t.TargetInfluenceV;
				weightH += t.TargetInfluenceH;
				weightV += t.TargetInfluenceV;
			}
			Vector3 position = transform.position;
			if (weightH > 0)
				position.x = x / weightH;
			if (weightV > 0)
				position.y = y / weightV;
			ProCamera2DForwardFocus focus = GetComponent<ProCamera2DForwardFocus>();
			Camera cam = GetComponent<Camera>();
			float halfHeight = cam != null ? cam.orthographicSize : 5f;
			float halfWidth = halfHeight * (cam != null ? cam.aspect : 1f);
			if (focus != null && focus.enabled)
				position.x += halfWidth * focus.RightFocus;
			ProCamera2DNumericBoundaries bounds = GetComponent<ProCamera2DNumericBoundaries>();
			if (bounds != null && bounds.enabled)
			{
				if (bounds.UseLeftBoundary) position.x = Mathf.Max(position.x, bounds.LeftBoundary + halfWidth);
				if (bounds.UseRightBoundary) position.x = Mathf.Min(position.x, bounds.RightBoundary - halfWidth);
				if (bounds.UseBottomBoundary) position.y = Mathf.Max(position.y, bounds.BottomBoundary + halfHeight);
				if (bounds.UseTopBoundary) position.y = Mathf.Min(position.y, bounds.TopBoundary - halfHeight);
			}
			// Set outright each frame, where ProCamera2D eases toward this point by its follow
			// smoothness.
			transform.position = position;
		}
	}

	public class ProCamera2DNumericBoundaries : MonoBehaviour
	{
		public bool UseLeftBoundary = true;
		public bool UseRightBoundary = true;
		public bool UseTopBoundary = true;
		public bool UseBottomBoundary = true;
		public float LeftBoundary = -10f;
		public float RightBoundary = 10f;
		public float TopBoundary = 10f;
		public float BottomBoundary = -10f;
	}

	// The share of half the view the camera looks ahead; only the values are kept.
	public class ProCamera2DForwardFocus : MonoBehaviour
	{
		public float LeftFocus = .25f;
		public float RightFocus = .25f;
		public float TransitionSmoothness = .5f;
	}

	public enum EaseType
	{
		EaseInOut,
		EaseOut,
		EaseIn,
		Linear
	}

	public class CinematicTarget
	{
		public Transform TargetTransform;
		public float EaseInDuration = 1f;
		public float HoldDuration = 1f;
		public EaseType EaseType = EaseType.EaseOut;
	}

	// Moves the camera onto each target in turn (at once: no easing) and holds it there, then gives it back to the targets.
	public class ProCamera2DCinematics : MonoBehaviour
	{
		public List<CinematicTarget> CinematicTargets = new List<CinematicTarget>();

		public bool IsPlaying { get; private set; }

		public void Play()
		{
			if (!IsPlaying)
				StartCoroutine(PlayTargets());
		}

		IEnumerator PlayTargets()
		{
			IsPlaying = true;
			foreach (CinematicTarget target in CinematicTargets)
			{
				if (target.TargetTransform == null)
					continue;
				yield return new WaitForSeconds(target.EaseInDuration);
				GetComponent<ProCamera2D>().MoveCameraInstantlyToPosition(target.TargetTransform.position);
				yield return new WaitForSeconds(target.HoldDuration);
			}
			IsPlaying = false;
		}
	}
}
