using System.Collections.Generic;
using RSG;

namespace AlreNor.Services.GameTools.PatternSpawner
{
    // Chooses which pattern the picker spawns next from the parameters (level, score...).
    public interface ISpawnLaw
    {
        IPromise<PatternController> GetRandomPattern(IPatternPicker patternPicker, Dictionary<string, object> parameters, PatternController last = null);
    }
}
