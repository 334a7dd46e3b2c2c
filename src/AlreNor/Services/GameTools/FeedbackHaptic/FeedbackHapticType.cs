namespace AlreNor.Services.GameTools.FeedbackHaptic
{
    // The five feedback generators; from Failure on, a type is strong enough to vibrate on Android.
    public enum FeedbackHapticType
    {
        Selection,
        Success,
        Warning,
        Failure,
        ImpactMedium
    }
}
