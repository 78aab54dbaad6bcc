/*
 * Runs the client for the live event server: it fetches the active event once the network is
 * verified, keeps it in the player profile, and sends the player's accumulated contribution.
 * NetworkController.Update drives Update, which sends only the first event request; later
 * refreshes come from UpdateEventState, which profile changes also trigger. Each request sets
 * mPendingCallback, and its response callback clears it. While the flag is set, Update,
 * MakeContribution and UpdateEventState all do nothing, so at most one request is outstanding.
 * Accepted contributions are moved from the profile's pending total into the player's and the
 * event's totals.
 */
using System;
using AzureServicesForUnity.AppService;
using AzureServicesForUnity.Shared;
using Network.Api.Data;
using UnityEngine;

namespace Assets.Scripts.Network
{
    public class EventServerClient
    {
        /// <summary>
        /// Read once per process from the environment; the fixed address is used only when the
        /// variable is unset.
        /// </summary>
        private static readonly string EventServerUrl = Environment.GetEnvironmentVariable( "GAME_EVENT_SERVER_URL" ) ?? "https://event-server.example/";

        /// <summary>
        /// Api client component created under the root passed to the constructor and pointed at
        /// EventServerUrl.
        /// </summary>
        private readonly EasyAPIsClient mApiClient;

        /// <summary>
        /// Set after the first event response is handled, whether or not it carried an event, so
        /// Update stops requesting and UpdateEventState is allowed to send.
        /// </summary>
        private bool mInitialEventRequestRecived;
        /// <summary>
        /// True from the moment a request is sent until its callback runs; every callback path
        /// shown clears it.
        /// </summary>
        private bool mPendingCallback;
        /// <summary>
        /// Amount sent in the last PATCH, applied on success instead of the current profile total,
        /// which may have grown meanwhile.
        /// </summary>
        private int mSentContribution;

        /// <summary>
        /// Assigned only in development builds, so it stays null otherwise and the success path
        /// skips it.
        /// </summary>
        private ServerApprovedContributionHandler mServerApprovedContributionCallback;

        public EventServerClient( GameObject iRoot )
        {
            this.mApiClient = this.CreateApiClient( EventServerUrl, iRoot );

            // A profile change re-requests the event, but only after the initial request has
            // completed.
            ProfileManager.ProfileChanged += UpdateEventState;

            // In a development build the first contribution the server accepts brings up the
            // debug display, and each later one updates it.
            if ( Debug.isDebugBuild )
            {
                Debug_EventServerContributionDisplay tDisplay = null;
                this.mServerApprovedContributionCallback = ( iSucces, iContribution ) =>
                {
                    if ( tDisplay == null )
                    {
                        tDisplay = new GameObject( "Debug Event Server Contribution Display" ).AddComponent<Debug_EventServerContributionDisplay>();
                    }
                    tDisplay.Set( iSucces, iContribution );
                };
            }
        }

        #region Public

        /// <summary>
        /// Raised with true on a successful contribution and false on failure, but not when a
        /// success carries no data, since that path returns early.
        /// </summary>
        public event Action<bool> ContributionCallbackReceived;
        public delegate void ServerApprovedContributionHandler( bool iSucces, int iContribution );

        /// <summary>
        /// Set to true once a response contains event data; nothing here sets it back to false, and
        /// MakeContribution requires it.
        /// </summary>
        public bool eventAvailable { get; private set; }

        /// <summary>
        /// Sends the initial request only, and only once the network is verified, a profile is
        /// loaded and no request is pending.
        /// </summary>
        public void Update()
        {
            if ( !NetworkController.isNetworkVerified || ProfileManager.profile == null )
            {
                return;
            }

            if ( this.mPendingCallback )
            {
                return;
            }

            if ( !this.mInitialEventRequestRecived )
            {
                this.SendEventRequest();
            }
        }

        /// <summary>
        /// PUTs to api/ProdEvent. With no stored event it sends no body; otherwise it sends the
        /// stored event's packet. The pending flag is set before the call is made.
        /// </summary>
        private void SendEventRequest()
        {
            EventData activeEvent = ProfileManager.profile.prodEventData;
            this.mPendingCallback = true;

            if ( activeEvent == null )
            {
                EasyAPIsClient.Instance.CallAPISingle<EventDataPacket>(
                    "api/ProdEvent",
                    HttpMethod.Put,
                    this.EventRequestCallback
                );
            }
            else
            {
                EventDataPacket activeEventPacket = activeEvent.GetPacket();

                EasyAPIsClient.Instance.CallAPISingle<EventDataPacket, EventDataPacket>(
                    "api/ProdEvent",
                    HttpMethod.Put,
                    this.EventRequestCallback,
                    activeEventPacket
                );
            }
        }

