using System;
using UnityEngine;
using UnityEngine.Networking;
using AzureServicesForUnity.Shared;



namespace AzureServicesForUnity.AppService
{
    /// <summary>
    /// A class to perform common functions related the Azure App Services and its operations.
    /// </summary>
    public static class AppServiceUtilities
    {
        /// <summary>
        /// Build a web request for Azure mobile app backend on Windows
        /// </summary>
        /// <param name="url">The request URL.</param>
        /// <param name="method">The request Method (GET/POST etc.)</param>
        /// <param name="json">Json content body to post.</param>
        /// <param name="authenticationToken">The user's authentication token.</param>
        /// <returns>The UnityWebRequest constructed for the appservice operations. </returns>
        public static UnityWebRequest BuildAppServiceWebRequest(string url, string method, string json, string authenticationToken)
        {
            // Every request asks for and sends JSON and carries the API version header the mobile
            // app backend expects.
            var request = new UnityWebRequest(url, method);

            request.SetRequestHeader(Globals.Accept, Globals.ApplicationJson);
            request.SetRequestHeader(Globals.Content_Type, Globals.ApplicationJson);
            request.SetRequestHeader(Constants.ZumoString, Constants.ZumoVersion);

            // The auth header is added only for a non-empty token and is trimmed of surrounding
            // whitespace.
            if(!string.IsNullOrEmpty(authenticationToken))
            {
                request.SetRequestHeader(Constants.ZumoAuth, authenticationToken.Trim());
            }

            // A buffer handler is always attached so the response body can be read.
            request.downloadHandler = new DownloadHandlerBuffer();

            // A body is attached only for non-empty JSON, as UTF-8 bytes. Requests without JSON
            // have no upload handler.
            if (!String.IsNullOrEmpty(json))
            {
                var payload = System.Text.Encoding.UTF8.GetBytes(json);
                var uploader = new UploadHandlerRaw(payload);
                uploader.contentType = Globals.ApplicationJson;
                request.uploadHandler = uploader;
            }

            return request;
        }
    }
}
