/*
 * Event names that providers treat specially: GameAnalytics turns the game ones into progression
 * events and the resource ones into resource events, and drops transactions.
 */
namespace AlreNor.Services.ExternalServices.Analytics
{
    public static class CommonEventName
    {
        public const string StartGame = "START_GAME";
        public const string EndGame = "END_GAME";
        public const string EarnedResources = "EARNED_RESOURCES";
        public const string SpentResources = "SPENT_RESOURCES";
        public const string InAppTransactionSucceeded = "IN_APP_TRANSACTION_SUCCEEDED";
    }
}
