/*
 * Sends analytics events to Localytics and AppsFlyer through one TagEvent call, first merging
 * super properties, revenue and the player's experiment groups into the attributes. The other
 * methods forward screens, custom dimensions and profile attributes to Localytics only. Each
 * Localytics call is gated by localyticsEnabled, which Awake sets to true.
 */
using UnityEngine;
using System.Collections.Generic;

namespace IdleEngine.Modules {
	public class AnalyticsManager : Singleton<AnalyticsManager> {
		// Super properties delegate to allow spoofing of params
		public SuperPropertiesDelegate GetSuperProperties;
        public delegate Dictionary<string, object> SuperPropertiesDelegate();

        private bool localyticsEnabled;
		
		protected override void Awake() {
			base.Awake();
						
			localyticsEnabled = true; 
			LocalyticsUnity.Localytics.LoggingEnabled = true;
		}
		
		public void SetCustomerID( string customerID ) {
			if( localyticsEnabled == true )
				LocalyticsUnity.Localytics.CustomerId = customerID;
		}
		
		/// <summary>
		/// A positive revenue is added as a "Revenue" attribute and is also passed to Localytics as
		/// a separate argument.
		/// </summary>
		public void TagEvent( string eventName, Dictionary<string, object> attributes = null, long revenue = 0 ) {
			// Insert super properties if specified
			if( GetSuperProperties != null ) {
				Dictionary<string, object> superProps = GetSuperProperties();
				if( superProps != null) {
					if( attributes == null )
						attributes = superProps;
					else {
						foreach( string key in superProps.Keys )
							attributes[ key ] = superProps[ key ];
					}
				}
			}

			// Create empty attributes if none are specified, since the Localytics callback requires a not-null value (even if it's empty)
			if( attributes == null )
				attributes = new Dictionary<string, object>();
			
			// Insert revenue, if exists (cent-level accuracy)
			if( revenue > 0 )
				attributes[ "Revenue" ] = revenue;
			
			// Insert A/B test conditions for experimentation
			if( Singleton<BackendManager>.instance.experimentToGroupMap != null ) {
				// Each experiment name becomes an attribute key holding its group, overwriting any
				// caller value or super property with the same name.
				List<string> keys = new List<string>( Singleton<BackendManager>.instance.experimentToGroupMap.Keys );
				for( int i = 0; i < keys.Count; i++ ) {
					string key = keys[ i ];
					attributes[ key ] = Singleton<BackendManager>.instance.experimentToGroupMap[ key ];
				}
			}

            if (localyticsEnabled == true)
                LocalyticsUnity.Localytics.TagEvent(eventName, StringifyDictionary(attributes), revenue);
    
            // Before the config has loaded, events go to AppsFlyer by default; after that, only
            // when AnalyticsSendToAppsFlyer is on and the event name is not on the blacklist.
            if (Singleton<ConfigManager>.instance.ConfigLoaded==false || Singleton<ConfigManager>.instance.AnalyticsSendToAppsFlyer)
            {
                if (Singleton<ConfigManager>.instance.AnalyticsAppsFlyerEventsBlackList == null || Singleton<ConfigManager>.instance.AnalyticsAppsFlyerEventsBlackList.Contains(eventName) == false)
                    Singleton<AppsFlyerManager>.instance.TrackEvent(eventName, StringifyDictionary(attributes));
			}
		}
		
		public void TagScreen( string screenName ) {
			if( localyticsEnabled == true )
				LocalyticsUnity.Localytics.TagScreen( screenName );
		}
		public void SetCustomDimension( int dimension, string value ) {
			if( localyticsEnabled == true )
				LocalyticsUnity.Localytics.SetCustomDimension( dimension, value );
		}
		public void SetProfileAttribute( string attribute, long value ) {
			if( localyticsEnabled == true )
				LocalyticsUnity.Localytics.SetProfileAttribute( attribute, value );
		}
		public void SetProfileAttribute( string attribute, string value ) {
			if( localyticsEnabled == true )
				LocalyticsUnity.Localytics.SetProfileAttribute( attribute, value );
		}
		public void AddToProfileAttribute( string attribute, long delta ) {
			if( localyticsEnabled == true )
				LocalyticsUnity.Localytics.IncrementProfileAttribute( attribute, delta );
		}
		
		/// <summary>
		/// Converts each value with ToString, so a null attribute value throws
		/// NullReferenceException.
		/// </summary>
		private Dictionary<string, string> StringifyDictionary( Dictionary<string, object> dict ) {
			Dictionary<string, string> newDict = new Dictionary<string, string>();
			foreach( string key in dict.Keys )
				newDict[ key ] = dict[ key ].ToString();
			return newDict;
		}
	}

}
