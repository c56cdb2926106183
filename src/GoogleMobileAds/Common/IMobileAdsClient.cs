namespace GoogleMobileAds.Common
{
    using GoogleMobileAds.Api;

    /// <summary>
    /// Provider for unified Google Mobile Ads API.
    /// </summary>
    public interface IMobileAdsClient
    {
        // Initialize the Google Mobile Ads Unity plugin.
        void Initialize(string appId);

        // Sets the volume of the app. The volume is a value between 0 (silent), and 1 (full volume).
        void SetApplicationVolume(float volume);

        // Sets whether the app is muted.
        void SetApplicationMuted(bool muted);

        // Pauses the game when it goes into the background instead of the app.
        void SetiOSAppPauseOnBackground(bool pause);
    }
}
