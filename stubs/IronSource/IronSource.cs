// Stand-in for the IronSource ads SDK: a rewarded video is always ready and plays through at once; there is no offerwall.
using System;
using System.Collections.Generic;
using UnityEngine;

public class IronSource
{
	private static readonly IronSource agent = new IronSource();

	private string userId;

	public static IronSource Agent
	{
		get { return agent; }
	}

	public void init(string appKey)
	{
		Debug.Log("IronSource: init " + appKey + " for user " + userId);
		IronSourceEvents.RaiseRewardedVideoAvailabilityChanged(true);
	}

	public void setUserId(string userId)
	{
		this.userId = userId;
	}

	public void shouldTrackNetworkState(bool track)
	{
	}

	public void onApplicationPause(bool isPaused)
	{
	}

	public bool isRewardedVideoAvailable()
	{
		return true;
	}

	public bool isRewardedVideoPlacementCapped(string placementName)
	{
		return false;
	}

	public void showRewardedVideo()
	{
		showRewardedVideo("DefaultRewardedVideo");
	}

	public void showRewardedVideo(string placementName)
	{
		Debug.Log("IronSource: rewarded video " + placementName);
		IronSourceEvents.RaiseRewardedVideoPlayed(new IronSourcePlacement(placementName, "Virtual Item", 1));
	}

	public bool isOfferwallAvailable()
	{
		return false;
	}

	public void showOfferwall()
	{
		IronSourceEvents.RaiseOfferwallShowFailed(new IronSourceError(IronSourceError.NoAdsToShow, "Offerwall is not available"));
	}

	public void getOfferwallCredits()
	{
		IronSourceEvents.RaiseGetOfferwallCreditsFailed(new IronSourceError(IronSourceError.NoAdsToShow, "Offerwall is not available"));
	}
}

public class IronSourceConfig
{
	private static readonly IronSourceConfig instance = new IronSourceConfig();

	public static IronSourceConfig Instance
	{
		get { return instance; }
	}

	public void setClientSideCallbacks(bool status)
	{
	}
}

public static class IronSourceEvents
{
	public static event Action onRewardedVideoAdOpenedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
	public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
	public static event Action onRewardedVideoAdStartedEvent;
	public static event Action onRewardedVideoAdEndedEvent;
	public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
	public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
	public static event Action onOfferwallOpenedEvent;
	public static event Action onOfferwallClosedEvent;
	public static event Action<IronSourceError> onOfferwallShowFailedEvent;
	public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;
	public static event Action<IronSourceError> onGetOfferwallCreditsFailedEvent;

	internal static void RaiseRewardedVideoAvailabilityChanged(bool available)
	{
		if (onRewardedVideoAvailabilityChangedEvent != null)
		{
			onRewardedVideoAvailabilityChangedEvent(available);
		}
	}

	internal static void RaiseRewardedVideoPlayed(IronSourcePlacement placement)
	{
		if (onRewardedVideoAdOpenedEvent != null)
		{
			onRewardedVideoAdOpenedEvent();
		}
		if (onRewardedVideoAdStartedEvent != null)
		{
			onRewardedVideoAdStartedEvent();
		}
		if (onRewardedVideoAdEndedEvent != null)
		{
			onRewardedVideoAdEndedEvent();
		}
		if (onRewardedVideoAdRewardedEvent != null)
		{
			onRewardedVideoAdRewardedEvent(placement);
		}
		if (onRewardedVideoAdClosedEvent != null)
		{
			onRewardedVideoAdClosedEvent();
		}
	}

	internal static void RaiseOfferwallShowFailed(IronSourceError error)
	{
		if (onOfferwallShowFailedEvent != null)
		{
			onOfferwallShowFailedEvent(error);
		}
	}

	internal static void RaiseGetOfferwallCreditsFailed(IronSourceError error)
	{
		if (onGetOfferwallCreditsFailedEvent != null)
		{
			onGetOfferwallCreditsFailedEvent(error);
		}
	}
}

public class IronSourcePlacement
{
	private readonly string placementName;
	private readonly string rewardName;
	private readonly int rewardAmount;

	public IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
	{
		this.placementName = placementName;
		this.rewardName = rewardName;
		this.rewardAmount = rewardAmount;
	}

	public string getPlacementName()
	{
		return placementName;
	}

	public string getRewardName()
	{
		return rewardName;
	}

	public int getRewardAmount()
	{
		return rewardAmount;
	}

	public override string ToString()
	{
		return placementName + " : " + rewardName + " : " + rewardAmount;
	}
}

public class IronSourceError
{
	internal const int NoAdsToShow = 509;

	private readonly int code;
	private readonly string description;

	public IronSourceError(int errorCode, string errorDescription)
	{
		code = errorCode;
		description = errorDescription;
	}

	public override string ToString()
	{
		return code + " : " + description;
	}
}
