using UnityEngine;

namespace AzureServicesForUnity.Shared
{
    /// <summary>
    /// A class to contain some global values and strings that don't relate to a specific subclass
    /// </summary>
    public class Globals
    {
        /// <summary>
        /// Global DEBUG flag which will control all debug messages.
        /// </summary>
        public static bool DebugFlag { get; set; }

        /// <summary>
        /// Header names and media type used when building App Service requests.
        /// </summary>
        public static readonly string Accept = "Accept";
        public static readonly string Content_Type = "Content-Type";
        public static readonly string ApplicationJson = "application/json";
        public static readonly string ErrorOccurred = "Error occurred";
        /// <summary>
        /// Version string of this library.
        /// </summary>
        public static readonly string LibraryVersion = "0.0.12";
    }
}
