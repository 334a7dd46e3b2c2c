/*
 * Pattern controller with empty spawn and despawn hooks; its editor validation renames the end
 * object after this pattern and sets that object's Y position to 0.
 */
using DigitalRuby.Tween;
using AlreNor.Services.DevTools;
using AlreNor.Services.GameTools.PatternSpawner;
using UnityEngine;

public class PatternBehavior : PatternController
{
    #region UNITY CALLS
    protected override void AfterSpawn()
    {
    }

    protected override void BeforeDespawn()
    {
    }

    private void OnValidate()
    {
        if (EndObject)
        {
            EndObject.gameObject.name = "End_" + gameObject.name;
            EndObject.SetPositionY(0);
        }
    }
    #endregion
   
}
