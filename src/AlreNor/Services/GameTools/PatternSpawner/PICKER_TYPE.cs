/*
 * Names the kinds of pattern picker; DIFFICULTY is the only value.
 */
namespace AlreNor.Services.GameTools.PatternSpawner
{
    public enum PICKER_TYPE
    {
        DIFFICULTY
    }
}
