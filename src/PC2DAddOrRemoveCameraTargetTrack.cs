/*
 * Track that holds add/remove camera-target clips. Before making its mixer, it gives each clip
 * asset its TimelineClip, so the behaviours can read start times and set display names.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using UnityEngine.Rendering;

[TrackColor(1f, 0f, 0.3403339f)]
[TrackClipType(typeof(PC2DAddOrRemoveCameraTargetClip))]
public class PC2DAddOrRemoveCameraTargetTrack : TrackAsset
{
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        foreach (var tlClip in GetClips())
        {
            var clip = tlClip.asset as PC2DAddOrRemoveCameraTargetClip;
            if (clip != null)
            {
                clip.ClipReference = tlClip;
            }
        }
        // The mixer gets one input per clip, and the mixer reads those inputs in order.
        return ScriptPlayable<PC2DAddOrRemoveCameraTargetMixerBehaviour>.Create(graph, inputCount);
    }
}
