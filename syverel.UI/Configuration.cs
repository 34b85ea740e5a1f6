using syverel.UI.Model.Repository;

namespace syverel.UI
{
    /// <summary>
    /// The app's settings, kept in the Repository so that they survive a restart.
    /// </summary>
    public static class Configuration
    {
        const string DefaultThresholdGreen = "20";
        const string DefaultThresholdRed = "40";

        public static string LoggedInUser
        {
            get => Repository.GetSetting(nameof(LoggedInUser));
            set => Repository.SetSetting(nameof(LoggedInUser), value);
        }

        public static string AuthenticationToken
        {
            get => Repository.GetSetting(nameof(AuthenticationToken));
            set => Repository.SetSetting(nameof(AuthenticationToken), value);
        }

        public static string ThresholdGreen
        {
            get => Repository.GetSetting(nameof(ThresholdGreen)) ?? DefaultThresholdGreen;
            set => Repository.SetSetting(nameof(ThresholdGreen), value);
        }

        public static string ThresholdRed
        {
            get => Repository.GetSetting(nameof(ThresholdRed)) ?? DefaultThresholdRed;
            set => Repository.SetSetting(nameof(ThresholdRed), value);
        }

        /// <summary>"1" once the pairing hint has been shown.</summary>
        public static string Overlay_PairProbe
        {
            get => Repository.GetSetting(nameof(Overlay_PairProbe));
            set => Repository.SetSetting(nameof(Overlay_PairProbe), value);
        }

        /// <summary>"1" once the start-testing hint has been shown.</summary>
        public static string Overlay_StartTesting
        {
            get => Repository.GetSetting(nameof(Overlay_StartTesting));
            set => Repository.SetSetting(nameof(Overlay_StartTesting), value);
        }

        /// <summary>
        /// Forgets the user, the token and the hint flags, and restores the default thresholds.
        /// </summary>
        public static void ResetSettingsToDefaults()
        {
            Repository.ClearSettings();
        }
    }
}
