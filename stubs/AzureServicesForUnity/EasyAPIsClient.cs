// Stand-in for the part of the Azure client library (AzureServicesForUnity) that is not vendored in
// src/AzureServicesForUnity: EasyAPIsClient, which calls an App Service custom API over real HTTP,
// and the HttpMethod and CallBackResult enums. Requests are built by AppServiceUtilities; Update
// hands each answer, parsed from JSON, to its callback on the game's thread.
using System;
using System.Collections.Generic;
using System.Text.Json;
using AzureServicesForUnity.Shared;
using UnityEngine;
using UnityEngine.Networking;

namespace AzureServicesForUnity.Shared
{
    public enum HttpMethod
    {
        Post,
        Get,
        Patch,
        Delete,
        Put,
    }

    public enum CallBackResult
    {
        Success,
        Failure,
        DeserializationFailure,
        NotFound,
        LocalException,
        ResourceExists,
    }
}

namespace AzureServicesForUnity.AppService
{
    public class EasyAPIsClient : MonoBehaviour
    {
        public static EasyAPIsClient Instance;

        /// <summary>
        /// The App Service address; the api name is appended to it.
        /// </summary>
        public string Url;

        /// <summary>
        /// JSON of both properties and fields, names matched without regard to case.
        /// </summary>
        private static readonly JsonSerializerOptions mJsonOptions = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };

        /// <summary>
        /// Requests sent and not yet answered; each returns true once it has called back.
        /// </summary>
        private readonly List<Func<bool>> mPendingRequests = new List<Func<bool>>();

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Calls the api with no body; the answer is a JSON array of T.
        /// </summary>
        public void CallAPISingle<T>(string iApi, HttpMethod iMethod, Action<CallbackResponse<T[]>> iOnInvokeAPICompleted)
        {
            Send(iApi, iMethod, null, iOnInvokeAPICompleted);
        }

        /// <summary>
        /// Calls the api with iInstance as the JSON body; the answer is a JSON array of T.
        /// </summary>
        public void CallAPISingle<T, P>(string iApi, HttpMethod iMethod, Action<CallbackResponse<T[]>> iOnInvokeAPICompleted, P iInstance)
        {
            Send(iApi, iMethod, JsonSerializer.Serialize(iInstance, mJsonOptions), iOnInvokeAPICompleted);
        }

        private void Send<T>(string iApi, HttpMethod iMethod, string iJson, Action<CallbackResponse<T[]>> iCallback)
        {
            UnityWebRequest tRequest = AppServiceUtilities.BuildAppServiceWebRequest(Url + iApi, iMethod.ToString().ToUpperInvariant(), iJson, null);
            tRequest.SendWebRequest();
            mPendingRequests.Add(() =>
            {
                if (!tRequest.isDone)
                {
                    return false;
                }
                iCallback(ReadResponse<T[]>(tRequest));
                return true;
            });
        }

        private static CallbackResponse<V> ReadResponse<V>(UnityWebRequest iRequest)
        {
            CallbackResponse<V> tResponse = new CallbackResponse<V>();
            if (iRequest.isNetworkError || iRequest.isHttpError)
            {
                tResponse.Status = iRequest.responseCode == 404 ? CallBackResult.NotFound : CallBackResult.Failure;
                tResponse.Exception = new Exception(iRequest.error);
                return tResponse;
            }

            try
            {
                tResponse.Result = JsonSerializer.Deserialize<V>(iRequest.downloadHandler.text, mJsonOptions);
                tResponse.Status = CallBackResult.Success;
            }
            catch (Exception e)
            {
                tResponse.Status = CallBackResult.DeserializationFailure;
                tResponse.Exception = e;
            }
            return tResponse;
        }

        private void Update()
        {
            // A callback may send a new request, so the list is walked from a copy.
            foreach (Func<bool> tRequest in mPendingRequests.ToArray())
            {
                if (tRequest())
                {
                    mPendingRequests.Remove(tRequest);
                }
            }
        }
    }
}
