namespace Tube.FeatureToggle
{
    /// <summary>
    /// The edition this build is: the free one, which shows ads.
    /// </summary>
    public static class FeatureToggle
    {
        public static bool TubeMateFree { get; } = true;
        public static bool TubeMatePro { get; } = false;
    }
}
