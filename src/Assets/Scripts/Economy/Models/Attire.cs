/*
 * Describes a cosmetic item with a category, slot, sprite, attachment and boost, with its enum
 * fields parsed from strings when built. Whether it is unlocked is worked out on every read from
 * its unlock method, by asking AchievementManager for records or InventoryManager for lifetime
 * item counts. Names, descriptions and unlock texts come from localization terms made by appending
 * the identifier to fixed prefixes.
 */
using System;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using NSDictionary = System.Collections.Generic.Dictionary<string, object>;
using I2.Loc;
using IdleEngine.Helpers;

namespace IdleEngine.Models
{
    public class Attire
    {
        const string NAME_TERM_PREFIX = "Config/Attire/Name/";
        const string DESCRIPTION_TERM_PREFIX = "Config/Attire/Description/";
        const string UNLOCK_DESCRIPTION_TERM_PREFIX = "Config/Attire/UnlockDescription/";

        public enum Category
        {
            Skin,
            Head,
            Body,
            FX
        }

        public enum UnlockMethod
        {
            Free,
            Record,
            Gacha,
            Currency,
            Purchase
        }
        public readonly Category category;
        public readonly string identifier;
        public readonly string slotName;
        public readonly Boost boost;
        public readonly string spriteId;
        public readonly string attachment;
        public readonly string recordId;
        public readonly double recordAmount;
        public readonly UnlockMethod unlockMethod;

        public Sprite sprite
        {
            // Looked up from SpriteManager by id on every access.
            get { return SpriteManager.instance.GetSprite(spriteId); }
        }
        public bool unlocked
        {
            get
            {
                // Record and Gacha compare the record named by recordId with recordAmount;
                // Currency compares the lifetime count of the item named by recordId; Purchase
                // checks that a record keyed by this attire's own identifier has reached 1.
                switch (unlockMethod)
                {
                    case UnlockMethod.Free:
                        return true;
                    case UnlockMethod.Record:
                    case UnlockMethod.Gacha:
                        return AchievementManager.instance.GetRecord(recordId) >= recordAmount;
                    case UnlockMethod.Currency:
                        return InventoryManager.instance.LifetimeInventoryOfItem(recordId) >= recordAmount;
                    case UnlockMethod.Purchase:
                        return AchievementManager.instance.GetRecord(identifier) >= 1;
                    default:
                        // Thrown for any value outside the five named methods.
                        throw new System.Exception("Unknown unlock method " + unlockMethod);
                }
            }
        }

        public Attire(string category, string identifier, string slot, Boost boost,
            string spriteId, string attachment, string recordId, double recordAmount, string unlockMethod)
        {
            // Parsing ignores case, so "head" gives Head; a name matching no member makes
            // Enum.Parse throw.
            this.category = (Category)Enum.Parse(typeof(Category), category, true);
            this.slotName = slot;
            this.identifier = identifier;
            this.boost = boost;
            this.spriteId = spriteId;
            this.attachment = attachment;
            this.recordId = recordId;
            this.recordAmount = recordAmount;
            this.unlockMethod = (UnlockMethod)Enum.Parse(typeof(UnlockMethod), unlockMethod, true);
        }

        public string GetNameTerm()
        {
            return NAME_TERM_PREFIX + identifier;
        }

        public string Name(string trans = null)
        {
            if (trans == null)
            {
                trans = LocalizationManager.GetTermTranslation(GetNameTerm());
            }
            // A passed-in translation is returned unchanged.
            return trans;
        }

        public string GetDescriptionTerm()
        {
            return DESCRIPTION_TERM_PREFIX + identifier;
        }

        public string Description(string trans = null)
        {
            // The text comes from the boost, not from this item's description term.
            return BoostManager.instance.GetBoostDescription(boost, trans);
        }

        public string GetUnlockDescriptionTerm()
        {
            return UNLOCK_DESCRIPTION_TERM_PREFIX + identifier;
        }

        public string UnlockDescription(string trans = null)
        {
            if (trans == null)
            {
                trans = LocalizationManager.GetTermTranslation(GetUnlockDescriptionTerm());
            }
            // {[BR]} has to become a newline before String.Format runs, because Format would read
            // "{[BR]}" as a malformed placeholder and throw.
            trans = trans.Replace("{[BR]}", Environment.NewLine);
            // {0} in the translation receives the short formatted recordAmount, using the culture
            // StringFormatter supplies.
            return String.Format(StringFormatter.GetCultureInfo(), trans, StringFormatter.FormatValueStringShort(recordAmount));
        }
    }
}
