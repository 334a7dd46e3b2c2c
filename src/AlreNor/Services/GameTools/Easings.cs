/*
 * Easing curves as a float extension: Interpolate maps a progress p from 0 to 1 through the chosen
 * curve.
 */
using System;

namespace AlreNor.Services.GameTools
{
    public static class Easings
    {
        public enum EasingFunctions
        {
            Linear,
            SineEaseInOut,
            CircularEaseOut,
            ElasticEaseOut
        }

        public static float Interpolate(this float p, EasingFunctions function)
        {
            switch (function)
            {
                case EasingFunctions.SineEaseInOut:
                    return 0.5f * (1 - (float) Math.Cos(p * Math.PI));
                case EasingFunctions.CircularEaseOut:
                    // Gives 0 at p = 0 and 1 at p = 1, but NaN for p below 0 or above 2.
                    return (float) Math.Sqrt((2 - p) * p);
                case EasingFunctions.ElasticEaseOut:
                    // At p = 0, sin(-6.5π) + 1 = 0; at p = 1, sin(-13π)·2^-10 + 1 = 1.
                    return (float) (Math.Sin(-13 * Math.PI / 2 * (p + 1)) * Math.Pow(2, -10 * p) + 1);
                default:
                    return p;
            }
        }
    }
}
