namespace AlreNor.Services.GameTools.PatternSpawner
{
    // RANDOM_PROBA: the score law (firstLaw); LEVEL: the stage law (secondLaw).
    public enum LAW_TYPE
    {
        RANDOM_PROBA,
        LEVEL
    }
}
