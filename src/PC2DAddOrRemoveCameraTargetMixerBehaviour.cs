/*
 * Fires each clip's add or remove once, at the moment playback crosses that clip's start time, and
 * not for the whole length of the clip.
 */
using UnityEngine;
using UnityEngine.Playables;
using Com.LuisPedroFonseca.ProCamera2D;

public class PC2DAddOrRemoveCameraTargetMixerBehaviour : PlayableBehaviour
{
	/// <summary>
	/// Root time seen on the previous frame. It starts at zero, so a clip placed at 0 fires on the
	/// first frame whose time is above 0.
	/// </summary>
	float _currentTime;

	public override void ProcessFrame(Playable playable, FrameData info, object playerData)
	{					
		int inputCount = playable.GetInputCount ();

		Playable rootPlayable = playable.GetGraph().GetRootPlayable(0);
		float rootTime = (float)rootPlayable.GetTime();

		for(int i=0; i < inputCount; i++)
		{
			ScriptPlayable<PC2DAddOrRemoveCameraTargetBehaviour> inputPlayable = (ScriptPlayable<PC2DAddOrRemoveCameraTargetBehaviour>)playable.GetInput(i);
			PC2DAddOrRemoveCameraTargetBehaviour input = inputPlayable.GetBehaviour();

            // Only runs in play mode, so scrubbing the timeline in the editor leaves the camera
            // alone.
            if(UnityEngine.Application.isPlaying)
			if (_currentTime <= input.ClipStartTime && rootTime > input.ClipStartTime)
            {			
                if(input.action == PC2DAddOrRemoveCameraTarget.Add)
					ProCamera2D.Instance.AddCameraTarget (input.cameraTarget);
				else
					ProCamera2D.Instance.RemoveCameraTarget (input.cameraTarget);

			}
		}

		_currentTime = rootTime;

	}
}
