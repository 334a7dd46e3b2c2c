/*
 * Button handlers for trying out the sound manager. The two play handlers start a music track and
 * a drum effect and attach end callbacks that log. The other handlers pass the stored music source
 * to stop, pause, resume or change audio, or call the global mute, unmute and snapshot operations.
 */
using AlreNor.Services.GameTools.Sound;
using AlreNor.Services.GameTools.Sound.models;
using UnityEngine;

public class testSound : MonoBehaviour {

    /// <summary>
    /// These fields are static, so every testSound instance shares them. Stop, Pause, Resume and
    /// ChangeAudio act on playedMusic, which holds only the result of the most recent PlayMusic
    /// call.
    /// </summary>
    private static AlreNorAudioSource playedMusic;
    private static AlreNorAudioSource playedFx;

    public void PlayMusic()
    {
        playedMusic = SoundManagerComponent.Play("Music", null, null, "Music");
        playedMusic.OnEnd = (source) =>
        {
            Debug.Log("ONEND Music");
        };
        Debug.Log("PLAYED SOUND Music →" + playedMusic);
    }

    public void PlayFx()
    {
        playedFx = SoundManagerComponent.Play("Fx", "Drum", null, "Fx");
        playedFx.OnEnd = (source) =>
        {
            Debug.Log("ONEND FX");
        };
        Debug.Log("PLAYED SOUND →" + playedFx);
    }

    public void Stop()
    {
        SoundManagerComponent.Stop(playedMusic);
    }

    public void Pause()
    {
        SoundManagerComponent.Pause(playedMusic);
    }

    public void Resume()
    {
        SoundManagerComponent.Resume(playedMusic);
    }

    public void MuteAll()
    {
        SoundManagerComponent.MuteAll();
    }

    public void MuteMusic()
    {
        SoundManagerComponent.MuteMusic();
    }
    
    public void MuteFx()
    {
        SoundManagerComponent.MuteFX();
    }
    
    public void UnMuteAll()
    {
        SoundManagerComponent.UnMuteAll();
    }

    public void UnMuteMusic()
    {
        SoundManagerComponent.UnMuteMusic();
    }
    
    public void UnMuteFx()
    {
        SoundManagerComponent.UnMuteFX();
    }
    
    public void ChangeSnapshotToTest()
    {
        SoundManagerComponent.ChangeSnapshot("TEST", 15);
    }
    
    public void ChangeSnapshotToMute()
    {
        SoundManagerComponent.ChangeSnapshot("MUTE", 15);
    }

    public void ChangeAudio()
    {
        SoundManagerComponent.ChangeAudioOn(playedMusic, "Music", null);
    }
}
