using System.Collections.Generic;
using RSG;

namespace AlreNor.Services.GameTools.PatternSpawner
{
    // Picks a pattern prefab and spawns its clone: at random (given the last one, to chain them) or a given one.
    public interface IPatternPicker
    {
        IPromise<PatternController> GetRandomPattern(Dictionary<string, object> parameters, PatternController last = null);
        IPromise<PatternController> GetSpecificPattern(Dictionary<string, object> parameters);
    }
}
