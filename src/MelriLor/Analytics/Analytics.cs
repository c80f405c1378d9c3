/*
 * Fans every analytics call out to each provider in Providers, in list order. Event starts an
 * event on all providers and returns the shared instance, so AddInt, AddFloat and AddString can be
 * chained after it, and EndEvent closes the event. Static and instance methods both act on
 * Instance, so all calls share one provider list. Pause messages are mapped to PauseSession and
 * resume messages to ResumeSession.
 */
using System.Collections.Generic;
using UnityEngine;

using Parameters = MelriLor.Core.Parameters;

namespace MelriLor.Analytics
{
    public class Analytics : Singleton<Analytics>
    {
        /// <summary>
        /// With an empty list every call does nothing but still returns the instance, so chains
        /// keep working.
        /// </summary>
        public List<AnalyticsProvider> Providers = new List<AnalyticsProvider>( );

        public Analytics( )
        {
        }

        private void Awake( )
        {
        }

        private void OnApplicationPause( bool paused )
        {
            if ( paused )
            {
                PauseSession( );
            }
            else
            {
                ResumeSession( );
            }
        }

        public static void ResumeSession( )
        {
            foreach ( AnalyticsProvider provider in Instance.Providers )
            {
                provider.ResumeSession();
            }
        }

        public static void PauseSession( )
        {
            foreach ( AnalyticsProvider provider in Instance.Providers )
            {
                provider.PauseSession( );
            }
        }

        /// <summary>
        /// Starts a "User Info" event carrying platform, OS, version, language, locale, device,
        /// carrier and device identifier strings. The event is left open for more attributes or for
        /// EndEvent.
        /// </summary>
        public static Analytics UserInfoEvent( )
        {
            return Event( "User Info" )
                .AddString( "Platform", Parameters.OS )
                .AddString( "OS", Parameters.OsVersion )
                .AddString( "Version", Parameters.AppVersion )
                .AddString( "VersionCode", Parameters.AppVersionCode )
                .AddString( "Language", Parameters.Language )
                .AddString( "Locale", Parameters.Locale )
                .AddString( "Device", Parameters.DeviceName )
                .AddString( "DeviceType", Parameters.DeviceType )
                .AddString( "Carrier", Parameters.Carrier )
                .AddString( "UDID", Parameters.UDID);
        }

        /// <summary>
        /// A null or empty product id sends nothing and only returns the instance. Otherwise each
        /// provider first gets a monetisation record with quantity 1. Then a "Real Purchase
        /// Success" event is started with the purchase details and receipt, and "Verified Status"
        /// is added as "Unknown". The event is left open, so the caller must end it with EndEvent.
        /// </summary>
        public static Analytics ProductPurchasedEvent( string product_id, string category, float price, string localised_price, string currency_code, bool verified, string receipt )
        {
            if ( string.IsNullOrEmpty( product_id ) == false )
            {
                foreach ( AnalyticsProvider provider in Instance.Providers )
                {
                    provider.MonetisationEvent( product_id, price, currency_code, localised_price, 1 );
                }

                Event( "Real Purchase Success" )
                    .AddString( "Type", product_id )
                    .AddString( "Category", category )
                    .AddInt( "Amount", 1 )
                    .AddFloat( "Price", price )
                    .AddString( "CurrencyCode", currency_code )
                    .AddString( "LocalisedPrice", localised_price )
                    .AddString( "Receipt", receipt );

                Instance.AddString( "Verified Status", "Unknown" );
            }

            return Instance;
        }

        public static Analytics Event( string name )
        {
            foreach ( AnalyticsProvider provider in Instance.Providers )
            {
                provider.Event( name );
            }

            return Instance;
        }

        /// <summary>
        /// With AmazonAnalyticsProvider an open event is recorded only by this call or by the next
        /// Event call, so the last event of a sequence needs it.
        /// </summary>
        public void EndEvent( )
        {
            foreach ( AnalyticsProvider provider in Instance.Providers )
            {
                provider.EndEvent( );
            }
        }

        public Analytics AddInt( string name, int value )
        {
            foreach ( AnalyticsProvider provider in Instance.Providers )
            {
                provider.AddInt( name, value );
            }

            return Instance;
        }

        public Analytics AddFloat( string name, float value )
        {
            foreach ( AnalyticsProvider provider in Instance.Providers )
            {
                provider.AddFloat( name, value );
            }

            return Instance;
        }

        public Analytics AddString( string name, string value )
        {
            foreach ( AnalyticsProvider provider in Instance.Providers )
            {
                provider.AddString( name, value );
            }
            
            return Instance;
        }
    }
}
