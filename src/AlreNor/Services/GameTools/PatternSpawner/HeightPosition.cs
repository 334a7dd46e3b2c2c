using System;

namespace AlreNor.Services.GameTools.PatternSpawner
{
    // The heights at which a pattern can be entered or left.
    [Flags]
    public enum HeightPosition
    {
        None = 0,
        Bottom = 1,
        Middle = 2,
        Top = 4,
        All = 7
    }
}
