using System;
using System.Collections.Generic;
using IdleEngine.Models;
using UnityEngine;

namespace IdleEngine.Modules
{
    public class AttireManager : Singleton<AttireManager>
    {
        public const int ATTIRE_CATEGORY_COUNT = 4;
        public static readonly string[] ATTIRE_CATEGORY_NAMES = { "Skin", "Head", "Body", "FX" };

        private const string AttireFile = "attire";
        private const string SelectedSaveKeyPrefix = "attire_";

        public event Action<Attire, Attire.Category> OnAttireChanged;
        public event Action<Attire> OnAttireUnlocked;

        private List<Attire> _allAttire;
        private Dictionary<string, Attire> _attireById;
        private readonly Attire[] _selected = new Attire[ATTIRE_CATEGORY_COUNT];
        private readonly HashSet<string> _unlocked = new HashSet<string>();

        protected override void Awake()
        {
            base.Awake();

            SaveManager.instance.OnSaveStateLoadStarted += LoadFromSaveState;
            SaveManager.instance.OnSaveStateLoadFinished += OnLoadFinished;
            SaveManager.instance.OnSaveStateSaveStarted += SaveToSaveState;
            AchievementManager.instance.OnRecordUpdated += OnProgressChanged;
            InventoryManager.instance.OnInventoryChanged += OnProgressChanged;

            if (SaveManager.instance.LoadingFinished && SaveManager.instance.SaveState != null)
            {
                LoadFromSaveState(SaveManager.instance.SaveState);
            }
        }

        public IList<Attire> GetAllAttire(Attire.Category category)
        {
            EnsureLoaded();
            return _allAttire.FindAll(a => a.category == category);
        }

        public Attire GetAttireByIdentifier(string identifier)
        {
            EnsureLoaded();
            Attire attire;
            _attireById.TryGetValue(identifier, out attire);
            return attire;
        }

        public Attire GetSelectedAttire(Attire.Category category)
        {
            EnsureLoaded();
            Attire selected = _selected[(int)category];
            if (selected == null && (category == Attire.Category.Skin || category == Attire.Category.FX))
            {
                selected = _allAttire.Find(a => a.category == category && a.unlockMethod == Attire.UnlockMethod.Free);
            }
            return selected;
        }

        public void SetAttire(Attire attire)
        {
            EnsureLoaded();
            Attire previous = _selected[(int)attire.category];
            if (previous != null && previous.boost != null)
            {
                BoostManager.instance.CancelBoost(previous.boost);
            }
            _selected[(int)attire.category] = attire;
            RunAttireBoost(attire);

            if (OnAttireChanged != null)
            {
                OnAttireChanged(attire, attire.category);
            }
        }

        public void RemoveAttire(Attire.Category category)
        {
            EnsureLoaded();
            Attire previous = _selected[(int)category];
            if (previous != null && previous.boost != null)
            {
                BoostManager.instance.CancelBoost(previous.boost);
            }
            _selected[(int)category] = null;

            if (OnAttireChanged != null)
            {
                OnAttireChanged(GetSelectedAttire(category), category);
            }
        }

        private void EnsureLoaded()
        {
            if (_allAttire != null)
            {
                return;
            }

            _allAttire = new List<Attire>();
            _attireById = new Dictionary<string, Attire>();
            CSVLoader.ReadCSVFromFile(AttireFile, (Dictionary<string, string> lineDict) =>
            {
                string boostConstant;
                Boost boost = null;
                if (lineDict.TryGetValue("boost_constant", out boostConstant) && !string.IsNullOrEmpty(boostConstant))
                {
                    boost = Boost.FromCSVDict(lineDict, "boost_");
                }
                Attire attire = new Attire(lineDict["category"], lineDict["identifier"], lineDict["slot"], boost,
                    lineDict["sprite_id"], lineDict["attachment"], lineDict["record_id"],
                    string.IsNullOrEmpty(lineDict["record_amount"]) ? 0 : Convert.ToDouble(lineDict["record_amount"], System.Globalization.CultureInfo.InvariantCulture),
                    lineDict["unlock_method"]);
                _allAttire.Add(attire);
                _attireById[attire.identifier] = attire;
            });

            RefreshUnlocked();
        }

        private void RefreshUnlocked()
        {
            _unlocked.Clear();
            for (int i = 0; i < _allAttire.Count; i++)
            {
                if (_allAttire[i].unlocked)
                {
                    _unlocked.Add(_allAttire[i].identifier);
                }
            }
        }

        private void RunAttireBoost(Attire attire)
        {
            if (attire != null && attire.boost != null && attire.boost.Duration != 0)
            {
                BoostManager.instance.RunBoost(attire.boost);
            }
        }

        private void OnProgressChanged(string identifier, double amount)
        {
            if (_allAttire == null)
            {
                return;
            }
            for (int i = 0; i < _allAttire.Count; i++)
            {
                Attire attire = _allAttire[i];
                if ((attire.recordId == identifier || attire.identifier == identifier) && !_unlocked.Contains(attire.identifier) && attire.unlocked)
                {
                    _unlocked.Add(attire.identifier);
                    if (OnAttireUnlocked != null)
                    {
                        OnAttireUnlocked(attire);
                    }
                }
            }
        }

        private void LoadFromSaveState(ISaveState saveState)
        {
            EnsureLoaded();
            for (int i = 0; i < ATTIRE_CATEGORY_COUNT; i++)
            {
                string identifier = saveState.ValueOrDefault<string>(SelectedSaveKeyPrefix + ATTIRE_CATEGORY_NAMES[i].ToLowerInvariant(), null);
                Attire attire = identifier == null ? null : GetAttireByIdentifier(identifier);
                _selected[i] = attire;
                RunAttireBoost(attire);
            }
        }

        private void OnLoadFinished(ISaveState saveState)
        {
            EnsureLoaded();
            RefreshUnlocked();
        }

        private void SaveToSaveState(ISaveState saveState)
        {
            for (int i = 0; i < ATTIRE_CATEGORY_COUNT; i++)
            {
                saveState.SetValue(SelectedSaveKeyPrefix + ATTIRE_CATEGORY_NAMES[i].ToLowerInvariant(), _selected[i] == null ? null : _selected[i].identifier);
            }
        }
    }
}
