/*
 * Static entry point for networking: Initialize builds a root GameObject holding the reachability
 * verifier and the event server's api client, and creates the event client and network time.
 * Update ticks the time first, then the event client, and only while the verifier reports a
 * verified connection. Status changes from the verifier are relayed through networkStatusChanged;
 * NetworkTime uses this to drop its verified time when the connection is lost.
 */
using UnityEngine;

namespace Assets.Scripts.Network
{
    public static class NetworkController
    {
        private static InternetReachabilityVerifier mInternetReachabilityVerifier;

        private static bool mInitialized;
        private static GameObject mRoot;

        public static NetworkTime networkTime { get; private set; }
        public static EventServerClient eventServerClient { get; private set; }

        public static event InternetReachabilityVerifier.StatusChangedDelegate networkStatusChanged;

        /// <summary>
        /// Dereferences the verifier, so it must not be read before Initialize has run.
        /// </summary>
        public static bool isNetworkVerified { get { return mInternetReachabilityVerifier.status == InternetReachabilityVerifier.Status.NetVerified; } }
        public static InternetReachabilityVerifier.Status networkState { get { return mInternetReachabilityVerifier.status; } }

        /// <summary>
        /// Objects already created are kept, but a fresh root is made and the time handler is
        /// subscribed again on each call. The closing Update runs a first tick at once.
        /// </summary>
        public static void Initialize()
        {
            mRoot = CreateRoot();

            if ( mInternetReachabilityVerifier == null )
            {
                mInternetReachabilityVerifier = CreateInternetReachabilityVerifier( mRoot );
                // Relays status through a static event so listeners need no reference to the
                // verifier component.
                mInternetReachabilityVerifier.statusChangedDelegate +=
                    iStatus =>
                    {
                        if ( networkStatusChanged != null )
                        {
                            networkStatusChanged( iStatus );
                        }
                    };
            }

            if ( eventServerClient == null )
            {
                eventServerClient = new EventServerClient( mRoot );
            }

            if ( networkTime == null )
            {
                networkTime = new NetworkTime();
            }

            networkStatusChanged += networkTime.OnNetworkStatusChanged;

            mInitialized = true;

            Update();
        }

        public static void Update()
        {
            if ( !mInitialized )
            {
                return;
            }

            if ( !isNetworkVerified )
            {
                return;
            }

            networkTime.Update();
            eventServerClient.Update();
        }

        private static InternetReachabilityVerifier CreateInternetReachabilityVerifier( GameObject iRoot )
        {
            GameObject networkReachabilityVerificationGO = new GameObject( "Internet Reachability Verifier" );
            networkReachabilityVerificationGO.transform.parent = iRoot.transform;

            return networkReachabilityVerificationGO.AddComponent<InternetReachabilityVerifier>();
        }

        private static GameObject CreateRoot()
        {
            return new GameObject( "Network Root" );
        }
    }
}
