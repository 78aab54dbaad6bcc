/*
 * Keeps a network-based UTC clock taken from the Date header of an HTTP response. StartTimeRequest
 * sends an asynchronous request; when the response arrives, the callback records the server time
 * and the local time it was received. After that, Update extrapolates verifiedNetworkTime from
 * those two values. The clock is revoked if the local clock jumps backwards, if more than a minute
 * passes between updates, or if the connection loses verification. A revoked clock makes Update
 * request the time again, and a request older than five seconds is aborted so a new one can start.
 */
using System;
using System.Globalization;
using System.Net;
using UnityEngine;

namespace Assets.Scripts.Network
{
    public class NetworkTime
    {
        /// <summary>
        /// Longest allowed gap between successive Update calls before the extrapolated time is no
        /// longer trusted.
        /// </summary>
        private TimeSpan ReevaluationTriggerTimeSpan = TimeSpan.FromMinutes( 1 );

        private HttpWebRequest mPendingRequest;
        private DateTimeOffset mRequestStartTimeStamp;

        public event Action timeVerified;

        public bool timeRecived { get; private set; }

        public DateTimeOffset networkUTC { get; private set; }

        public DateTimeOffset recivedUTC { get; private set; }

        public DateTimeOffset verifiedNetworkTime { get; private set; }

        private DateTimeOffset verifiedUtcNow { get; set; }

        /// <summary>
        /// Example: the server says 12:00:00, received at local 11:58:00; an Update at local
        /// 11:58:30 gives verifiedNetworkTime 12:00:30.
        /// </summary>
        public void Update()
        {
            if ( timeRecived )
            {
                DateTimeOffset currentDatetimeOffset = DateTimeOffset.UtcNow;
                TimeSpan timeSpanDifferenceBetweenVerifiedRequsetAndCurrentUTC = DateTimeOffset.UtcNow - verifiedUtcNow;

                // A negative gap means the local clock moved backwards; a gap over a minute means
                // updates stopped. Either way the offset can no longer be trusted.
                if ( timeSpanDifferenceBetweenVerifiedRequsetAndCurrentUTC < TimeSpan.Zero ||
                     timeSpanDifferenceBetweenVerifiedRequsetAndCurrentUTC > ReevaluationTriggerTimeSpan )
                {
                    //revoke validity
                    timeRecived = false;
                }
                else
                {
                    verifiedUtcNow = currentDatetimeOffset;
                    TimeSpan timeBetweenNow = DateTimeOffset.UtcNow - recivedUTC;

                    verifiedNetworkTime = networkUTC + timeBetweenNow;
                }
            }

            // Reached in the same call that revoked the time, so a new request starts immediately.
            if ( !timeRecived )
            {
                if ( mPendingRequest == null )
                {
                    StartTimeRequest();
                }
                else
                {
                    if ( DateTimeOffset.UtcNow - mRequestStartTimeStamp > TimeSpan.FromSeconds( 5 ) )
                    {
                        mPendingRequest.Abort();
                        mPendingRequest = null;
                    }
                }
            }
        }

        private void StartTimeRequest()
        {
            mPendingRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create( Environment.GetEnvironmentVariable( "GAME_NETWORK_TIME_URL" ) ?? "http://www.microsoft.com/" );
            mPendingRequest.Timeout = 1000;
            mPendingRequest.BeginGetResponse( new AsyncCallback( ReciveTimeRequestResult ), mPendingRequest );
            mRequestStartTimeStamp = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Runs on completion of the asynchronous request rather than from Update.
        /// </summary>
        private void ReciveTimeRequestResult( IAsyncResult iAsyncResult )
        {
            HttpWebResponse response;
            try
            {
                response = ( iAsyncResult.AsyncState as HttpWebRequest ).EndGetResponse( iAsyncResult ) as HttpWebResponse;
            }
            catch ( WebException )
            {
                // A failed, timed-out or aborted request is left pending, so the 5 s timeout in
                // Update resets it.
                return;
            }
            string todaysDates = response.Headers[ "date" ];

            try
            {
                // Parses the RFC 1123 form of the Date header as UTC. A missing header or a parse
                // failure is swallowed, and the pending request is still cleared so the next
                // Update retries.
                DateTime dateTime = DateTime.ParseExact( todaysDates, "ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal );
                networkUTC = new DateTimeOffset( dateTime, TimeSpan.Zero );
                recivedUTC = DateTimeOffset.UtcNow;
                verifiedUtcNow = DateTimeOffset.UtcNow;

                timeRecived = true;

                if ( timeVerified != null )
                {
                    timeVerified();
                }
            }
            catch ( Exception )
            {
                //ignore
            }

            mPendingRequest = null;
        }

        /// <summary>
        /// Subscribed by NetworkController; losing verification forces a fresh time request once
        /// the network is verified again.
        /// </summary>
        public void OnNetworkStatusChanged( InternetReachabilityVerifier.Status iStatus )
        {
            if ( iStatus != InternetReachabilityVerifier.Status.NetVerified )
            {
                timeRecived = false;
            }
        }
    }
}
