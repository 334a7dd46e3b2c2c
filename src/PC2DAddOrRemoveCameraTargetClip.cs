/*
 * Asset for one clip on the camera-target track. When the graph is built, it makes a behaviour
 * playable from the template, then hands it the TimelineClip and the resolved scene transform.
 */
using System;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using UnityEngine.Serialization;

[Serializable]
public class PC2DAddOrRemoveCameraTargetClip : PlayableAsset, ITimelineClipAsset
{
	// Reference to timeline clip
	public TimelineClip ClipReference
	{
		get;
		set;
	}

	// Binds exposed references to behaviour properties
	public ExposedReference<Transform> cameraTarget;

	public PC2DAddOrRemoveCameraTargetBehaviour template = new PC2DAddOrRemoveCameraTargetBehaviour();

	public ClipCaps clipCaps
	{
		get { return ClipCaps.None; }
	}

	public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
	{
		// Create copies the template into a new behaviour, so values for this one instance go on
		// the returned behaviour, not on the template.
		var playable = ScriptPlayable<PC2DAddOrRemoveCameraTargetBehaviour>.Create (graph, template);
		var behaviour = playable.GetBehaviour ();

		behaviour.ClipReference = ClipReference;

		// The transform is stored as an exposed reference and resolved through the graph, because
		// an asset cannot hold a scene object directly.
		behaviour.cameraTarget = cameraTarget.Resolve(graph.GetResolver());

		return playable;
	}
}
