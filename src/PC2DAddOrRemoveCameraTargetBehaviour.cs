/*
 * Holds each clip's settings for the camera-target track: the transform to act on and whether to
 * add or remove it. The clip asset fills these fields in, and the mixer reads them each frame.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using System;
using Com.LuisPedroFonseca.ProCamera2D;

[Serializable]
public class PC2DAddOrRemoveCameraTargetBehaviour : PlayableBehaviour
{
	// Here you can add properties which are unique to each clip on the track
	// Don't forget to bind them in the PlayableAsset
	public Transform cameraTarget;
	public PC2DAddOrRemoveCameraTarget action;

	// Reference to timeline clip
	public TimelineClip ClipReference
	{
		get;
		set;
	}

	// Clip calculated properties
	public float ClipStartTime
	{
		get { return (float)ClipReference.start; }
	}

	public override void OnGraphStart(Playable playable)
	{
        // Renames the clip in the timeline to match its action. ClipReference must already have
        // been set by the track, or this throws.
        ClipReference.displayName =  action == PC2DAddOrRemoveCameraTarget.Add ? "Add Camera Target" : "Remove Camera Target";

        base.OnGraphStart(playable);
	}
}
