/*
 * Holds constant message key strings. The one key's value is the same as its name.
 */
namespace Tube.FeatureToggle
{
    public static class MessageKeys
    {
        public const string ChangeToolbar = "ChangeToolbar";
    }
}
