/*
 * Runs the idle combat simulation. Update gathers frame time and calls CombatLoop about every 0.2
 * s. Each tick heals, advances attack, special and knockout timers, lets ready teammates strike,
 * checks the opponent for knockout or boss timeout, and has the opponent hit one random living
 * ally. Teammate attacks, all specials and opponent hits are only stored, per combatant
 * identifier, in two dictionaries. They take effect when ApplyDamageToOpponent or
 * ApplyDamageToTeammates is called, while player taps hit the opponent at once. The class also
 * keeps the slot-ordered roster with its affinity boosts and passive skills, a boss-only timer fed
 * by an inventory currency, and roster persistence, which needs AttachSaveListeners first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IdleEngine.Models;

namespace IdleEngine.Modules
{

    public class CombatManager :
        Singleton<CombatManager>
    {
        /// <summary>
        /// Only stops teammates from starting attacks; their attack and special timers still
        /// advance every tick.
        /// </summary>
        public bool TeammatesPaused = false;
        /// <summary>
        /// Stops opponent attacks, boss-timeout accumulation and the boss-only countdown in
        /// CheckOpponentState; knockout detection still runs.
        /// </summary>
        public bool OpponentPaused = false;

        /// <summary>
        /// Fired when a teammate's damage is stored, before it reaches the opponent; the bool is
        /// the critical flag.
        /// </summary>
        public Action<IdleEngine.Models.Teammate, double, bool> OnTeammateAttack;
        public Action<IdleEngine.Models.Teammate, double> OnTeammateUsedSpecial;
        /// <summary>
        /// OpponentAttack always passes one-element lists: the single target and its damage after
        /// the defense constant.
        /// </summary>
        public Action<List<IdleEngine.Models.IAlliedCombatant>, List<double>> OnOpponentAttack;
        /// <summary>
        /// Receives the unrounded damage, while the opponent's health uses the rounded value.
        /// </summary>
        public Action<double, bool> OnOpponentDamaged;
        public Action OnTimeToDefeatBossElapsed;
        public Action<IList<IdleEngine.Models.Teammate>> OnTeammatesChanged;
        public Action<double, bool> OnPlayerAttack;
        public Action<double> OnPlayerUsedSpecial;
        public Action<IdleEngine.Models.IAlliedCombatant> OnTeammateKnockedOut;
        public Action<IdleEngine.Models.IAlliedCombatant> OnTeammateRevived;
        public Action OnTeammatesHealed;

        public Action<double> OnTimeWarped;
        public Action<IdleEngine.Models.IAlliedCombatant, double> OnTeammateDamaged;

        public enum GAME_TYPE
        {
            /// <summary>
            /// UNSET marks the game-type cache as not filled yet, so InSurvivalGameType reads it on
            /// first use.
            /// </summary>
            UNSET = -1,
            NORMAL = 0,
            SURVIVAL = 1
        }

        private GAME_TYPE _cachedCurrentGameType = GAME_TYPE.UNSET;
        private GAME_TYPE CurrentGameType
        {
            // Read fresh from the live-event manager on every access; SURVIVAL or another
            // configured type applies only while an active event is running, otherwise NORMAL.
            get 
            {
                LiveEvent activeEvent = LiveEventsManager.instance.FindActiveEvent();
                if(LiveEventsManager.instance.InEventAndEventCurrentlyActive(activeEvent))
                {
                    return activeEvent.config.game_type;
                }
                return GAME_TYPE.NORMAL;
            }
        }

        private Player Player { get { return PlayerManager.instance.Player; } }

        /// <summary>
        /// Both save keys are stored in the "general" section of the save state.
        /// </summary>
        private const string ActiveTeammatesSaveKey = "cm.active";
        private const string BossOnlyTimeRemainingKey = "boss_only_time_remaining";

        private const string SpecialBoostCategory = "special";
        private const string PlayerAutoTapConstant = "player_auto_tap";
        private const string TimeToDefeatBossConstant = "time_to_defeat_boss";
        private const string SigMoveRecordKey = "sig_moves";
        private const string CritRecordKey = "crits";
        
        /// <summary>
        /// Inventory gains of this currency are turned into boss-only seconds, and the item is then
        /// reset to zero.
        /// </summary>
        public const string BOSS_ONLY_TIME_CURRENCY_ID = "boss_only_time";

        /// <summary>
        /// Roster in slot order: the list index is the slot number used by HireTeammate and
        /// GetTeammate.
        /// </summary>
        private List<Teammate> teammates = new List<Teammate>();
        /// <summary>
        /// Pending damage from teammates and from player specials, keyed by identifier; entries are
        /// zeroed after being applied, not removed.
        /// </summary>
        private Dictionary<string, CachedDamage> cachedTeammateDamageToOpp = new Dictionary<string, CachedDamage>();
        /// <summary>
        /// Pending opponent damage per ally identifier; entries are removed when applied and all
        /// are dropped when the opponent is knocked out.
        /// </summary>
        private Dictionary<string, double> cachedOppDamageToTeammates = new Dictionary<string, double>();

        private const float CombatTick = 0.2f;

        private float elapsed;
        private float bossTimeElapsed;
        /// <summary>
        /// Seconds of boss-only mode left; any value above zero means the mode is active.
        /// </summary>
        private float bossOnlyTimeRemaining;

        private float autoTapElapsed;
        /// <summary>
        /// Seconds between automatic player taps, refreshed from a boost constant at the end of
        /// each combat tick; zero turns auto-tap off.
        /// </summary>
        private double autoTapRate;

        private float healTimeElapsed;

        public int BossOnlyNumDefeated { get; protected set; }
        public bool CombatPaused = true;
        /// <summary>
        /// Each player tap enqueues its time; AttacksPerSecond measures the tap rate from these
        /// entries.
        /// </summary>
        private Queue<DateTime> mostRecentAttackTimes = new Queue<DateTime>(8);
        /// <summary>
        /// Teammate whose special was used most recently; null after the player's special or before
        /// any special, which routes cooldown reduction to the player.
        /// </summary>
        private Teammate lastUsedSpecial;

        private void Start()
        {
            // Unsubscribing later with a new delegate still works, because delegates over the same
            // target and method compare equal.
            InventoryManager.instance.OnInventoryChanged += new Action<string, double>(OnInventoryChanged);
            OpponentManager.instance.OnOpponentKnockedOut += OpponentKnockedOut;
        }

        private void OnDestroy()
        {
            // Guards against either manager being gone at teardown before unsubscribing.
            if(InventoryManager.instance != null)
                InventoryManager.instance.OnInventoryChanged -= new Action<string, double>(OnInventoryChanged);
            if(OpponentManager.instance != null)
                OpponentManager.instance.OnOpponentKnockedOut -= OpponentKnockedOut;
        }

        public void AttachSaveListeners()
        {
            // Loading is hooked to the late-load phase, so the teammate and passive-skill data
            // used by LoadFromSaveState is already present.
            SaveManager.instance.OnSaveStateLoadLateLoad += new Action<ISaveState>(LoadFromSaveState);
            SaveManager.instance.OnSaveStateSaveStarted += new Action<ISaveState>(SaveToSaveState);
        }

        public void LoadFromSaveState(ISaveState saveState)
        {
            // Identifiers are in slot order; a missing key yields null and leaves the roster
            // untouched.
            List<string> active = saveState.ValueOrDefault<List<string>>(ActiveTeammatesSaveKey, null, "general");

            if (active != null)
            {
                for (int i = 0; i < active.Count; i++)
                {
                    string identifier = active[i];

                    // Unknown identifiers are skipped; later ones still get hired, and
                    // HireTeammate appends any slot at or past the end, so the order is kept.
                    Models.Teammate teammate =
                        TeammateManager.instance.TeammateForIdentifier(identifier);
                    if (teammate != null)
                    {
                        // loading=true skips the level-up to the slot minimum and the hire
                        // analytics.
                        HireTeammate(teammate, i, true, false);

                        // Time since the special was used is cooldown minus remaining cooldown;
                        // for example cooldown 60 s with 50 s left gives 10 s, and a 30 s duration
                        // leaves 20 s, so the special is reapplied with that remaining length.
                        double timeSinceUsedSpecial = teammate.SpecialCooldown(true, true) - teammate.SpecialCooldownRemaining();
                        double durationRemaining = teammate.SpecialDuration(true, true) - timeSinceUsedSpecial;

                        if (durationRemaining > 0)
                        {
                            ApplyTeammateSpecial(teammate, true);
                        }
                    }
                }
            }

            PassiveSkillManager.instance.SetPassiveSkillsFor("player", true, -1);
            // Stored as a double and narrowed to float; absent means no boss-only mode.
            bossOnlyTimeRemaining = (float)saveState.ValueOrDefault<double>(BossOnlyTimeRemainingKey, 0, "general");
        }

        public void SaveToSaveState(ISaveState saveState)
        {
            List<string> active = new List<string>();

            for (int i = 0; i < teammates.Count; i++)
            {
                // Only identifiers are saved, in slot order, so the load can rebuild the same
                // slots.
                active.Add(teammates[i].Identifier);
            }

            saveState.SetValue(ActiveTeammatesSaveKey, active, "general");
            saveState.SetValue(BossOnlyTimeRemainingKey, bossOnlyTimeRemaining, "general");
        }

        private void Update()
        {
            // Combat waits for the save to finish loading, for the pause flag to clear and for any
            // guide dialog to close.
            if (!SaveManager.instance.LoadingFinished)
            {
                return;
            }

            if (CombatPaused)
            {
                return;
            }

            if(GuideManager.instance.GetActiveCharacterDialog() != null)
            {
                return;
            }

            // The whole accumulated time, which can exceed 0.2 s on slow frames, goes to one
            // CombatLoop call, and the counter then restarts at zero, so no remainder carries
            // over.
            elapsed += Time.deltaTime;

            if (elapsed >= CombatTick)
            {
                CombatLoop(elapsed);
                elapsed = 0;
            }

            // At most one auto tap per frame, with the surplus kept by subtraction: rate 0.5 s and
            // 0.6 s gathered gives one tap with 0.1 s carried.
            if (autoTapRate > 0)
            {
                autoTapElapsed += Time.deltaTime;

                if (autoTapElapsed >= autoTapRate)
                {
                    CombatManager.instance.PlayerAttack();
                    autoTapElapsed -= (float)autoTapRate;
                }
            }
        }

        private void CombatLoop(float elapsed)
        {
            // Forces the game type to be reread each tick, so the cache other callers use is at
            // most one tick old.
            bool inSurvivalMode = InSurvivalGameType(true);

            // Heals once per configured cooldown and subtracts the cooldown so any surplus carries
            // to the next heal; the literal 1 is an int, so the count overload runs.
            healTimeElapsed += elapsed;
            if(healTimeElapsed >= ConfigManager.instance.TeammateHealCooldown)
            {
                healTimeElapsed -= (float)ConfigManager.instance.TeammateHealCooldown;

                // In survival neither teammates nor the player heal, though OnTeammatesHealed
                // still fires.
                bool healTeammates = !inSurvivalMode;
                bool healPlayer = !inSurvivalMode;
                HealTeammates(1, healTeammates, healPlayer);
            }
            
            for (int i = 0; i < teammates.Count; i++)
            {
                Teammate teammate = teammates[i];

                // Knocked-out teammates recover over time only outside survival; in survival they
                // stay down.
                if (teammate.IsKnockedOut())
                {
                    if(!inSurvivalMode)
                    {
                        UpdateTeammateKnockoutStatus(teammate, elapsed);
                    }
                }
                else
                {
                    // An attack is started when the returned timer value reaches zero or below;
                    // the timer advances even while TeammatesPaused.
                    double timeSinceAttack = teammate.UpdateTimeSinceAttack(elapsed);

                    if (timeSinceAttack <= 0 && !TeammatesPaused)
                    {
                        TeammateAttack(teammate);
                    }
                }

                // Special cooldowns advance for every roster member, knocked out or not.
                teammate.UpdateTimeSinceUsedSpecial(elapsed);
            }

            Player.UpdateTimeSinceUsedSpecial(elapsed);

            if (Player.IsKnockedOut())
            {
                if(!inSurvivalMode)
                {
                    UpdateTeammateKnockoutStatus(Player, elapsed);
                }
            }

            // False when the opponent was just knocked out, the boss timer ran out or the opponent
            // is stunned; in those cases the opponent does not attack this tick.
            bool opponentActive = CheckOpponentState(elapsed);

            if (opponentActive)
            {
                double opponentTimeSinceAttack = OpponentManager.instance.CurrentOpponent.UpdateTimeSinceAttack(elapsed);

                if (opponentTimeSinceAttack <= 0 && !OpponentPaused)
                {
                    OpponentAttack();
                }
            }

            autoTapRate = BoostManager.instance.GetConstantValue(PlayerAutoTapConstant, 0);
        }

        /// <summary>
        /// Returns the cached game type unless forced or still UNSET; GetTeamDPS and TimeWarp call
        /// it without forcing.
        /// </summary>
        public bool InSurvivalGameType(bool bForceUpdate = false)
        {
            if (bForceUpdate || _cachedCurrentGameType == GAME_TYPE.UNSET)
            {
                _cachedCurrentGameType = CurrentGameType;
            }

            return _cachedCurrentGameType == GAME_TYPE.SURVIVAL;
        }

        private void HealTeammates(float elapsed, bool healTeammates, bool healPlayer)
        {
            // Converts seconds into whole heal cycles, dropping the remainder: a 5 s cooldown and
            // 23 s gives 4 heals.
            int times = (int)(elapsed / (float)ConfigManager.instance.TeammateHealCooldown);

            HealTeammates(times, healTeammates, healPlayer);
        }

        /// <summary>
        /// Heals every unlocked, standing, damaged teammate known to the teammate manager, not only
        /// those on the roster.
        /// </summary>
        private void HealTeammates(int times, bool healTeammates, bool healPlayer)
        {
            if (healTeammates)
            {
                List<Teammate> allTeammates = TeammateManager.instance.GetAllTeammates();
                for(int i = 0; i < allTeammates.Count; ++i)
                {
                    Teammate teammate = allTeammates[i];

                    if(teammate.IsUnlocked() && 
                       !teammate.IsKnockedOut() &&
                       teammate.SustainedDamage > 0)
                    {
                        // Each cycle removes a fixed share of total health, clamped at zero: share
                        // 0.1, health 500 and 4 cycles remove 200.
                        teammate.SustainedDamage = Math.Max(0, teammate.SustainedDamage - ConfigManager.instance.TeammateHealPercentage * teammate.TotalHealth(true, true) * times);
                    }
                }
            }

            if (healPlayer && !Player.IsKnockedOut() && Player.SustainedDamage > 0)
            {
                Player.SustainedDamage = Math.Max(0, Player.SustainedDamage - ConfigManager.instance.PlayerHealPercentage * Player.TotalHealth(true, true) * times);
            }

            // Fires even when nothing was healed or both flags were false.
            if(OnTeammatesHealed != null)
            {
                OnTeammatesHealed();
            }
        }

        // api

        public List<Teammate> GetTeammates()
        {
            // Returns a copy, so callers cannot change the roster through it.
            return new List<Teammate>(teammates);
        }

        public Teammate GetTeammate(int index)
        {
            // An index at or past the end gives null, the same as an empty slot.
            if (index < teammates.Count)
            {
                return teammates[index];
            }

            return null;
        }

        // private

        private void SetTeammateAffinities(Teammate teammate, bool enable = true)
        {
            // Runs or cancels affinity boosts in both directions between the given teammate and
            // every other roster member, so it must run while the teammate's partners are still in
            // the list.
            for (int i = 0; i < teammates.Count; i++)
            {
                Teammate thisTeammate = teammates[i];

                // Prevent self-boosting.
                if (teammate == thisTeammate)
                {
                    continue;
                }

                Affinity toThisAffinity = teammate.GetAffinityForTeammate(thisTeammate.Identifier);
                if (toThisAffinity != null)
                {
                    if (enable)
                    {
                        BoostManager.instance.RunBoost(toThisAffinity.Boost);
                    }
                    else
                    {
                        BoostManager.instance.CancelBoost(toThisAffinity.Boost);
                    }
                }

                Affinity fromThisAffinity = thisTeammate.GetAffinityForTeammate(teammate.Identifier);
                if (fromThisAffinity != null)
                {
                    if (enable)
                    {
                        BoostManager.instance.RunBoost(fromThisAffinity.Boost);
                    }
                    else
                    {
                        BoostManager.instance.CancelBoost(fromThisAffinity.Boost);
                    }
                }
            }
        }

        /// <summary>
        /// The slot argument only matters when the roster is empty; otherwise the lowest roster
        /// level is returned, so levels 12, 7 and 9 give 7.
        /// </summary>
        public int MinLevelForSlot(int slot)
        {
            int minTeammateLevel = -1;
            for (int i = 0; i < teammates.Count; ++i)
            {
                if(minTeammateLevel < 0 || teammates[i].Level < minTeammateLevel)
                {
                    minTeammateLevel = teammates[i].Level;
                }
            }

            if(minTeammateLevel < 0)
            {
                return ConfigManager.instance.GetMinLevelForSlot(slot);
            }
            return minTeammateLevel;
        }

        /// <summary>
        /// Add a teammate to the roster.
        /// </summary>
        public void HireTeammate(Teammate teammate, int slot = 0, bool loading = false, bool speculative = false)
        {
            // Captured before replacement so the analytics can tell a new hire from a swap.
            Teammate prevTeammate = GetTeammate(slot);

            int minLevelForSlot = MinLevelForSlot(slot);
            // A new hire below the roster's lowest level is levelled up to it, except when loading
            // or speculating.
            if(!loading && !speculative && teammate.Level < minLevelForSlot)
            {
                TeammateManager.instance.LevelUpTeammate(teammate, minLevelForSlot, true, true);
            }

            // A slot at or past the end appends, so the resulting index can be smaller than the
            // requested slot.
            if (slot >= teammates.Count)
            {
                teammates.Add(teammate);
            }
            else
            {
                // The outgoing teammate's affinity boosts and passive skills are removed while it
                // is still in the list, so the pairings are found.
                SetTeammateAffinities(teammates[slot], false);
                PassiveSkillManager.instance.SetPassiveSkillsFor(teammates[slot].Identifier, false, int.MaxValue);

                // Reset whichever teammate currently in that slot.
                if (!speculative)
                {
                    teammates[slot].Reset();
                }

                // A null teammate is accepted only as speculative removal of the last slot; any
                // other case logs an error and returns without changing the list.
                if (teammate == null)
                {
                    if (!speculative || slot != teammates.Count - 1)
                    {
                        Debug.LogError("Hiring null teammate while not in speculative mode or not the last teammate");
                    }
                    else
                    {
                        teammates.Pop(slot);
                    }
                    return;
                }

                // Affinities for the newcomer are run after it is in the list; its own slot entry
                // is skipped as self.
                teammates[slot] = teammate;
            }
            SetTeammateAffinities(teammate, true);
            PassiveSkillManager.instance.SetPassiveSkillsFor(teammate.Identifier, true, speculative ? teammate.Level : -1);

            // Listeners get a read-only view of the roster and are not notified for speculative
            // changes.
            if(OnTeammatesChanged != null && !speculative)
            {
                OnTeammatesChanged(teammates.AsReadOnly());
            }

            if (!loading && !speculative)
            {
                if(prevTeammate == null)
                {
                    AnalyticsManager.instance.TagEvent("Teammate Hired",
                            new Dictionary<string, object>()
                            {
                                {"Identifier", teammate.Identifier }
                            });
                }
                else
                {
                    AnalyticsManager.instance.TagEvent("Teammate Swapped",
                            new Dictionary<string, object>()
                            {
                                {"Prev Identifier", prevTeammate.Identifier },
                                {"Identifier", teammate.Identifier }
                            });
                }
            }
        }

        /// <summary>
        /// Reset to an empty roster.
        /// </summary>
        public void Reset()
        {
            // Cancels the affinity boosts and passive skills of every roster member, then notifies
            // listeners with the current list.
            for (int i = 0; i < teammates.Count; i++)
            {
                Teammate teammate = teammates[i];
                SetTeammateAffinities(teammate, false);
                PassiveSkillManager.instance.SetPassiveSkillsFor(teammate.Identifier, false, -1);
            }

            if(OnTeammatesChanged != null)
            {
                OnTeammatesChanged(teammates.AsReadOnly());
            }
        }

        /// <summary>
        /// Sums the power of the roster members and, when asked, the player's; knocked-out members
        /// are included.
        /// </summary>
        public double TeamPower(bool includePlayer = true, bool applyBoosts = true, bool applyFinite = true)
        {
            double power = 0;

            for (int i = 0; i < teammates.Count; i++)
            {
                power += teammates[i].CalculatePower(applyBoosts, applyFinite);
            }

            if (includePlayer)
            {
                power += Player.CalculatePower(applyBoosts, applyFinite);
            }

            return power;
        }

        /// <summary>
        /// The player attacks the current opponent.
        /// </summary>
        /// <returns></returns>
        public double PlayerAttack()
        {
            // A knocked-out player deals nothing, and no event, record or timestamp is produced.
            if (Player.IsKnockedOut())
            {
                return 0;
            }

            // Damage is the player's damage adjusted by the type matchup against the current
            // opponent.
            double damage = Player.GetCombatantType().Attacks(OpponentManager.instance.CurrentOpponent.GetCombatantType(), Player.Damage());

            // SetAttacking reports whether this hit is critical; a critical hit multiplies by the
            // crit factor and counts toward the crit record.
            bool critical = Player.SetAttacking();
            if (critical)
            {
                damage *= Player.CritDamage();
                AchievementManager.instance.UpdateRecord(CritRecordKey, 1);
            }

            // Unlike teammate attacks, player taps damage the opponent at once instead of being
            // stored.
            DamageOpponent(damage, false, Player);

            if (OnPlayerAttack != null)
            {
                OnPlayerAttack(damage, critical);
            }

            mostRecentAttackTimes.Enqueue(DateTime.Now);

            return damage;
        }

        /// <summary>
        /// Has no knockout check; the damage is stored under the player's identifier and lands when
        /// ApplyDamageToOpponent is called for the player.
        /// </summary>
        public double UsePlayerSpecial()
        {
            double damage = Player.GetCombatantType().Attacks(OpponentManager.instance.CurrentOpponent.GetCombatantType(), Player.Damage() * Player.SpecialDamageModifier());
            Player.SetUsingSpecial();
            CacheDamageToOpponent(Player, damage, true);
            // ApplyPlayerSpecial reads lastUsedSpecial, so it must run before that field is reset
            // to null.
            ApplyPlayerSpecial();
            lastUsedSpecial = null;
            AchievementManager.instance.UpdateRecord(SigMoveRecordKey, 1);

            if (OnPlayerUsedSpecial != null)
            {
                OnPlayerUsedSpecial(damage);
            }

            return damage;
        }

        /// <summary>
        /// The teammate attacks the current opponent.
        /// </summary>
        /// <param name="teammate"></param>
        /// <returns></returns>
        private double TeammateAttack(Teammate teammate)
        {
            double damage = teammate.GetCombatantType().Attacks(OpponentManager.instance.CurrentOpponent.GetCombatantType(), teammate.Damage());

            bool critical = teammate.SetAttacking();
            if (critical)
            {
                damage *= teammate.CritDamage();
                AchievementManager.instance.UpdateRecord(CritRecordKey, 1);
            }

            // Stored, not applied; it reaches the opponent only through ApplyDamageToOpponent for
            // this teammate.
            CacheDamageToOpponent(teammate, damage, false);

            if (OnTeammateAttack != null)
            {
                OnTeammateAttack(teammate, damage, critical);
            }

            return damage;
        }

        public double UseTeammateSpecial(Teammate teammate)
        {
            // Special damage scales with the whole team's DPS times this teammate's modifier, not
            // with its own damage.
            double damage = teammate.GetCombatantType().Attacks
                (
                OpponentManager.instance.CurrentOpponent.GetCombatantType(),
                    teammate.SpecialDamageModifier() * GetTeamDPS()
                );
            teammate.SetUsingSpecial();
            CacheDamageToOpponent(teammate, damage, true);
            // The effect is applied before lastUsedSpecial is updated, so a cooldown-reduction
            // special helps the previous user and not itself.
            ApplyTeammateSpecial(teammate);
            lastUsedSpecial = teammate;
            AchievementManager.instance.UpdateRecord(SigMoveRecordKey, 1);

            if (OnTeammateUsedSpecial != null)
            {
                OnTeammateUsedSpecial(teammate, damage);
            }

            return damage;
        }

        /// <summary>
        /// Callers pass only knocked-out combatants, so the revived event fires once, on the tick
        /// the knockout timer ends.
        /// </summary>
        private void UpdateTeammateKnockoutStatus(IAlliedCombatant teammate, float seconds)
        {
            teammate.UpdateTimeSinceKnockedOut(seconds);

            if (!teammate.IsKnockedOut())
            {
                if(OnTeammateRevived != null)
                {
                    OnTeammateRevived(teammate);
                }
            }
        }

        /// <summary>
        /// Revives at once, whatever game type is active.
        /// </summary>
        public void ReviveTeammate(IAlliedCombatant teammate)
        {
            teammate.Revive();

            if(OnTeammateRevived != null)
            {
                OnTeammateRevived(teammate);
            }
        }

        private bool CheckOpponentState(float elapsed)
        {
            Opponent currentOpp = OpponentManager.instance.CurrentOpponent;

            // The boss-only countdown runs only while a boss is being fought and the opponent is
            // not paused; reaching zero ends the mode.
            if(!OpponentPaused && currentOpp.IsBoss && bossOnlyTimeRemaining > 0)
            {
                bossOnlyTimeRemaining -= elapsed;

                if(bossOnlyTimeRemaining <= 0)
                {
                    EndBossOnly();
                }
            }

            // Knockout happens once recorded damage reaches total health; stored teammate damage
            // that has not been applied is not counted here.
            if (currentOpp.SustainedDamage >= currentOpp.TotalHealth)
            {
                OpponentManager.instance.KnockoutOpponent(currentOpp.SustainedDamage, currentOpp.TotalHealth);
                
                // Clear the damage we have to apply because that was assigned to a now knocked-out opponent
                cachedOppDamageToTeammates.Clear();

                // If the next opponent is a boss, its timeout starts from zero.
                Opponent currentOppNow = OpponentManager.instance.CurrentOpponent;
                if(currentOppNow.IsBoss)
                {
                    bossTimeElapsed = 0;
                }

                return false;
            }

            if (currentOpp.IsBoss)
            {
                if(!OpponentPaused)
                {
                    bossTimeElapsed += elapsed;
                }

                // When the boss outlasts its time limit the opponent wins, the timer resets and
                // the timeout event fires.
                if (bossTimeElapsed >= TimeToDefeatBoss())
                {
                    bossTimeElapsed = 0;

                    OpponentManager.instance.OpponentVictory();

                    if (OnTimeToDefeatBossElapsed != null)
                    {
                        OnTimeToDefeatBossElapsed();
                    }

                    return false;
                }
            }
            else
            {
                // Facing a non-boss clears any leftover boss time.
                if (bossTimeElapsed > 0)
                {
                    bossTimeElapsed = 0;
                }
            }

            return !currentOpp.IsStunned();
        }

        // Opponents attack a single combatant at a time
        private void OpponentAttack()
        {
            // Candidates are the player first, then roster members, skipping anyone knocked out;
            // Unity's integer Random.Range excludes the maximum, so each candidate is equally
            // likely.
            List<IAlliedCombatant> combatants = new List<IAlliedCombatant>();
            if (!Player.IsKnockedOut())
            {
                combatants.Add(Player);
            }
            for (int i = 0; i < teammates.Count; i++)
            {
                if (!teammates[i].IsKnockedOut())
                {
                    combatants.Add(teammates[i]);
                }
            }

            IAlliedCombatant combatant = null;
            if(combatants.Count > 0)
            {
                combatant = combatants[UnityEngine.Random.Range(0, combatants.Count)];
            }
            
            // With no living ally the opponent's attack timer is still reset, so it does not retry
            // every tick.
            if(combatant == null)
            {
                OpponentManager.instance.CurrentOpponent.SetAttacking();
                return;
            }

            double damage = OpponentManager.instance.CurrentOpponent.GetCombatantType().Attacks(combatant.GetCombatantType(), OpponentManager.instance.CurrentOpponent.Damage());
            // The defense constant changes the damage proportionally: a value of -0.25 leaves 75%
            // of the damage, and the default 0 leaves it unchanged.
            double resistedDamage = damage * (1 + BoostManager.instance.GetConstantValue("teammate_defense", 0.0, combatant.CombatantTypeId, combatant.Identifier));
            OpponentManager.instance.CurrentOpponent.SetAttacking();

            CacheDamageToTeammate(combatant, resistedDamage);

            if (OnOpponentAttack != null)
            {
                OnOpponentAttack.Invoke(new List<IAlliedCombatant>() { combatant }, new List<double>() { resistedDamage });
            }
        }

        /// <summary>
        /// Adds to any damage already stored for this ally, so several hits between applications
        /// are summed.
        /// </summary>
        private void CacheDamageToTeammate(IAlliedCombatant combatant, double damage)
        {
            double currentDamage;
            if (!cachedOppDamageToTeammates.TryGetValue(combatant.Identifier, out currentDamage))
            {
                cachedOppDamageToTeammates[combatant.Identifier] = damage;
            }
            else
            {
                cachedOppDamageToTeammates[combatant.Identifier] = currentDamage + damage;
            }
        }

        public void ApplyDamageToTeammates()
        {
            // Keys are copied first because removing entries while looping over the dictionary's
            // key collection would throw.
            List<string> keys = new List<string>(cachedOppDamageToTeammates.Keys);
            for (int i = 0; i < keys.Count; ++i )
            {
                string identifier = keys[i];
                double damage = cachedOppDamageToTeammates[identifier];

                cachedOppDamageToTeammates.Remove(identifier);

                // Identifiers matching neither the player nor a roster member are removed without
                // effect.
                if(identifier == Player.Identifier)
                {
                    // player
                    DamageTeammate(Player, damage);
                }
                else
                {
                    // teammates
                    for(int j = 0; j < teammates.Count; ++j)
                    {
                        if(teammates[j].Identifier.Equals(identifier))
                        {
                            DamageTeammate(teammates[j], damage);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Already knocked-out allies take no more damage.
        /// </summary>
        private void DamageTeammate(IAlliedCombatant teammate, double damage)
        {
            if (teammate.IsKnockedOut())
            {
                return;
            }

            // Damage is rounded to at least 1 before being added to the ally's damage.
            teammate.SustainedDamage += Round(damage);

            // A knockout triggers the survival failure check and a forced save; otherwise the
            // damaged event gets the unrounded value.
            if (teammate.SustainedDamage >= teammate.TotalHealth())
            {
                teammate.SetKnockedOut();

                if (OnTeammateKnockedOut != null)
                {
                    OnTeammateKnockedOut(teammate);
                }

                LiveEventsManager.instance.CheckSurvivalModeFailureMet();
                SaveManager.instance.Save(true);
            }
            else if(OnTeammateDamaged != null)
            {
                OnTeammateDamaged(teammate, damage);
            }
        }

        /// <summary>
        /// Sums damage per combatant; once any stored hit was a special, the entry stays marked
        /// special until cleared.
        /// </summary>
        private void CacheDamageToOpponent(IAlliedCombatant combatant, double damage, bool wasSpecial)
        {
            if (!cachedTeammateDamageToOpp.ContainsKey(combatant.Identifier))
            {
                cachedTeammateDamageToOpp[combatant.Identifier] = new CachedDamage(damage, wasSpecial);
            }
            else
            {
                cachedTeammateDamageToOpp[combatant.Identifier].AddDamage(damage, wasSpecial);
            }
        }

        /// <summary>
        /// Applies and then zeroes the stored total; with nothing stored or a zero total nothing
        /// happens.
        /// </summary>
        public void ApplyDamageToOpponent(IAlliedCombatant combatant)
        {
            CachedDamage cd;
            if(cachedTeammateDamageToOpp.TryGetValue(combatant.Identifier, out cd))
            {
                if (cd.damage > 0)
                {
                    DamageOpponent(cd.damage, cd.wasSpecial, combatant);
                    cachedTeammateDamageToOpp[combatant.Identifier].Clear();
                }
            }
        }

        /// <summary>
        /// Running total for one combatant: an attack of 40 then a special of 100 holds 140 marked
        /// special, so all of it is counted as special damage.
        /// </summary>
        private class CachedDamage
        {
            public double damage;
            public bool wasSpecial;

            public CachedDamage(double damage, bool wasSpecial)
            {
                this.damage = damage;
                this.wasSpecial = wasSpecial;
            }

            public void AddDamage(double damage, bool wasSpecial)
            {
                this.damage += damage;
                this.wasSpecial = this.wasSpecial || wasSpecial;
            }

            public void Clear()
            {
                this.damage = 0;
                this.wasSpecial = false;
            }
        }

        private void DamageOpponent(double damage, bool wasSpecial, IAlliedCombatant combatant)
        {
            Opponent currentOpp = OpponentManager.instance.CurrentOpponent;

            // Rounded to the nearest whole number with a floor of 1; Math.Round rounds halves to
            // even, so 12.5 becomes 12 and 0.3 becomes 1.
            double rounded = Round(damage);
            currentOpp.SustainedDamage += rounded;
            // Compares the exact runtime type, so only a Player instance counts toward the player
            // totals; everything else goes to the teammate totals.
            if(combatant.GetType() == typeof(Player))
            {
                if(wasSpecial)
                {
                    currentOpp.SustainedDamagePlayerSpecial += rounded;
                }
                else
                {
                    currentOpp.SustainedDamagePlayer += rounded;
                }
            }
            else
            {
                if(wasSpecial)
                {
                    currentOpp.SustainedDamageTeammatesSpecial += rounded;
                }
                else
                {
                    currentOpp.SustainedDamageTeammates += rounded;
                }
            }

            if (OnOpponentDamaged != null)
            {
                // The event and the damage record get the unrounded value.
                OnOpponentDamaged(damage, wasSpecial);
            }

            AchievementManager.instance.UpdateRecord("damage", damage);
        }

        private void ApplyTeammateSpecial(Teammate teammate, bool restore = false)
        {
            CombatantType combatantType = ConfigManager.instance.GetCombatentTypeById(teammate.CombatantTypeId);
            string customEffect = combatantType.CustomTeammateEffect();
            // "last_used_special_cooldown_reduction" is the only custom effect handled; any other
            // name throws.
            if (customEffect != null)
            {
                if (customEffect.Equals("last_used_special_cooldown_reduction"))
                {
                    if (lastUsedSpecial != null &&
                        lastUsedSpecial.SpecialCooldownRemaining() > 0)
                    {
                        // Advances the previous user's cooldown by strength times its full
                        // cooldown: strength 0.25 and an 80 s cooldown skip 20 s.
                        lastUsedSpecial.UpdateTimeSinceUsedSpecial(teammate.SpecialStrength(true, true) * lastUsedSpecial.SpecialCooldown(true, true));
                    }
                    else if(lastUsedSpecial == null &&
                            Player.SpecialCooldownRemaining() > 0)
                    {
                        Player.UpdateTimeSinceUsedSpecial(teammate.SpecialStrength(true, true) * combatantType.PlayerSpecialCooldown(true, true));
                    }
                }
                else
                {
                    throw new Exception("Unrecognized custom special effect");
                }
            }
            else
            {
                // Without a custom effect the special is a boost from the teammate's combatant
                // type.
                Boost boost = combatantType.GetTeammateEffectBoost(teammate, true, true);

                if(restore)
                {
                    // When restoring after a load, only the unexpired part of the duration is run;
                    // a negative result becomes float.Epsilon, so the boost ends almost at once.
                    boost.Duration = teammate.SpecialDuration(true, true) - (teammate.SpecialCooldown(true, true) - teammate.SpecialCooldownRemaining());
                    if(boost.Duration < 0)
                    {
                        boost.Duration = float.Epsilon;
                    }
                }

                BoostManager.instance.RunBoost(boost);
            }
        }

        /// <summary>
        /// Same rule as the teammate version, with strength and cooldown taken from the player's
        /// combatant type.
        /// </summary>
        private void ApplyPlayerSpecial()
        {
            CombatantType combatantType = ConfigManager.instance.GetCombatentTypeById(Player.CombatantTypeId);
            string customEffect = combatantType.CustomPlayerEffect();
            if (customEffect != null)
            {
                if (customEffect.Equals("last_used_special_cooldown_reduction"))
                {
                    if (lastUsedSpecial != null &&
                        lastUsedSpecial.SpecialCooldownRemaining() > 0)
                    {
                        lastUsedSpecial.UpdateTimeSinceUsedSpecial(combatantType.PlayerSpecialStrength(true, true) * lastUsedSpecial.SpecialCooldown(true, true));
                    }
                    else if (lastUsedSpecial == null &&
                            Player.SpecialCooldownRemaining() > 0)
                    {
                        Player.UpdateTimeSinceUsedSpecial(combatantType.PlayerSpecialStrength(true, true) * combatantType.PlayerSpecialCooldown(true, true));
                    }
                }
                else
                {
                    throw new Exception("Unrecognized custom special effect");
                }
            }
            else
            {
                Boost boost = combatantType.GetPlayerEffectBoost(true, true);

                BoostManager.instance.RunBoost(boost);
            }
        }

        /// <summary>
        /// Sums roster DPS without the player; knocked-out teammates are left out only in survival,
        /// using the cached game type.
        /// </summary>
        public double GetTeamDPS(bool applyBoosts = true, bool applyFinite = true)
        {
            bool inSurvivalMode = CombatManager.instance.InSurvivalGameType(false);

            double dps = 0;

            for (int i = 0; i < teammates.Count; i++)
            {
                if(inSurvivalMode && teammates[i].IsKnockedOut())
                {
                    continue;
                }

                dps += teammates[i].DamagePerSec(applyBoosts, applyFinite);
            }

            return dps;
        }

        public double GetPlayerEstimatedDPS(bool applyBoosts = true, bool applyFinite = true)
        {
            // Damage divided by the expected time between taps: 50 damage with a 0.25 s cooldown
            // estimates 200 per second.
            return Player.Damage(Player.Level, applyBoosts, applyFinite) * (1.0 / ConfigManager.instance.PlayerExpectedAttackCooldown);
        }

        public double GetBossTimeRemaining()
        {
            return TimeToDefeatBoss() - bossTimeElapsed;
        }

        public double TimeToDefeatBoss()
        {
            // Base limit scaled by one plus the boss's time constant: 30 s with a constant of 0.5
            // gives 45 s; it always uses the current boss, even while facing a non-boss.
            return ConfigManager.instance.CurrentOpponentConfig.TimeToDefeatBoss * (1.0 + BoostManager.instance.GetConstantValue(TimeToDefeatBossConstant, 0, OpponentManager.instance.CurrentBoss.CombatantTypeId, OpponentManager.instance.CurrentBoss.Identifier));
        }

        public float GetBossOnlyTimeRemaining()
        {
            return bossOnlyTimeRemaining;
        }

        public bool BossOnlyActive()
        {
            return GetBossOnlyTimeRemaining() > 0;
        }

        /// <summary>
        /// Starting from no remaining time enters the fail loop and zeroes the defeat count; adding
        /// to a running timer only extends it, so 10 s plus 60 s gives 70 s.
        /// </summary>
        public void AddBossOnlyTime(float additionalOnlyBossTime)
        {
            if(bossOnlyTimeRemaining <= 0)
            {
                bossOnlyTimeRemaining = 0;
                OpponentManager.instance.EnterFailLoop();
                BossOnlyNumDefeated = 0;
            }
            bossOnlyTimeRemaining += additionalOnlyBossTime;
        }

        public void EndBossOnly()
        {
            // The end banner is shown only if at least one boss fell during the mode; both
            // counters are cleared either way.
            if (BossOnlyNumDefeated > 0)
            {
                SceneSingleton<BigTextManager>.instance.EnqueueTerm(null, Color.white, BigTextManager.EpicStyle.BossOnlyEnd, false, false, 0.1f, EpicElement.EndAnimation.FadeOutAndSlideUp);
            }

            BossOnlyNumDefeated = 0;
            bossOnlyTimeRemaining = 0;
        }

        private void OnInventoryChanged(string currency, double delta)
        {
            // Only positive deltas count, so a reset that reports a non-positive change does not
            // trigger it again.
            if(currency == BOSS_ONLY_TIME_CURRENCY_ID && delta > 0)
            {
                AddBossOnlyTime((float)delta);
                InventoryManager.instance.ResetInventoryOfItem(BOSS_ONLY_TIME_CURRENCY_ID);
            }
        }

        private void OpponentKnockedOut(Opponent opponent, double reward)
        {
            // Counts boss knockouts only while boss-only time remains.
            if (BossOnlyActive() && opponent.IsBoss)
            {
                BossOnlyNumDefeated++;
            }
        }

        /// <summary>
        /// With simulate set nothing happens; otherwise offline time is applied as whole heal
        /// cycles and timer advances, with no attacks simulated.
        /// </summary>
        public void TimeWarp(double seconds, bool simulate)
        {
            if(!simulate)
            {
                bool inSurvivalMode = InSurvivalGameType();
                bool healTeammates = !inSurvivalMode;
                bool healPlayer = !inSurvivalMode;
                // The float overload turns the seconds into whole heal cycles.
                HealTeammates((float)seconds, healTeammates, healPlayer);

                Player.UpdateTimeSinceUsedSpecial(seconds);
                // Advances timers for every unlocked teammate, not only roster members.
                List<Teammate> allTeammates = TeammateManager.instance.GetAllTeammates();
                for(int i = 0; i < allTeammates.Count; ++i)
                {
                    Teammate teammate = allTeammates[i];

                    if(!teammate.IsUnlocked())
                    {
                        continue;
                    }

                    teammate.UpdateTimeSinceAttack(seconds);
                    teammate.UpdateTimeSinceUsedSpecial(seconds);

                    // In survival a standing teammate whose damage strictly exceeds its health is
                    // knocked out; outside survival knocked-out teammates recover over the warped
                    // time.
                    if (!teammate.IsKnockedOut() && inSurvivalMode)
                    {
                        if(teammate.SustainedDamage > teammate.TotalHealth())
                        {
                            teammate.SetKnockedOut();
                        }
                    }
                    else if(teammate.IsKnockedOut() && !inSurvivalMode)
                    {
                         UpdateTeammateKnockoutStatus(teammate, (float)seconds);
                    }
                }

                // The same survival knockout and normal recovery rules are applied to the player.
                if (!Player.IsKnockedOut() && inSurvivalMode)
                {
                    if(Player.SustainedDamage > Player.TotalHealth())
                    {
                        Player.SetKnockedOut();
                    }
                }
                else if (Player.IsKnockedOut() && !inSurvivalMode)
                {
                    UpdateTeammateKnockoutStatus(Player, (float)seconds);
                }

                if(OnTimeWarped != null)
                {
                    OnTimeWarped(seconds);
                }
            }
        }

        private double Round(double v)
        {
            // Every hit counts for at least 1: 0.4 becomes 1 and 7.6 becomes 8.
            return Math.Max(1, Math.Round(v));
        }

        public float AttacksPerSecond()
        {
            DateTime now = DateTime.Now;

            // With fewer than two taps recorded the rate is 0.
            if(mostRecentAttackTimes.Count < 2)
            {
                return 0;
            }

            int n = mostRecentAttackTimes.Count;
            float spacings = 2;

            // Walks from oldest to newest, dropping taps older than 2 s until one falls inside
            // that window, whose age becomes the divisor: ages 5, 1.5, 1.0 and 0.5 s leave 3 taps
            // over 1.5 s, so 2 per second.
            foreach(DateTime mostRecentAttackTime in mostRecentAttackTimes)
            {
                float timespan = (float)now.Subtract(mostRecentAttackTime).TotalSeconds;
                if(timespan > spacings)
                {
                    n -= 1;
                }
                else
                {
                    spacings = timespan;
                    break;
                }
            }

            float atkPerSec = n / spacings;
            return atkPerSec;
        }
    }
}
