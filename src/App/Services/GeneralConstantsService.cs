/*
 * Returns fixed plugin settings through IGeneralConstantsService; every property yields a
 * constant, so nothing varies at run time.
 */
using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services
{
    public sealed class GeneralConstantsService : IGeneralConstantsService
    {
        /// <summary>
        /// Const because the PluginLicenseModuleId attribute on EntryPoint needs a compile-time
        /// constant argument.
        /// </summary>
        public const int PluginLicense = 61040018;
        public const string Version = "0.1.1.7";

        public int PluginLicenseModuleId => PluginLicense;
        public string IikoUserPin => "YOUR_USER_PIN";
        public string ReleaseVersion => Version;
        public string SentryDsn => "https://YOUR_SENTRY_KEY@sentry.vendor.example/YOUR_PROJECT_ID";
        public string ElkUrl => "https://logs.vendor.example";
        public string ProjectName => "iiko-waiter-select";
        public string ReleaseType => "market";
    }
}
