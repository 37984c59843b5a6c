/*
 * Connects the game to the rewarded-video and offerwall SDK. SDK callbacks are turned into
 * IronSourceEvent values and queued, and Update drains that queue every frame, calling the public
 * callback fields on Unity's main thread. SDK subscriptions follow the component's enabled state
 * through OnEnable and OnDisable. The show methods check availability and placement caps before
 * asking the SDK to show anything. RegisterAdOpportunityListener keeps at most one extra closed
 * and watched pair attached to the shared callbacks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AdManager : Singleton<AdManager> {
	public bool verboseLogging; // intentionally not private so can be enabled in the inspector

	public System.Action adOpenedCallback;
	public System.Action adStartedCallback;
	public System.Action adEndedCallback;
	public System.Action adClosedCallback;
	public System.Action<bool> availabilityChangedCallback;
	/// <summary>
	/// Called only for AdRewarded events, after the lifetime ads profile attribute has been
	/// increased by one.
	/// </summary>
	public System.Action<string, string, int> adWatchedCallback; // string: placementName, string: rewardName, int: rewardAmount
	public System.Action offersOpenedCallback;
	public System.Action offersClosedCallback;
	/// <summary>
	/// Receives the credit count parsed from the SDK's "credits" value.
	/// </summary>
	public System.Action<int> offerRedeemedCallback;
	
	// Rate limiting
	private const int AD_RATE_LIMIT = 3;
	
	// Opportunity listener
	public System.Action oppListenerClosedCallback;
	/// <summary>
	/// These two fields remember the pair attached by RegisterAdOpportunityListener, so the next
	/// registration can detach it.
	/// </summary>
	public System.Action<string, string, int> oppListenerWatchedCallback;

	/// <summary>
	/// Adds the new pair first and then removes the previously registered pair, so only the latest
	/// listener stays attached. Registering the same delegate twice leaves exactly one copy: the
	/// add makes two and the removal takes one away.
	/// </summary>
	public void RegisterAdOpportunityListener( System.Action closedCallback, System.Action<string, string, int> watchedCallback ) {
		adClosedCallback += closedCallback;
		if( oppListenerClosedCallback != null )
			adClosedCallback -= oppListenerClosedCallback;
		oppListenerClosedCallback = closedCallback;
		
		adWatchedCallback += watchedCallback;
		if( oppListenerWatchedCallback != null )
			adWatchedCallback -= oppListenerWatchedCallback;
		oppListenerWatchedCallback = watchedCallback;
	}
	/// <summary>
	/// Removes the given pair, and clears a remembered slot only when it holds that same delegate,
	/// so unregistering some other delegate leaves the current registration remembered.
	/// </summary>
	public void UnregisterAdOpportunityListener( System.Action closedCallback, System.Action<string, string, int> watchedCallback ) {
		adClosedCallback -= closedCallback;
		adWatchedCallback -= watchedCallback;
		
		if( closedCallback == oppListenerClosedCallback )
			oppListenerClosedCallback = null;
		if( watchedCallback == oppListenerWatchedCallback )
			oppListenerWatchedCallback = null;
	}

	// ============ //
	// IRON SOURCE  //
	// ============ //
	// This is an altered fix to IronSource, since they use events with callbacks
	// and the Unity Main Thread can only access it's game objects (therefore 
	// IronSource not being able to access them)

	// These events are internal to handle incoming events and have types that Unity doesn't interract with
	public enum IronSourceEventType {
		AdClosed,
		AdEnded,
		AdOpened,
		AdRewarded,
		AdShowFailed,
		AdStarted,
		AvailabilityChanged,
		OfferwallOpened,
		OfferwallClosed,
		OfferwallShowFailed,
		OfferwallAdCredited,
		GetOfferwallCreditsFailed,
	}

	/// <summary>
	/// Pairs the event kind with its payload: a bool for AvailabilityChanged, a placement for
	/// AdRewarded, an error for the failure events, a dictionary for OfferwallAdCredited and null
	/// for the rest.
	/// </summary>
	public struct IronSourceEvent {
		public IronSourceEventType m_Type;
		public object m_Data;
	}
		
	/// <summary>
	/// Filled from SDK callbacks and emptied only by ProcessEvents.
	/// </summary>
	private SynchronizedQueue<IronSourceEvent> m_Events = new SynchronizedQueue<IronSourceEvent>();
	/// <summary>
	/// Only enqueues the event; no game callback runs here.
	/// </summary>
	private void OnEvent( IronSourceEventType eventType, object data = null ) {
		IronSourceEvent ironSourceEvent;
		ironSourceEvent.m_Data = data;
		ironSourceEvent.m_Type = eventType;
		m_Events.Enqueue( ironSourceEvent );
	}

	void HandleClosed() {
	}
	void HandleOpened() {
	}
	
	// In the future, can use the event data to respond accordingly
	void ProcessEvents() {
		IronSourceEvent curEvent;
		while( m_Events.TryDequeue( out curEvent ) ) {
			if( verboseLogging == true ) {
				string eventType = Enum.GetName( typeof(IronSourceEventType), curEvent.m_Type );
				if( curEvent.m_Data != null )
					Debug.Log( eventType + ": " + curEvent.m_Data.ToString() );
				else
					Debug.Log( eventType );
			}
			switch( curEvent.m_Type ) {
				case IronSourceEventType.AdClosed:
					try {
						HandleClosed();
						if( adClosedCallback != null )
							adClosedCallback();
					} catch( Exception ) {
					}
					break;
				case IronSourceEventType.AdOpened:
					try {
						if( adOpenedCallback != null )
							adOpenedCallback();
						HandleOpened();
					} catch( Exception ) {
					}
					break;
				case IronSourceEventType.AdRewarded:
					try {
						// A payload of another type makes this cast throw, and the catch absorbs
						// it, so neither the attribute increment nor adWatchedCallback runs.
						IronSourcePlacement placementObj = (IronSourcePlacement)curEvent.m_Data;
						string placementName = placementObj.getPlacementName();
						string rewardName = placementObj.getRewardName();
						int rewardAmount = placementObj.getRewardAmount();
						Singleton<IdleEngine.Modules.AnalyticsManager>.instance.AddToProfileAttribute( "Lifetime Ads Viewed", 1 );
						
						if( adWatchedCallback != null )
							adWatchedCallback( placementName, rewardName, rewardAmount );
					} catch( Exception ) {
					}
					break;
				// A failed show is passed to listeners as a close, so whatever waits for
				// adClosedCallback also hears about failures.
				case IronSourceEventType.AdShowFailed:
					try {
						if( adClosedCallback != null )
							adClosedCallback();
					} catch( Exception ) {
					}
					break;
				case IronSourceEventType.AvailabilityChanged:
					try {
						if( availabilityChangedCallback != null )
							availabilityChangedCallback( (bool)curEvent.m_Data );
					} catch( Exception ) {
					}
					break;
                case IronSourceEventType.AdStarted:
					try {
						if( adStartedCallback != null )
							adStartedCallback();
					} catch( Exception ) {
					}
					break;
				case IronSourceEventType.AdEnded:
					try {
						// Sets the screen back to portrait when a video ends, before
						// adEndedCallback runs.
						Screen.orientation = ScreenOrientation.Portrait;
						if( adEndedCallback != null )
							adEndedCallback();
					} catch( Exception ) {
					}
					break;
				case IronSourceEventType.OfferwallOpened:
					try {
						if( offersOpenedCallback != null )
							offersOpenedCallback();
						HandleOpened();
					} catch( Exception ) {
					}
					break;
				case IronSourceEventType.OfferwallClosed:
					try {
						HandleClosed();
						if( offersClosedCallback != null )
							offersClosedCallback();
					} catch( Exception ) {
					}
					break;
				case IronSourceEventType.OfferwallAdCredited:
					try {
						// credits arrives as a string and goes through int.Parse; a missing key or
						// non-numeric text throws, and the callback is skipped.
						Dictionary<string, object> dict = (Dictionary<string, object>)curEvent.m_Data;
						if( offerRedeemedCallback != null )
							offerRedeemedCallback( int.Parse( (string)dict[ "credits" ] ) );
					} catch( Exception ) {
					}
					break;
			}
		}
	}
	
	/// <summary>
	/// Runs every frame, so queued SDK events reach their callbacks on the next Update.
	/// </summary>
	private void Update() {
		ProcessEvents();
	}
	
	// Add delegates and callbacks
	void OnEnable() {
		//IronSource Events
		IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
		// Subscribed here and removed in OnDisable, so SDK events raised while the component is
		// disabled never reach the queue.
		IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
		IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
		IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
		IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
		IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
		IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;

		IronSourceEvents.onOfferwallOpenedEvent += OfferwallOpenedEvent;
		IronSourceEvents.onOfferwallClosedEvent += OfferwallClosedEvent;
		IronSourceEvents.onOfferwallShowFailedEvent += OfferwallShowFailedEvent;
		IronSourceEvents.onOfferwallAdCreditedEvent += OfferwallAdCreditedEvent;
		IronSourceEvents.onGetOfferwallCreditsFailedEvent += GetOfferwallCreditsFailedEvent;
	}
	
	void OnDisable() {
		//IronSource Events
		IronSourceEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
		IronSourceEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
		IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= RewardedVideoAvailabilityChangedEvent;
		IronSourceEvents.onRewardedVideoAdStartedEvent -= RewardedVideoAdStartedEvent;
		IronSourceEvents.onRewardedVideoAdEndedEvent -= RewardedVideoAdEndedEvent;
		IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
		IronSourceEvents.onRewardedVideoAdShowFailedEvent -= RewardedVideoAdShowFailedEvent;

		IronSourceEvents.onOfferwallOpenedEvent -= OfferwallOpenedEvent;
		IronSourceEvents.onOfferwallClosedEvent -= OfferwallClosedEvent;
		IronSourceEvents.onOfferwallShowFailedEvent -= OfferwallShowFailedEvent;
		IronSourceEvents.onOfferwallAdCreditedEvent -= OfferwallAdCreditedEvent;
		IronSourceEvents.onGetOfferwallCreditsFailedEvent -= GetOfferwallCreditsFailedEvent;
	}

	//Unity Engine events
	void OnApplicationPause(bool isPaused) {
		// Passes Unity's pause state on to the SDK.
		IronSource.Agent.onApplicationPause(isPaused);
	}

	/// <summary>
	/// Sets the user ID, then initialises with the app key, and also turns on network-state
	/// tracking and client-side callbacks.
	/// </summary>
	public void initIronSourceWithAppKeyAndUserId( string appKey, string uniqueUserID ) {
		IronSource.Agent.setUserId( uniqueUserID );
		IronSource.Agent.init( appKey );
		IronSource.Agent.shouldTrackNetworkState( true );
		IronSourceConfig.Instance.setClientSideCallbacks( true );
	}

	//Video Events
	void RewardedVideoAdOpenedEvent() {
		OnEvent( IronSourceEventType.AdOpened);
	}
	void RewardedVideoAdClosedEvent() {
		OnEvent( IronSourceEventType.AdClosed);
	}
	void RewardedVideoAvailabilityChangedEvent( bool available ) {
		OnEvent( IronSourceEventType.AvailabilityChanged, available);
	}
	void RewardedVideoAdStartedEvent() {
		OnEvent( IronSourceEventType.AdStarted);
	}
	void RewardedVideoAdEndedEvent() {
		OnEvent( IronSourceEventType.AdEnded);
	}
	void RewardedVideoAdRewardedEvent( IronSourcePlacement placement ) {
		OnEvent( IronSourceEventType.AdRewarded, placement);
	}
	void RewardedVideoAdShowFailedEvent( IronSourceError error ) {
		OnEvent( IronSourceEventType.AdShowFailed, error);
	}

	//OfferWall 
	void OfferwallOpenedEvent() {
		OnEvent( IronSourceEventType.OfferwallOpened);
	}
	void OfferwallShowFailedEvent( IronSourceError error ) {
		OnEvent( IronSourceEventType.OfferwallShowFailed, error);
	}
	void OfferwallAdCreditedEvent( Dictionary<string, object> dict ) {
		OnEvent( IronSourceEventType.OfferwallAdCredited, dict);
	}
	void GetOfferwallCreditsFailedEvent( IronSourceError error ) {
		OnEvent( IronSourceEventType.GetOfferwallCreditsFailed, error);
	}
	void OfferwallClosedEvent() {
		OnEvent( IronSourceEventType.OfferwallClosed);
	}
	
	//Methods
	public bool isVideoAdReady() {
		return IronSource.Agent.isRewardedVideoAvailable();
	}
	/// <summary>
	/// A null placementName is passed to the SDK as it is.
	/// </summary>
	public bool isVideoPlacementCapped( string placementName = null ) {
		return IronSource.Agent.isRewardedVideoPlacementCapped( placementName );
	}
	
	/// <summary>
	/// Without a placement name only availability is checked; with one, the placement must also not
	/// be capped.
	/// </summary>
	public bool canShowVideoAd( string placementName = null ) {
		// MUST AVAILABLE
		if( isVideoAdReady() == false ) 
			return false;
		
		// IF REQUESTING A SPECIFIC PLACEMENT, MUST NOT BE CAPPED
		if( placementName != null && isVideoPlacementCapped( placementName ) == true )
			return false;
		
		// NO BLOCKERS, AD CAN BE SHOWN
		return true;
	}
	
	// CAPTURE AVAILABLILTY CHANGED CALLBACK TO TO DISABLE VIDEO AD BUTTONS
	public bool showVideoAd( string placementName = null ) {
		// Returns true as soon as the show request is sent, not when the ad finishes; results
		// arrive later through the queued events. On failure it logs whether the placement is
		// capped or no video is ready.
		EditorLog.Log( "Attempting to show a video ad" );

		if( canShowVideoAd( placementName ) == true ) {
			if( placementName == null )
				IronSource.Agent.showRewardedVideo();
			else
				IronSource.Agent.showRewardedVideo( placementName );
			
			return true;
		}
		else {
			if( isVideoAdReady() == true ) 
				EditorLog.Log( "Video placement is capped" );
			else
				EditorLog.Log( "Video ad isn't ready" );
		}
		
		return false;
	}
	
	public bool isOfferwallReady() {
		return IronSource.Agent.isOfferwallAvailable();
	}
	
	/// <summary>
	/// Only SDK availability decides whether the offerwall can be shown.
	/// </summary>
	public bool canShowOfferwall() {
		// MUST AVAILABLE
		if( isOfferwallReady() == false ) 
			return false;
		
		// NO BLOCKERS, AD CAN BE SHOWN
		return true;
	}
	
	public bool showOfferwall() {
		EditorLog.Log( "Attempting to show offer wall" );

		if( canShowOfferwall() == true ) {
			IronSource.Agent.showOfferwall();
			return true;
		}
		else {
			EditorLog.Log( "Offer wall isn't ready" );
		}
		
		return false;
	}
	
	/// <summary>
	/// Only sends the request; credits granted arrive later as OfferwallAdCredited events through
	/// the queue.
	/// </summary>
	public void checkForOfferwallCredits() {
		IronSource.Agent.getOfferwallCredits();
	}

	/// <summary>
	/// Calls availabilityChangedCallback directly, skipping both the SDK and the queue, so
	/// listeners can be driven without an ad network.
	/// </summary>
	public void SimulateAdAvailablitity( bool available ) {
		if( availabilityChangedCallback != null ) {
			availabilityChangedCallback( available );
		}
	}
}
