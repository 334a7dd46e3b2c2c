/*
 * Sends consent popup events to AnalyticsCenter: one when the popup is shown, and one with the
 * chosen status.
 */
namespace AlreNor.Services.ExternalServices.Analytics
{
    public static class GDPREvents
    {
        public enum CONSENT_TYPE
        {
            ACCEPTED,
            DENIED,
            UNKNOWN
        }

        public static void SendGDPRPopupShowEvent(bool isCustom)
        {
            // Produces "GDPR custom popup:show" or "GDPR popup:show".
            string key = string.Format("GDPR {0}popup:show", isCustom ? "custom " : string.Empty);
            AnalyticsCenter.SendEvent(key);
        }

        public static void SendGDPRStatusChangedEvent(CONSENT_TYPE type)
        {
            // The enum name is used as written, for example "GDPR popup:DENIED".
            AnalyticsCenter.SendEvent(string.Format("GDPR popup:{0}", type));
        }
    }
}
