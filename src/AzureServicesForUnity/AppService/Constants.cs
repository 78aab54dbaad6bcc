namespace AzureServicesForUnity.AppService
{
    /// <summary>
    /// Constants used in the library.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Azure mobile service version.
        /// </summary>
        public static readonly string ZumoString = "ZUMO-API-VERSION";

        /// <summary>
        /// Value sent with ZumoString on every request built by BuildAppServiceWebRequest.
        /// </summary>
        public static readonly string ZumoVersion = "2.0.0";

        /// <summary>
        /// Header carrying the user's authentication token when one is given.
        /// </summary>
        public static readonly string ZumoAuth = "X-ZUMO-AUTH";

    }
}
