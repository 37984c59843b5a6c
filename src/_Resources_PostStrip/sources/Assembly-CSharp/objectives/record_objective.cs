/*
 * Tracks growth of one named record from AchievementManager, chosen by template.specifier, using
 * the same start and target snapshot scheme as the other objectives. New objectives read the
 * record now and set the target to the rounded sum of start and random delta. Saved objectives
 * restore both values instead. Record updates for other ids are ignored. The objective completes
 * and unsubscribes once the record has grown by the target amount. For the "invites_sent" record,
 * it can also open a native share sheet.
 */
using System;
using System.Collections.Generic;
using IdleEngine.Modules;
using I2.Loc;

namespace IdleEngine.Models
{
    public class RecordObjective : Objective
    {
        private const string START_KEY = "start";
        private const string TARGET_KEY = "target";

        protected double _startValue;
        protected double _targetValue;

        public RecordObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex) : base(template, saved, storyIndex)
        {
            if (saved == null)
            {
                _startValue = AchievementManager.instance.GetRecord(template.specifier);
                // Rounding is applied to the sum, so the target is whole but the amount may not
                // be. For example, start 10.4 and delta 2.3 give target 13, which makes GetAmount
                // 2.6.
                _targetValue = Math.Round(_startValue + template.RandomDelta(out _difficulty));
            } else {
                ObjectiveManager.Deserialize(saved, START_KEY, out _startValue);
                ObjectiveManager.Deserialize(saved, TARGET_KEY, out _targetValue);
            }
            AchievementManager.instance.OnRecordUpdated += OnRecordUpdated;
            // The delta argument is not used by the check, so passing 0 is enough.
            OnRecordUpdated(template.specifier, 0); // Check once on creation in case the record was already updated.
        }

        protected override void Complete()
        {
            base.Complete();
            // Unsubscribing prevents repeated completion on later record updates.
            AchievementManager.instance.OnRecordUpdated -= OnRecordUpdated;
        }

        public override Dictionary<string, object> Save()
        {
            Dictionary<string, object> state = base.Save();
            state.Add(START_KEY, _startValue);
            state.Add(TARGET_KEY, _targetValue);
            return state;
        }

        protected override string GetLocalizationIdentifier()
        {
            // The specifier doubles as the localization key.
            return template.specifier;
        }

        public override double GetCurrentAmount()
        {
            return AchievementManager.instance.GetRecord(template.specifier) - _startValue;
        }

        public override double GetAmount()
        {
            return _targetValue - _startValue;
        }

        public virtual void OnRecordUpdated(string id, double delta)
        {
            // Comparing progress with the amount is equivalent to checking whether the record has
            // reached _targetValue.
            if (id == template.specifier && GetCurrentAmount() >= GetAmount())
                Complete();
        }

        public override void NudgeTowardsAction()
        {
            // Specifiers other than "invites_sent" do nothing here.
            if (template.specifier.Equals("invites_sent"))
            {
                string url = ConfigManager.instance.IncentivizedShareUrl;
                string share = LocalizationManager.GetTermTranslation("General/ShareGame/Message");
                string subject = LocalizationManager.GetTermTranslation("General/ShareGame/Subject");
                // Sends the localized message, the configured share URL and the localized subject
                // to the native share call.
                NativeShare.instance.Share(share, null, url, subject);
            }
        }
    }
}
