/*
 * Base for analytics back ends, kept as ScriptableObject assets. Analytics calls each method on
 * every provider and expects the order Event, then Add calls for that event, then EndEvent.
 */
using UnityEngine;

namespace MelriLor.Analytics
{
    public abstract class AnalyticsProvider : ScriptableObject
    {
        public abstract void ResumeSession( );
        public abstract void PauseSession( );
        public abstract void Event( string name );
        public abstract void EndEvent( );
        public abstract void AddInt( string name, int value );
        public abstract void AddFloat( string name, float value );
        public abstract void AddString( string name, string value );
        public abstract void MonetisationEvent( string type, float price, string currency_code, string formatted_price, int quantity );
    }
}
