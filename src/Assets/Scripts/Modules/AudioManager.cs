/*
 * Central sound hub for the game, kept as a singleton: it plays one-shot effects from a shared
 * pool of AudioSources, runs the background music, and picks voice-over lines in response to game
 * events. Awake builds the pool, then takes one source for looping music and two for voice-over.
 * Start starts the music and a coroutine that runs every frame and switches between the default
 * track, replacement music and temporary background clips, fading between them. AttachListeners
 * must be called from outside: it loads the voice-over table and subscribes to game events. Some
 * subscriptions wait until the MainGUI scene is loaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using IdleEngine.Modules;
using System.Text;
using System.Globalization;
using IdleEngine.Models;

public class AudioManager : Singleton<AudioManager> {
	/// <summary>
	/// Values follow Unity's AudioSource.priority scale, where 0 is the most important and 256 the
	/// least. SpamPriority marks frequent sounds such as taps, which are the first to be cut off.
	/// </summary>
	public const int SpamPriority = 255;
	public const int NormalPriority = 128;
	public const int HighPriority = 1;
	
	/// <summary>
	/// Pool of sources shared by PlaySound. The music source and the two voice-over sources are
	/// taken out of it with Pop in Awake.
	/// </summary>
	List<AudioSource> audioPool;
	AudioSource backgroundSource;
	/// <summary>
	/// Source currently playing the temporary background clip. PlaySound and the EffectVolume
	/// setter skip it so it is not reused or turned down.
	/// </summary>
	AudioSource userBackgroundSource;
	/// <summary>
	/// Temporary background clip waiting to be played or now playing. _BackgroundLoop clears it and
	/// unloads its audio data once a non-looping play finishes.
	/// </summary>
	AudioClip userBackgroundClip;
	/// <summary>
	/// Replacement for bgm. When it is null, _BackgroundLoop falls back to bgm.
	/// </summary>
	AudioClip userBackgroundMusic;
	float userBackgroundFade = 0.5f;
	bool userBackgroundLoop;

	public AudioClip bgm;
	public AudioClip titleTrack;
	public AudioClip cardOpeningMusic;
	public List<AudioClip> abilityRelease;
	public List<AudioClip> bossAttack;
	public List<AudioClip> tapSounds;
	public List<AudioClip> teammateAttackSounds;
	public List<AudioClip> teammateCritSounds;
	public List<AudioClip> maleHitSounds;
	public List<AudioClip> femaleHitSounds;
	public List<AudioClip> crowdBoos;
	public List<AudioClip> crowdCheers;
	public List<AudioClip> passiveSkillUnlockSounds;
	public AudioClip bossRoarFemale;
	public AudioClip bossRoarMale;
	public AudioClip briefcaseSpawn;
	public AudioClip briefcaseLoop;
	public AudioClip briefcaseOpen;
	public AudioClip briefcaseGlow;
	public AudioClip cardSliding;
	public AudioClip cardFlip;
	public AudioClip cardUnlock3;
	public AudioClip cardUnlock4;
	public AudioClip cardUpgrade;
	public AudioClip cashEarned;
	public AudioClip challengerIntro;
	public AudioClip challengerLoss;
	public AudioClip challengerWin;
	public AudioClip crowdYes;
	public AudioClip dailyRewardIntro;
	public AudioClip eventPointEarned;
	public AudioClip goldEarned;
	public AudioClip idleCashCollect;
	public AudioClip idleCashDouble;
	public AudioClip idleCashMax;
	public AudioClip idleCashPileup;
	public AudioClip jeritronExtend;
	public AudioClip jeritronPowerOn;
	public AudioClip jeritronUpgrade;
	public AudioClip levelUp;
	public AudioClip menuTap;
	public AudioClip packOpening;
	public AudioClip perkPointEarned;
	public AudioClip perkPointSpent;
	public AudioClip powerTick;
	public AudioClip prestigeCharge;
	public AudioClip pyro;
	public AudioClip ringBell;
	public AudioClip shardTick;
	public AudioClip spinLoop;
	public AudioClip spinFinished;
	public AudioClip starUpgrade;
	public AudioClip textSlide;
    public const float backgroundVolumeDefault = 0.3f;
    public const float effectVolumeDefault = 0.6f;

    /// <summary>
    /// Applies the new level to both music sources at once. Effect sources keep their own level.
    /// </summary>
    public float BackgroundVolume { get { return backgroundVolume; } set { backgroundVolume = value; backgroundSource.volume = backgroundVolume; userBackgroundSource.volume = backgroundVolume; } }
	float backgroundVolume = 0.4f;
    /// <summary>
    /// Sets every pooled source except the temporary background source to the new level. Voice-over
    /// sources are only switched fully on (1) or off (0) and are not scaled.
    /// </summary>
    public float EffectVolume { get { return effectVolume; } set { effectVolume = value; for (int i = 0; i < audioPool.Count; i++) { if(audioPool[i] != userBackgroundSource) { audioPool[i].volume = effectVolume; } } for(int i = 0; i < voSources.Count; i++) { voSources[i].volume = effectVolume > 0 ? 1 : 0; } } }
	float effectVolume = effectVolumeDefault;
	bool muted;

	bool teamCompositionChanged;
	List<Teammate> previousTeamComp;

	/// <summary>
	/// Voice-over rows grouped by event id, filled by LoadVoiceClips.
	/// </summary>
	Dictionary<string, List<VoiceOverClip>> voiceOverClips = new Dictionary<string, List<VoiceOverClip>>();
	List<AudioSource> voSources = new List<AudioSource>();
	/// <summary>
	/// Time at which each speaker is free to speak again. Every speaker found in the table gets an
	/// entry, starting at MinValue.
	/// </summary>
	Dictionary<string, System.DateTime> speakerAvailability = new Dictionary<string, System.DateTime>();
	/// <summary>
	/// Earliest time a voice-over line not marked "high" may start. Set after each voice-over as
	/// clip length plus the configured gap.
	/// </summary>
	System.DateTime nextVO = System.DateTime.MinValue;
	bool debugVO = false;

	protected override void Awake() {
		base.Awake();
		
		// A stored flag greater than 0 means enabled. Enabled music uses the 0.3 default rather
		// than the 0.4 field initializer. With no stored key, the initializers stay.
		if(PlayerPrefs.HasKey("MusicEnabled")) {
			backgroundVolume = PlayerPrefs.GetInt("MusicEnabled", 1) > 0 ? backgroundVolumeDefault : 0;
        }
		if(PlayerPrefs.HasKey("SFXEnabled")) {
            effectVolume = PlayerPrefs.GetInt("SFXEnabled", 1) > 0 ? effectVolumeDefault : 0;
        }

        audioPool = new List<AudioSource>(32);
		audioPool.AddRange(GetComponents<AudioSource>());
		// StartCoroutine runs the routine up to its first yield right away, so one extra source
		// joins the pool before the volume loop below.
		StartCoroutine(PopulateAdditionalSources());
		
		// Adjust base pool volume
		for(int i = 0; i< audioPool.Count; i++) {
			audioPool[i].volume = effectVolume;
		}
		
		// The music source gets priority 0 so no other sound can take it over.
		backgroundSource = audioPool.Pop();
		backgroundSource.priority = 0;
		backgroundSource.loop = true;
		backgroundSource.clip = bgm;
		backgroundSource.volume = backgroundVolume;

        // Voice-over gets two dedicated sources, so at most two lines can overlap.
        voSources.Add(audioPool.Pop());
        voSources.Add(audioPool.Pop());
        for(int i = 0; i < voSources.Count; i++) {
            voSources[i].volume = effectVolume > 0 ? 1 : 0;
        }
    }

    private void Start() {
        backgroundSource.Play();
        // Fade time 0 means the title track replaces the music with no fade-out.
        PlayBackgroundClip(titleTrack, false, 0f);
		StartCoroutine(_BackgroundLoop());
    }

	IEnumerator PopulateAdditionalSources() {
		// Adds one source per frame so the pool does not grow all in one frame. Both sides of the
		// condition change on every pass as Count grows.
		for(int i = 0; i < (audioPool.Capacity - audioPool.Count); i++) {
			AudioSource source = gameObject.AddComponent<AudioSource>();
			source.playOnAwake = false;
			audioPool.Add(source);
			yield return null;
		}
	}
	
	/// <summary>
	/// Runs forever, once per frame. It fades out the music whenever a temporary clip is waiting or
	/// the music track must change. It then plays temporary clips until none are left, swaps in the
	/// right music track and fades it back in.
	/// </summary>
	IEnumerator _BackgroundLoop() {
		while(true) {
			// True when the track on the music source is neither the replacement music nor, if
			// there is none, bgm.
			bool newBgm = backgroundSource.clip != (userBackgroundMusic == null ? bgm : userBackgroundMusic);
			
			// Fade out the current background
			if((userBackgroundClip != null || muted || newBgm) && backgroundSource.volume > 0) {
				yield return StartCoroutine(FadeOut(backgroundSource, userBackgroundFade));
			}
			
			// Loop through non-standard background
			while(userBackgroundClip != null && !muted) {
				backgroundSource.Pause();
				
				// Priority 0 and isEffect false mean the clip plays at music volume and still
				// plays when effects are muted.
				userBackgroundSource = PlaySound(userBackgroundClip, 0, userBackgroundLoop, false, 1f, false);
				// Leaves the wait when playback ends, or when PlayBackgroundClip clears or
				// replaces the clip.
				while(userBackgroundSource.isPlaying && userBackgroundClip != null && userBackgroundClip == userBackgroundSource.clip && !muted) {
					yield return null;
				}
				
				// if done, unload the clip
				if(userBackgroundSource.isPlaying) {
					yield return StartCoroutine(FadeOut(userBackgroundSource, userBackgroundFade));
					userBackgroundSource.Stop();
					
				} else if(userBackgroundClip != null) {
					userBackgroundClip.UnloadAudioData();
					userBackgroundClip = null;
				}
			}
			
			newBgm = backgroundSource.clip != (userBackgroundMusic == null ? bgm : userBackgroundMusic);
			if(newBgm) {
				backgroundSource.Stop();
				backgroundSource.clip = userBackgroundMusic == null ? bgm : userBackgroundMusic;
				backgroundSource.Play();
			}
			
			// A volume of exactly 0 is left by FadeOut, so this marks music that was faded out
			// above and now needs to resume.
			if(backgroundSource.volume == 0 && !muted) {
				backgroundSource.UnPause();
				yield return StartCoroutine(FadeIn(backgroundSource, userBackgroundFade));
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Returns the source that was used, or null when effects are muted, when an exclusive clip is
	/// already playing, or when every source is busy with more important sounds.
	/// </summary>
	public AudioSource PlaySound(AudioClip clip, int priority = NormalPriority, bool loop = false, bool exclusive = false, float pitch = 1, bool isEffect = true, bool randomizePitch = false) {
		AudioSource selectedSource = null;

        if(isEffect && effectVolume == 0) {
            return selectedSource;
        }

		for(int i = 0; i < audioPool.Count; i++) {
			// If exclusive is called out, make sure the clip isn't already playing
			if(exclusive && audioPool[i].isPlaying && audioPool[i].clip == clip) {
				return null;
			}

			// don't change the source attached to the background
			if(audioPool[i] == userBackgroundSource) {
				continue;
			}
			
			// Play any currently unplayed sources
			if(!audioPool[i].isPlaying) {
				selectedSource = audioPool[i];
				continue;
			}
			
			/**
			 * Check priority - we should be able to either:
			 *  - Preempt the lowest priority sound or (if need be)
			 *  - Preempt the most recently played higher-priority sound)
			**/
			if(
				(selectedSource == null && audioPool[i].priority >= priority) || 
				(selectedSource != null && selectedSource.isPlaying && IsLowerPriority(audioPool[i], selectedSource))
			) {
				selectedSource = audioPool[i];
			}
		}
		
		if(selectedSource != null) {
			selectedSource.clip = clip;
			selectedSource.priority = priority;
			selectedSource.loop = loop;
			// A random pitch lies within ±10% of the requested pitch.
			selectedSource.pitch = randomizePitch ? pitch * UnityEngine.Random.Range(0.9f, 1.1f) : pitch;
			
			selectedSource.volume = isEffect ? EffectVolume : backgroundVolume;

            selectedSource.Play();
        }
		return selectedSource;
	}
	
	// Return true iff source priority is lower than source2
	bool IsLowerPriority(AudioSource source, AudioSource source2) {
		// We invert priority due to the semantic of priority range being 0-256 (Lower priority has a higher value)
		if(source.priority == source2.priority) {
			// For equal priority, the source further into its clip counts as less important.
			// source.time is the playback position in seconds.
			return source.time > source2.time;
		} else {
			return source.priority > source2.priority;
		}
	}
	
	/// <summary>
	/// Unlike the single-clip overload, this one returns null whenever effects are muted, even when
	/// isEffect is false. clips must not be empty, because an index into it is chosen at random.
	/// </summary>
	public AudioSource PlaySound(List<AudioClip> clips, int priority = NormalPriority, bool loop = false, bool exclusive = false, bool isEffect = true) {
        if(effectVolume == 0) {
            return null;
        }

        // Blocks the request if any clip in the list is playing on any pooled source, not just the
        // one that would be chosen.
        if(exclusive) {
			for(int i = 0; i < audioPool.Count; i++) {
				for(int j = 0; j < clips.Count; j++) {
					if(audioPool[i].isPlaying && audioPool[i].clip == clips[j]) {
						return null;
					}
				}
			}
		}
		
		// The int form of Random.Range excludes the maximum, so each clip has an equal chance.
		// Exclusivity is passed as false here because it was already checked above.
		return PlaySound(clips[UnityEngine.Random.Range(0, clips.Count)], priority, false, false, 1, isEffect); // don't ever loop multiple clips
	}

	/// <summary>
	/// Passing null stops the current temporary clip. _BackgroundLoop sees the cleared field and
	/// fades that clip out. A non-null clip is loaded first and only takes effect once loading
	/// ends.
	/// </summary>
	public void PlayBackgroundClip(AudioClip clip, bool loop = false, float fade = 0.5f) {
		if(userBackgroundClip != null && clip == null) {
			userBackgroundClip.UnloadAudioData();
			userBackgroundClip = null;
		} else if(clip != null) {
			StartCoroutine(LoadBackgroundClip(clip, loop, fade));
		}
	}
	
	/// <summary>
	/// Waits frame by frame while the clip's data is loading. On failure it logs and ends; the
	/// caller carries on either way.
	/// </summary>
	IEnumerator LoadClip(AudioClip clip) {
		clip.LoadAudioData();
		while(clip.loadState == AudioDataLoadState.Loading) {
			yield return null;
		}
		
		if(clip.loadState == AudioDataLoadState.Failed) {
			Debug.LogError("Failed to load " + clip);
			yield break;
		}
	}
	
	IEnumerator LoadBackgroundClip(AudioClip clip, bool loop, float fade) {
		yield return LoadClip(clip);
		
		// Setting these fields is the only signal _BackgroundLoop needs. The loop picks the clip
		// up on its next frame.
		userBackgroundClip = clip;
		userBackgroundLoop = loop;
		userBackgroundFade = fade;
    }

	/// <summary>
	/// Mirrors PlayBackgroundClip for the looping music track. _BackgroundLoop notices the changed
	/// field, fades out, swaps the track and fades back in.
	/// </summary>
	public void ChangeBackgroundMusic(AudioClip backgroundMusic) {
		if(backgroundMusic == null && userBackgroundMusic != null) {
			userBackgroundMusic.UnloadAudioData();
			userBackgroundMusic = null;
		} else if(backgroundMusic != null) {
			StartCoroutine(LoadBackgroundMusic(backgroundMusic));
		}
	}
	
	IEnumerator LoadBackgroundMusic(AudioClip backgroundMusic) {
		yield return LoadClip(backgroundMusic);
		
		userBackgroundMusic = backgroundMusic;
	}
	
	/// <summary>
	/// Matches on the assigned clip, not on whether it is playing. A stopped source that still
	/// holds the clip is also returned.
	/// </summary>
	public AudioSource GetSourcePlayingClip(AudioClip clip) {
		for(int i = 0; i < audioPool.Count; i++) {
			if(audioPool[i].clip == clip) {
				return audioPool[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Fades volume down in a straight line from its starting level. Example: time 0.5 and 0.25 s
	/// elapsed gives half the starting volume. With time 0 the loop is skipped and volume drops to
	/// 0 at once.
	/// </summary>
	private IEnumerator FadeOut(AudioSource source, float time = 0.5f) {
		if(source == null) {
			yield break;
		}
		
		float original = source.volume;
		float elapsed = 0;
		while(elapsed < time) {
			source.volume = (1-(elapsed / time)) * original;
			yield return null;
			elapsed += Time.deltaTime;
		}
		
		source.volume = 0;
	}
	
	private IEnumerator FadeIn(AudioSource source, float time = 0.5f) {
		if(source == null) {
			yield break;
		}
		
		float elapsed = 0;
		while(elapsed < time) {
			// Ramps toward the current backgroundVolume, read each frame, so a volume change
			// during the fade is followed.
			source.volume = (elapsed / time) * backgroundVolume;
			yield return null;
			elapsed += Time.deltaTime;
		}
		
		source.volume = backgroundVolume;
    }
    
    /// <summary>
    /// Needs the OpponentManager, CombatManager, PassiveSkillManager and PerkManager instances to
    /// exist when called. The voice table loads in the background, so events that fire before it
    /// finishes find no clips.
    /// </summary>
    public void AttachListeners() {
        StartCoroutine(LoadVoiceClips());
        OpponentManager.instance.OnOpponentKnockedOut += OnOpponentKnockedOut;
        OpponentManager.instance.OnOpponentChanged += OnOpponentChanged;
        OpponentManager.instance.OnOpponentVictory += OnOpponentVictory;

        CombatManager.instance.OnTeammateKnockedOut += OnTeammateKnockedOut;
        CombatManager.instance.OnTeammateUsedSpecial += OnTeammateUsedSpecial;
        CombatManager.instance.OnPlayerAttack += OnPlayerAttack;
        CombatManager.instance.OnPlayerUsedSpecial += OnPlayerUsedSpecial;
        CombatManager.instance.OnTeammateRevived += OnTeammateRevived;
        CombatManager.instance.OnOpponentAttack += OnOpponentAttacked;

        PassiveSkillManager.instance.OnPassiveSkillUnlocked += OnPassiveSkillUnlocked;
        PerkManager.instance.OnPerkLeveledUp += OnPerkLeveledUp;

        StartCoroutine(DelayedAttachListeners());
    }
    IEnumerator DelayedAttachListeners() {
        bool readyToGo = false;
        // Checks every half second until the MainGUI scene is loaded. The loop ends only through
        // the break, so it keeps waiting if the scene never loads.
        while (!readyToGo) {
            var UIScene = UnityEngine.SceneManagement.SceneManager.GetSceneByName("MainGUI");
            if (UIScene.IsValid() && UIScene.isLoaded) {
                break;
            }

            yield return new WaitForSeconds(0.5f);
        }

        CombatManager.instance.OnTeammatesChanged += OnTeammatesChanged;
        SceneSingleton<BottomMenu>.instance.OnTabChanged += OnTabChanged;
        GameController.instance.OnPrestigeAnimationBegin += OnPrestigeAnimationBegin;
        // The starting team is the baseline that OnTabChanged compares against to find new
        // teammates.
        previousTeamComp = CombatManager.instance.GetTeammates();
    }

    public void OnTeammatesChanged(IList<Teammate> tmts) {
        teamCompositionChanged = true;
    }
    public void OnTabChanged(BottomMenu.Tab tab) {
        // Plays a voice-over only when the tab state reports None. A team change made earlier is
        // remembered until then.
        if (SceneSingleton<BottomMenu>.instance.ActiveTab(true, false) == BottomMenu.Tab.None) {
            if (teamCompositionChanged) {
                var teammates = CombatManager.instance.GetTeammates();
                var scores = new Dictionary<string, double>();
                for (int i = 0; i < teammates.Count; i++) {
                    // A new teammate scores its Grade plus 100; one already on the team scores -1.
                    // Example: a new teammate of grade 3 scores 103. With no baseline yet, every
                    // teammate counts as new.
                    if (previousTeamComp == null || !previousTeamComp.Contains(teammates[i])) {
                        scores[teammates[i].Identifier] = teammates[i].Grade + 100;
                    } else {
                        scores[teammates[i].Identifier] = -1;
                    }
                }
                // Tries the team-combination line first, then a new-teammate line, and falls back
                // to the coach.
                if (!PlayVoiceOver("team_combination", scores) && !PlayVoiceOver("teammate_appearance", scores)) {
                    PlayVoiceOver("coach");
                }
                teamCompositionChanged = false;
                previousTeamComp = teammates;
            } else {
                PlayVoiceOver("coach");
            }
        }
    }
    public void OnOpponentKnockedOut(Opponent opp, double reward) {
        if(opp.IsBoss) {
            PlaySound(ringBell, NormalPriority);
            PlaySound(crowdCheers, NormalPriority, false, true);
            // The scope tells boss lines from miniboss lines, so the table can hold a separate
            // line for each.
            PlayVoiceOver("boss_victory", opp.OppType == Opponent.OpponentType.Boss ? "boss" : "miniboss");
        }
    }
    public void OnOpponentChanged(Opponent opp) {
        if(opp.IsBoss) {
            PlaySound(ringBell, NormalPriority);
            PlayVoiceOver("boss_start", opp.OppType == Opponent.OpponentType.Boss ? "boss" : "miniboss");
        }
    }
    public void OnPassiveSkillUnlocked(PassiveSkill skill) {
        PlaySound(passiveSkillUnlockSounds, NormalPriority);
    }
    public void OnTeammateKnockedOut(IAlliedCombatant tmt) {
        PlayVoiceOver("teammate_knocked_out", tmt.IsFemale ? "teammate_female" : "teammate_male");
        PlaySound(crowdBoos, NormalPriority, false, true);
    }
    public void OnOpponentVictory(Opponent opp) {
        PlaySound(crowdBoos, NormalPriority, false, true);
        PlayVoiceOver("boss_failure", opp.OppType == Opponent.OpponentType.Boss ? "boss" : "miniboss");
    }
    public void OnPlayerAttack(double dmg, bool wasCrit) {
        if(wasCrit) {
            PlayVoiceOver("critical_hit", "player");
        }
        // Taps use SpamPriority, so under load they are the first sounds cut off and never take a
        // source from more important sounds.
        PlaySound(tapSounds, SpamPriority);
    }
    public void OnPlayerUsedSpecial(double dmg) {
        PlayVoiceOver("signature_used", "player");
        PlaySound(abilityRelease, NormalPriority);
        PlaySound(crowdCheers, NormalPriority, false, true);
    }
    public void OnTeammateUsedSpecial(Teammate tmt, double dmg) {
        PlayVoiceOver("signature_used", tmt.Identifier);
        PlaySound(abilityRelease, NormalPriority);
        PlaySound(crowdCheers, NormalPriority, false, true);
    }
    public void OnTeammateRevived(IAlliedCombatant tmt) {
        PlayVoiceOver("teammate_revived", tmt.Identifier);
    }
    public void OnPrestigeAnimationBegin() {
        PlaySound(cardUpgrade, NormalPriority);
        PlaySound(pyro, NormalPriority);
        PlaySound(crowdCheers, NormalPriority, false, true);
    }
    public void OnOpponentAttacked(List<IAlliedCombatant> tmts, List<double> dmg) {
        // The boss's gender is always a scope. The target teammate's gender is added only when
        // exactly one teammate was hit.
        var scores = new Dictionary<string, double>() { { OpponentManager.instance.CurrentBoss.IsFemale ? "boss_female" : "boss_male", 0 } };
        if(tmts.Count == 1) {
            scores[tmts[0].IsFemale ? "teammate_female" : "teammate_male"] = 0;
        }
        // Waits one second so the line follows the attack.
        StartCoroutine(PlayDelayedVO("boss_attack", 1, scores));
    }
    public void OnPerkLeveledUp(Perk Perk) {
        PlaySound(perkPointSpent, NormalPriority);
    }
    IEnumerator PlayDelayedVO(string eventId, float delay, Dictionary<string, double> scores) {
        // Checked before the wait so nothing is scheduled while muted. PlayVoiceOver checks again
        // after the delay.
        if(effectVolume == 0f) {
            yield break;
        }
        yield return new WaitForSeconds(delay);
        PlayVoiceOver(eventId, scores);
    }

    IEnumerator LoadVoiceClips() {
        yield return CSVLoader.ReadCSVFromFileRoutine("voice_overs", (lineDict) => {
            var scopes = new List<string[]>();
            // The scope column holds comma-separated groups, each split on '+'. Example:
            // "boss+teammate_female,miniboss" becomes [["boss","teammate_female"],["miniboss"]].
            if(!string.IsNullOrEmpty(lineDict["scope"])) {
                var scopeString = lineDict["scope"].Split(',');
                for(int i = 0; i < scopeString.Length; i++) {
                    scopes.Add(scopeString[i].Split('+'));
                }
            }

            var vo = new VoiceOverClip(lineDict["file"], 
                                        lineDict["speaker_identifier"], 
                                        lineDict["situation_identifier"], 
                                        scopes,
                                        lineDict["priority"],
                                        double.Parse(lineDict["chance_to_trigger"], CultureInfo.InvariantCulture),
                                        double.Parse(lineDict["rate_limit"], CultureInfo.InvariantCulture),
                                        bool.Parse(lineDict["only_on_main_canvas"]));
            
            List<VoiceOverClip> list;
            if(!voiceOverClips.TryGetValue(vo.eventId, out list)) {
                voiceOverClips[vo.eventId] = list = new List<VoiceOverClip>();
            }
            list.Add(vo);

            // Ensures every speaker has an entry before PlayVoiceOver looks it up. This resets the
            // time to MinValue each time a row for that speaker is read.
            speakerAvailability[vo.speakerId] = System.DateTime.MinValue;
        });
    }
    /// <summary>
    /// Returns true only when a line actually starts. Candidates are filtered by rate limit,
    /// speaker availability, open dialogs, the global nextVO gate and score. The best survivors are
    /// then cut to a single speaker, and one is picked at random before a chance check.
    /// </summary>
    public bool PlayVoiceOver(string eventId, Dictionary<string, double> scopeScores = null) {
        if(effectVolume == 0f) {
            return false;
        }

        if(debugVO) EditorLog.Log("**ATTEMPTING to play VO for event " + eventId);

        // Check audio sources first
        AudioSource selectedSource = null;

		// Takes the first idle voice-over source. Voice-over never interrupts a line that is
		// already playing.
		for(int i = 0; i < voSources.Count; i++) {
			// Play any currently unplayed sources
			if(!voSources[i].isPlaying) {
				selectedSource = voSources[i];
                break;
			}
		}
        
        if(selectedSource == null) {
            if (debugVO) EditorLog.Log("**ABORT: No audio sources avaialble");
            return false;
        }

        // Check that any clips exist
        List<VoiceOverClip> poss;
        if (!voiceOverClips.TryGetValue(eventId, out poss)) {
            if(debugVO) EditorLog.Log("**ABORT: No clips for this action");
            return false;
        }

        var validClips = new List<VoiceOverClip>();
        double highestScore = -1;
        string oldestSpeaker = null;
        StringBuilder sb = new StringBuilder("**Checking " + poss.Count + " possible clips at time " + System.DateTime.Now + "...\n");

        // Loop through the possible clips and find the best ones
        for (int i = 0; i < poss.Count; i++) {
            var potentialClip = poss[i];
            // Check rate limit
            if((potentialClip.rateLimit > 0 && potentialClip.lastPlayed.AddSeconds(potentialClip.rateLimit) > System.DateTime.Now) ||
                (potentialClip.rateLimit == 0 && potentialClip.lastPlayed.AddSeconds(ConfigManager.instance.MinSecondsBetweenRepeatVO) > System.DateTime.Now)) {
                if(debugVO) sb.AppendLine(potentialClip.file + ": Last played too recently: " + potentialClip.lastPlayed + " with rate limit " + potentialClip.rateLimit);
                continue;
            }
                
            // Check if the speaker is available
            if(speakerAvailability[potentialClip.speakerId] > System.DateTime.Now) {
                if(debugVO) sb.AppendLine(potentialClip.file + ": Speaker " + potentialClip.speakerId + " not available until: " + speakerAvailability[potentialClip.speakerId]);
                continue;
            }

            // Check if the canvas is acceptable
            if(potentialClip.canvasOnly && SceneSingleton<DialogManager>.instance.IsAnyDialogShowing(true, false)) {
                if(debugVO) sb.AppendLine(potentialClip.file + ": Requires canvas to be showing");
                continue;
            }

            // Check priority / nextVO
            bool isHigh = potentialClip.priority == "high";
            // Only lines marked "high" may ignore the global gap after the previous voice-over.
            if(!isHigh && nextVO > System.DateTime.Now) {
                if(debugVO) sb.AppendLine(potentialClip.file + ": Low priority and nextVO not until "+ nextVO);
                continue; // If the priority isnt high and we shouldn't play yet, ignore it
            }

            // Check the clip's score
            double score = potentialClip.CalculateScore(scopeScores);
            // highestScore starts at -1, so the first clip with a non-negative score is always
            // accepted, and the tie branch cannot run before oldestSpeaker is set.
            if(score < 0 || score < highestScore) {
                if(debugVO) sb.AppendLine(potentialClip.file + ": Score of " + score + " is less than " + highestScore);
                continue; // a score of less than 0 disqualifies
            } else if(score == highestScore) {
                // if we're at the same score, just check if we're on the same speaker
                if(potentialClip.speakerId != oldestSpeaker && speakerAvailability[potentialClip.speakerId] > speakerAvailability[oldestSpeaker]) {
                    if(debugVO) sb.AppendLine(potentialClip.file + ": Speaker " + potentialClip.speakerId + " available later than " + oldestSpeaker);
                    continue; // if the speaker isn't available, disqualify it
                }
            }
                
            if(debugVO) sb.AppendLine("ADDING " + potentialClip.file + " with score " + score + " and speaker " + potentialClip.speakerId);
            validClips.Add(potentialClip);
            highestScore = score;
            oldestSpeaker = potentialClip.speakerId;
        }

        if(debugVO) EditorLog.Log(sb.ToString());

        // quickly purge invalid clips
        validClips.RemoveAll((c) => (c.cachedScore < highestScore || c.speakerId != oldestSpeaker));

        // if the list is empty, we didn't find a worthwhile clip
        if(validClips.Count == 0) {
            if(debugVO) EditorLog.Log("**ABORT: No valid clips");
            return false;
        }

        // Select a clip and run it through the probability check
        var selectedClip = validClips.GetRandom();
        // A probability of 0 or less always plays. Example: 0.25 plays only when Random.value is
        // at most 0.25.
        if(selectedClip.probability > 0 && UnityEngine.Random.value > selectedClip.probability) {
            if(debugVO) EditorLog.Log("**ABORT: Probability of " + selectedClip.probability);
            return false;
        }
        var clip = BackendManager.instance.LoadAsset<AudioClip>(selectedClip.file, false, true);
        if(clip == null) {
            if(debugVO) EditorLog.Log("**ABORT: Could not load asset");
            return false;
        }

        // Update our data
        nextVO = System.DateTime.Now.AddSeconds(clip.length + ConfigManager.instance.MinSecondsBetweenVO);
        selectedClip.lastPlayed = System.DateTime.Now;
        speakerAvailability[selectedClip.speakerId] = System.DateTime.Now.AddSeconds(clip.length);

        // Actually play the audio
        selectedSource.clip = clip;
        selectedSource.Play();

        // The clip was loaded for this play, so it is released once playback ends.
        StartCoroutine(UnloadVOAsset(clip, selectedSource));
        if(debugVO) EditorLog.Log("**PLAYING " + selectedClip.file + ": Next VO at " + nextVO);
        return true;
    }
    public bool PlayVoiceOver(string eventId, string scope) {
        // Wraps a single scope with score 0.
        return PlayVoiceOver(eventId, new Dictionary<string, double>() { { scope, 0 } });
    }

    IEnumerator UnloadVOAsset(AudioClip clip, AudioSource source) {
        // Waits the clip's length first, then keeps waiting while the same clip is still playing
        // on this source.
        yield return new WaitForSeconds(clip.length);
        // if the same clip is still playing then just wait for it to stop
        while(source.clip == clip && source.isPlaying) {
            yield return null;
        }

        // if the source is pointing to the same clip and no longer playing, release it
        if(source.clip == clip && !source.isPlaying) {
            source.clip = null;
        }

        if(debugVO) EditorLog.Log("**UNLOADING " + clip.name);
        Resources.UnloadAsset(clip);
    }
}
