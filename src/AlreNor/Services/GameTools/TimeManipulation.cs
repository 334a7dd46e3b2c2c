using UnityEngine;

namespace AlreNor.Services.GameTools
{
    /// <summary>
    /// A useful tool to set the timeScale to any value.
    /// It will also set fixedDeltaTime accordingly.
    /// </summary>
    public static class TimeManipulation
    {
        /// <summary>
        /// Set the timeScale to any give value. 
        /// If 0, time will be paused.
        /// </summary>
        /// <param name="timeScale"></param>
        public static void SetTimeScale(float timeScale)
        {
            Time.timeScale = timeScale;
            Time.fixedDeltaTime = 0.02f * timeScale; // default fixed delta
        }
    }
}
