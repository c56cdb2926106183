namespace GoogleMobileAds.Api
{
  /// <summary>
  /// Common types for native ads.
  /// </summary>
  public enum NativeAdType
  {
    /// <summary>
    /// Only member, so it is also the default value.
    /// </summary>
    CustomTemplate
  }
}
