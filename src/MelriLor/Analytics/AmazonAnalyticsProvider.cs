/*
 * Sends analytics to the AWS Mobile Analytics service, using Cognito credentials built from the
 * configuration fields. Only one custom event is held open at a time: Event records any previous
 * event and starts a new one, the Add methods attach metrics or attributes to it, and EndEvent
 * records it. Session pause and resume, and monetisation records, go straight to the manager and
 * are separate from the open event.
 */
using System;
using Amazon;
using Amazon.Runtime;
using Amazon.CognitoIdentity;

using Amazon.Unity3D;
using Amazon.MobileAnalyticsManager;
using Amazon.MobileAnalyticsManager.Event;

using MonoBehaviour = UnityEngine.MonoBehaviour;

namespace MelriLor.Analytics
{
    public class AmazonAnalyticsProvider : AnalyticsProvider
    {
        public string AccountIdentifier = "YOUR_AWS_ACCOUNT_ID";
        public string MobileAnalyticsApplicationIdentifier = string.Empty;
        
        public string IdentityPoolIdentifier = string.Empty;
        public AWSRegion CognitoRegion;

        public string UnauthenticatedRole = string.Empty;
        public string AuthenticatedRole = string.Empty;

        public AWSRegion MobileAnalyticsRegion;

        AmazonMobileAnalyticsManager m_manager;

        AmazonMobileAnalyticsEvent m_event;

        public AmazonAnalyticsProvider()
        {
            AmazonLogging.Level = AmazonLogging.LoggingLevel.DEBUG;
        }

        /// <summary>
        /// Credentials are built on every call and passed to GetOrCreateInstance with the analytics
        /// region and application identifier. Every public entry point except EndEvent and the Add
        /// methods comes through here first.
        /// </summary>
        void CreateManagerIfNeeded()
        {
            var credentials = new CognitoAWSCredentials(AccountIdentifier, IdentityPoolIdentifier, UnauthenticatedRole, AuthenticatedRole, CognitoRegion.GetRegionEndpoint());

            m_manager = AmazonMobileAnalyticsManager.GetOrCreateInstance(credentials, MobileAnalyticsRegion.GetRegionEndpoint(), MobileAnalyticsApplicationIdentifier);
        }

        public override void ResumeSession()
        {
            CreateManagerIfNeeded();

            if (m_manager != null)
            {
		        m_manager.ResumeSession( );
            }
        }

        public override void PauseSession()
        {
            CreateManagerIfNeeded();

            if (m_manager != null)
            {
                m_manager.PauseSession( );
            }
        }

        public override void Event( string name )
        {
            CreateManagerIfNeeded();

            // A null name leaves any open event open and unrecorded.
            if ( m_manager != null && name != null )
            {
                EndEvent( );

                m_event = new AmazonMobileAnalyticsEvent( name );
            }
        }

        public override void EndEvent( )
        {
            // With no event open this does nothing, so a second call has no effect.
            if ( m_event != null )
            {
                m_manager.RecordEvent( m_event );

                m_event = null;
            }
        }
       
        public override void AddInt( string name, int value )
        {
            if ( m_event != null && name != null )
            {
                m_event.AddMetric( name, value );
            }
        }

        public override void AddFloat( string name, float value )
        {
            if ( m_event != null && name != null )
            {
                m_event.AddMetric( name, value );
            }
        }

        public override void AddString( string name, string value )
        {
            // Null or empty values become a single space, so an empty receipt still produces
            // Receipt0.
            if ( string.IsNullOrEmpty( value ) ) value = " ";

            if ( m_event != null && string.IsNullOrEmpty( name ) == false && value != null )
            {
                // A receipt is split into 255-character attributes named Receipt0, Receipt1 and so
                // on. For a 600-character receipt the loop runs for i = 0, 1 and 2, and the last
                // chunk is characters 510 to 599, 90 long.
                if ( name == "Receipt" )
                {
                    for ( int i = 0; i * 255 < value.Length; ++i )
                    {
                        int index = i * 255;

                        m_event.AddAttribute( string.Format( "Receipt{0}", i ), value.Substring( index, Math.Min( 255, value.Length - index ) ) );
                    }
                }
                else
                {
                    m_event.AddAttribute( name, value );
                }
            }
        }

        public override void MonetisationEvent( string product, float price, string currency_code, string localised_price, int quantity )
        {
            CreateManagerIfNeeded();

            if ( m_manager != null )
            {
                // Recorded at once as its own record; the open custom event is left untouched.
                var monEvent = new AmazonMobileAnalyticsMonetizationEvent( );

		        monEvent.ItemPrice = price;
		        monEvent.ProductId = product;
				monEvent.ItemPriceFormatted = localised_price;
		        monEvent.Quantity = quantity;
		        monEvent.Currency = currency_code;

		        // Record event to Mobile Analytics service
		        m_manager.RecordEvent( monEvent );
            }
        }
    }
}
