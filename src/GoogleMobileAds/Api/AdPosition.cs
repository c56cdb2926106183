namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Represents a predefined position of a banner ad on a screen.
    /// </summary>
    public enum AdPosition
    {
        /// <summary>
        /// Top is 0, the value of an unset AdPosition.
        /// </summary>
        Top,
        Bottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Center
    }
}