        /// <summary>
        /// Treats a null or empty result array, or a null first entry, as no event. That still
        /// marks the initial request as received, so Update does not retry it.
        /// </summary>
        private void EventRequestCallback( CallbackResponse<EventDataPacket[]> iResponse )
        {
            bool eventDataAvailable = iResponse.Result != null && iResponse.Result.Length > 0 && iResponse.Result[0] != null;

            if ( !eventDataAvailable )
            {
                this.mInitialEventRequestRecived = true;
                this.mPendingCallback = false;

                return;
            }

            EventDataPacket eventData = iResponse.Result[0];
            EventData newEventData = new EventData( eventData );

            //Subscribe to new event
            if ( ProfileManager.profile.prodEventData == null )
            {
                ProfileManager.profile.accumulatedEventContribution = 0;
                ProfileManager.profile.eventPlayerContribution = 0;

                ProfileManager.profile.eventNewNotified = false;
                ProfileManager.profile.eventShareToken = true;
            }

            ProfileManager.profile.prodEventData = newEventData;
            this.mPendingCallback = false;
            this.mInitialEventRequestRecived = true;

            this.eventAvailable = true;
        }

        #endregion

        private EasyAPIsClient CreateApiClient( string iServerUrl, GameObject iRoot )
        {
            GameObject apiClientGO = new GameObject( "Api Client" );
            apiClientGO.transform.parent = iRoot.transform;

            EasyAPIsClient apiClient = apiClientGO.AddComponent<EasyAPIsClient>();
            apiClient.Url = iServerUrl;

            return apiClient;
        }

        /// <summary>
        /// Sends the profile's whole accumulated contribution as a PATCH. It needs a verified
        /// network, an available and unfinished event, no pending request and a positive amount.
        /// </summary>
        public void MakeContribution()
        {
            if ( !NetworkController.isNetworkVerified || !this.eventAvailable || this.mPendingCallback )
            {
                return;
            }

            EventData activeEvent = ProfileManager.profile.prodEventData;

            if ( ProfileManager.profile.prodEventData == null )
            {
                Debug.LogError( "EventServerClient: No active event to make contribution." );

                return;
            }

            if ( ProfileManager.profile.prodEventData.isEventCompleted )
            {
                Debug.LogError( "EventServerClient: Active event is completed." );

                return;
            }

            int accumulatedEventContribution = ProfileManager.profile.accumulatedEventContribution;

            // Zero or negative totals are never sent; only development builds log the refusal.
            if ( accumulatedEventContribution <= 0 )
            {
                if ( Debug.isDebugBuild )
                {
                    Debug.LogError( "EventServerClient: Unable to make contribution of value " + accumulatedEventContribution );
                }

                return;
            }

            EventContributionPacket contributionPacket = new EventContributionPacket
            {
                EventId = activeEvent.id,
                ContributionValue = accumulatedEventContribution
            };

            // Recorded before the call so the callback knows how much the server accepted.
            this.mSentContribution = accumulatedEventContribution;
            this.mPendingCallback = true;
            EasyAPIsClient.Instance.CallAPISingle<EventDataPacket, EventContributionPacket>(
                "api/ProdEvent",
                HttpMethod.Patch,
                this.ProcessContributionCallback,
                contributionPacket
            );
        }

        /// <summary>
        /// On success with data, moves the sent amount from the pending total into the player's
        /// total, saves the profile and adds the amount to the event's running total. An id
        /// mismatch is logged but the amount is still applied.
        /// </summary>
        private void ProcessContributionCallback( CallbackResponse<EventDataPacket[]> iCallbackResponse )
        {
            if ( iCallbackResponse.Status == CallBackResult.Success )
            {
                if ( iCallbackResponse.Result == null || iCallbackResponse.Result.Length == 0 )
                {
                    Debug.LogError( "Unable to parse contribution callback. Result is success but without attached data" );
                    this.mPendingCallback = false;
                    return;
                }

                //Update event data
                EventData eventData = ProfileManager.profile.prodEventData;

                if ( eventData != null )
                {
                    EventData callbackEventData = new EventData( iCallbackResponse.Result[0] );

                    if ( eventData.id != callbackEventData.id )
                    {
                        Debug.LogError( "Received event id mismatch " + callbackEventData.id );
                    }

                    int contributionValue = this.mSentContribution;

                    // Example: 50 sent while the total grew to 70 leaves 20 pending, and the
                    // player's contribution rises by 50.
                    ProfileManager.profile.accumulatedEventContribution -= contributionValue;
                    ProfileManager.profile.eventShareToken = true;

                    ProfileManager.profile.eventPlayerContribution += contributionValue;
                    ProfileManager.SaveActiveProfile();

                    eventData.eventAccumulatedContribution += contributionValue;

                    if ( this.mServerApprovedContributionCallback != null )
                    {
                        this.mServerApprovedContributionCallback( true, contributionValue );
                    }
                }
            }
            else if ( Application.isEditor || Debug.isDebugBuild )
            {
                // Failure leaves the profile untouched, so the same amount is sent on the next
                // MakeContribution.
                Debug.LogError(
                    "Contribution error:\n" +
                        iCallbackResponse.Exception.Message + " " +
                        iCallbackResponse.Exception.InnerException
                );
            }

            if ( this.ContributionCallbackReceived != null )
            {
                this.ContributionCallbackReceived( iCallbackResponse.Status == CallBackResult.Success );
            }

            this.mPendingCallback = false;
        }

        /// <summary>
        /// Re-sends the event request, carrying the stored event if there is one. It does nothing
        /// until the initial request has finished or while another request is pending.
        /// </summary>
        public void UpdateEventState()
        {
            if ( !NetworkController.isNetworkVerified || !this.mInitialEventRequestRecived || this.mPendingCallback )
            {
                return;
            }

            this.SendEventRequest();
        }
    }
}
