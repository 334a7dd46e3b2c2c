namespace AlreNor.Services.GameTools.Sound
{
    // What a clip is, for muting: the music or the effects.
    public enum SoundType
    {
        Music,
        FX
    }
}
