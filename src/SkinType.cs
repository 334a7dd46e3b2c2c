// How a skin is unlocked: by the levels achievement, or by watching rewarded ads.
public enum SkinType
{
    Levels,
    Rewarded
}
