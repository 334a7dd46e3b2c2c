// What AdsManager shows after a game; serialized in the displays table, so None stays first.
public enum DisplayType
{
    None,
    PopupRate,
    PopupNoAds,
    Interstitial
}
