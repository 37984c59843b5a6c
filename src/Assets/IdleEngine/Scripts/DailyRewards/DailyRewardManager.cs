/*
 * Manages daily check-in rewards. It loads the reward table from a CSV on Awake and reads its
 * limits from ConfigManager in Start. It then derives check-in state from three PlayFab virtual
 * currencies: a check-in currency, a days-passed count and a days-granted count. AcceptDailyReward
 * grants a reward by adding to the days-granted currency and reports the chosen boost through
 * OnAcceptBoost. When a window runs out, ResetTheInterval subtracts the counters on the server.
 * hasServerInventoryLoaded blocks display until the inventory fetch and any reset it triggers have
 * finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using IdleEngine.Modules;
using IdleEngine.Models;
using PlayFab;
using PlayFab.ClientModels;

public class DailyRewardManager : Singleton<DailyRewardManager>
{
    public delegate void AcceptBoostDelegate(Boost acceptedBoost, bool result);
    /// <summary>
    /// Invoked with the chosen boost and true when the server grants the check-in, or false when
    /// the grant fails.
    /// </summary>
    public AcceptBoostDelegate OnAcceptBoost;

    private DailyRewardInformation rewards;
    private DailyRewardInformation _majorRewards;

    private bool hasServerInventoryLoaded;

    private bool canCheckInToday;
    private int _daysCheckedIn;

    private int _daysPassedInWindow;

    private int _dailyCheckinCurrency;

    private int _callsToWaitFor;

    private const string kDefaultDailyCheckinCurrency = "CT";
    private const string kDaysPassedCurrency = "DP";
    private const string kDaysGrantedCurrency = "DG";

    /// <summary>
    /// These are placeholder limits until Start overwrites them from ConfigManager.
    /// </summary>
    private int _maxAvailableDays=100;
    private int _maxCheckins=100;

    private string kDailyCheckinCurrency = kDefaultDailyCheckinCurrency;

    protected override void Awake()
    {
        base.Awake();
        LoadDailyRewards();
    }

    void Start(){
        _maxAvailableDays=ConfigManager.instance.MaxDaysPassedForDailyReward;
        _maxCheckins=ConfigManager.instance.MaxCheckinsForDailyReward;
    }

    public void LoadDailyRewards(){
        Dictionary<int,List<DailyReward>> rewardMap = new Dictionary<int,List<DailyReward>>();

        // Each enabled row adds weight copies of its reward to that day's list, so a row with
        // weight 3 takes three entries and a row with weight 0 takes none. Each copy gets its own
        // Boost from the row's boost.-prefixed columns.
        CSVLoader.ReadCSVFromFile("daily_rewards",(Dictionary<string,string> lineDict)=>{
            bool enabled = Boolean.Parse(lineDict["enabled"]);
            if(!enabled) return;
            int day = int.Parse(lineDict["day"]);
            int weight = int.Parse(lineDict["weight"]);
            bool major = bool.Parse(lineDict["major_reward"]);

            List<DailyReward> rewardsForDay;
            if(!rewardMap.TryGetValue(day, out rewardsForDay)){
                rewardsForDay = new List<DailyReward>();
                rewardMap[day] = rewardsForDay;
            }

            for(int i = 0; i < weight; i++){
                Boost aBoost = Boost.FromCSVDict(lineDict,"boost.");
                DailyReward reward = new DailyReward(aBoost, major);
                reward.day = day;
                rewardsForDay.Add(reward);
            }            
        });

        // Sorting the day numbers puts the slots in ascending day order. Gaps collapse, so CSV
        // days 1, 2 and 5 become slots 0, 1 and 2.
        List<int> dayOrder = new List<int>(rewardMap.Keys);
        dayOrder.Sort();

        rewards = new DailyRewardInformation();
        for(int i = 0; i < dayOrder.Count; i++){
            rewards.Add(rewardMap[dayOrder[i]]);
        }
    }

    public void GetServerInventory(){
        // The flag is cleared first so CanShowDailyRewards returns false while the request is
        // pending. It stays false if the player is not logged in or the request fails.
        hasServerInventoryLoaded = false;
        if(!BackendManager.instance.loggedIn){
            return;
        }

        PlayFab.ClientModels.GetUserInventoryRequest req = new PlayFab.ClientModels.GetUserInventoryRequest();
        PlayFabClientAPI.GetUserInventory(req, (GetUserInventoryResult result) => {
            ServerInventoryLoaded(result.VirtualCurrency);
        }, 
        (PlayFabError error) => {
            Debug.LogWarning("Could not load inventory from Playfab: " + error.ErrorMessage);
        });
    }

    public void ServerInventoryLoaded(Dictionary<string,int> currencies){
        int currencyToday = 0;
        int daysPassed = 0;
        int daysChecked = 0;
        
        // TryGetValue leaves the value at 0 for any missing currency, so a player with no balances
        // counts as having zero days passed and zero check-ins.
        currencies.TryGetValue(kDailyCheckinCurrency,out currencyToday);
        currencies.TryGetValue(kDaysPassedCurrency,out daysPassed);
        currencies.TryGetValue(kDaysGrantedCurrency, out daysChecked);

        int dailyCheckinReq = ConfigManager.instance.DailyCheckinCurrencyRequired;

        canCheckInToday = currencyToday >= dailyCheckinReq;
       
        _daysCheckedIn=daysChecked;
        _daysPassedInWindow=daysPassed;
        _dailyCheckinCurrency = currencyToday;

        // The window has expired once either counter reaches its limit. If the player can check in
        // now, the server counters are reset so that one day has passed, and loading only
        // completes after both subtractions return. Otherwise the expired state is shown as it is.
        if(daysPassed >= _maxAvailableDays || daysChecked >= _maxCheckins){
            if(canCheckInToday){
                //first checkin in a while, reset the cycle and pass
                ResetTheInterval(1);
                // These local values are set after ResetTheInterval has already used the old
                // values to size its subtractions.
                _daysPassedInWindow = 1;
                _daysCheckedIn = 0;
            }else{
                hasServerInventoryLoaded = true;
            }
        }else{
            hasServerInventoryLoaded = true;
        }

        EditorLog.LogFormat("CAN CHECK IN: {0} (amt = {3}), CHECKINS THIS WEEK: {1}, DAYS PASSED:{2}",canCheckInToday,_daysCheckedIn,_daysPassedInWindow,_dailyCheckinCurrency);
    }

    public void ResetTheInterval(int newDaysPassed = 0){ 
        EditorLog.Log("RESET THE DAILY REWARD SCHEDULE");
        PlayFab.ClientModels.SubtractUserVirtualCurrencyRequest passReq = new SubtractUserVirtualCurrencyRequest();
        // The subtraction is computed from the current local counters. For example, 30 days passed
        // with newDaysPassed 1 subtracts 29, leaving 1 on the server.
        passReq.Amount = _daysPassedInWindow-newDaysPassed;
        passReq.VirtualCurrency = kDaysPassedCurrency;

        PlayFab.PlayFabClientAPI.SubtractUserVirtualCurrency(passReq, PendingCallComplete,(PlayFabError error) => {
            EditorLog.Log("Playfab error:" + error.ErrorMessage);
            _callsToWaitFor--;
        });

        SubtractUserVirtualCurrencyRequest req = new SubtractUserVirtualCurrencyRequest();
        req.Amount = _daysCheckedIn;
        req.VirtualCurrency = kDaysGrantedCurrency;
        
        PlayFab.PlayFabClientAPI.SubtractUserVirtualCurrency(req, PendingCallComplete,(PlayFabError error) => {
            EditorLog.Log("Playfab error:" + error.ErrorMessage);
            _callsToWaitFor--;
        });

        // Both the success and the error callbacks decrement the counter, so the wait ends even if
        // a call fails. Only then is loading marked complete.
        StartCoroutine(WaitOnCalls(2,()=>
        {
            hasServerInventoryLoaded = true;
        }));
    }

    public void PendingCallComplete(ModifyUserVirtualCurrencyResult result){
        _callsToWaitFor--;
    }

    /// <summary>
    /// Polls the shared counter every half second and runs onComplete once it reaches zero.
    /// PendingCallComplete and the error handlers decrement that counter.
    /// </summary>
    public IEnumerator WaitOnCalls(int numberOfCalls, System.Action onComplete){
        _callsToWaitFor=numberOfCalls;
        WaitForSeconds wait = new WaitForSeconds(0.5f);
        while(_callsToWaitFor>0){
            yield return wait;
        }

        if(onComplete!=null)
        {
            onComplete();
        }

    }

    public bool CanShowDailyRewards(){
        if(!hasServerInventoryLoaded){
            return false;
        }
        // At least one day must have passed in the window before rewards are shown.
        return _daysPassedInWindow >= 1;
    }

    public bool CanAcceptReward(){
        return canCheckInToday && _daysPassedInWindow >= 1;
    }

    public int DaysCheckedIn(){
        return _daysCheckedIn;
    }

    //max amount left in the cycle
    public int DaysUntilReset(){
        // With a limit of 100 and 30 days passed, this returns 70.
        return _maxAvailableDays - _daysPassedInWindow;
    }

    public void AcceptDailyReward(){
        //Let's decide a reward
        int day = _daysCheckedIn + 1;
        AddUserVirtualCurrencyRequest req = new AddUserVirtualCurrencyRequest();
        req.Amount = 1;
        req.VirtualCurrency = kDaysGrantedCurrency;
        // The reward is chosen before the server call, so the callbacks report this same boost
        // whether the grant succeeds or fails.
        Boost reward = RewardsForDay(day).GetRandom<DailyReward>().boost;

        //log it
        PlayFab.PlayFabClientAPI.AddUserVirtualCurrency(req,(result)=>{
            if(result.BalanceChange>0){
                if(OnAcceptBoost != null){
                    OnAcceptBoost(reward, true);
                }
                // The local count advances by the server's reported change, not by a fixed 1.
                _daysCheckedIn += result.BalanceChange;
                canCheckInToday = false;
                
                //take the currency 
                SubtractUserVirtualCurrencyRequest removeReq = new SubtractUserVirtualCurrencyRequest();
                // The whole check-in balance recorded at load time is subtracted, not just the
                // required amount. No callbacks are attached to this call.
                removeReq.Amount=_dailyCheckinCurrency;
                removeReq.VirtualCurrency=kDailyCheckinCurrency;
                PlayFab.PlayFabClientAPI.SubtractUserVirtualCurrency(removeReq);
                _dailyCheckinCurrency = 0;
                
                //reset the schedule 
                if(_daysCheckedIn >= _maxCheckins){
                    // ResetTheInterval reads the counters before they are zeroed here, so it
                    // subtracts the full totals that were reached.
                    ResetTheInterval();
                    //reset the number of days passed
                    _daysPassedInWindow=0;
                    _daysCheckedIn = 0;
                }
            }else{
                Debug.LogWarning("Failed to change currency - inventory issue");
                if(OnAcceptBoost != null){
                    OnAcceptBoost(reward, false);
                }
            }
        }, 
        (PlayFabError error) => {
            Debug.LogError("Failed to change currency: " + error.ErrorMessage);
            if(OnAcceptBoost != null){
                OnAcceptBoost(reward, false);
            }
            EditorLog.Log(error.ToString());
        });
    }

    public DailyRewardInformation Rewards(){
        return rewards;
    }

    public List<DailyReward> RewardsForDay(int day){
        // Wraps days the same way as DailyRewardInformation.RewardsForDay, so the reward cycle
        // repeats after the last slot.
        return rewards[(day-1)%rewards.Count];
    }

    public List<DailyReward> RewardsForToday(){
        return RewardsForDay(_daysCheckedIn + 1);
    }

    public DailyRewardInformation MajorRewards(){
        // The cached list is built once, from the rewards loaded at the time of the first call.
        if(_majorRewards == null){
            _majorRewards = new DailyRewardInformation();

            List<List<DailyReward>> majorRewards = rewards.FindAll((List<DailyReward> daysRewards) => {
                if(daysRewards.Count == 0){
                    return false;
                }
                // A day counts as major if its first entry is flagged, and days with no entries
                // are skipped.
                return daysRewards[0].majorReward;
            });

            _majorRewards.AddRange(majorRewards);
        }
        return _majorRewards;
    }

    void OnApplicationPause(bool paused){
        if(!paused && BackendManager.instance.loggedIn){
            // Re-reads the currencies when the app returns to the foreground, since check-in state
            // may have changed on the server while it was paused.
            GetServerInventory();
            //user is coming back to foreground, re-fetch daily rewards info
        }
    }
}
