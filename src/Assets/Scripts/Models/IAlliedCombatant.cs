namespace IdleEngine.Models
{
	public interface IAlliedCombatant
	{
		string Identifier { get; }
		string Name { get; }
		string CombatantTypeId { get; }
		string SpriteName { get; }
		bool IsFemale { get; }
		int Level { get; }
		int Grade { get; }
		int MinimumGrade { get; }
		int Fragments { get; }
		double SustainedDamage { get; set; }

		bool IsUnlocked();
		void LevelUp();
		double LevelUpgradeCost();
		double Damage(bool applyBoosts = true, bool applyFinite = true);
		double CritChance(bool applyBoosts = true, bool applyFinite = true);
		double CritDamage(bool applyBoosts = true, bool applyFinite = true);
		double Cooldown(bool applyBoosts = true, bool applyFinite = true);
		double SpecialStrength(bool applyBoosts = true, bool applyFinite = true);
		double SpecialDuration(bool applyBoosts = true, bool applyFinite = true);
		double SpecialDamageModifier(bool applyBoosts = true, bool applyFinite = true);
		double SpecialCooldown(bool applyBoosts = true, bool applyFinite = true);
		double TotalHealth(bool applyBoosts = true, bool applyFinite = true);
		double SpecialCooldownRemaining();
		void UseSpecial();
		bool IsKnockedOut();
		void SetKnockedOut();
		double UpdateTimeSinceKnockedOut(double delta);
		double KnockoutCooldownRemaining();
		void Revive();
		double GetCurrentLiveEventCharacterBoost();
		double GetSpecificLiveEventCharacterBoost(string eventId);
		string GetNameTerm();
		string GetSignatureMoveTickerText();
		CombatantType GetCombatantType();
		PassiveSkill NextPassiveSkill();
		PassiveSkill MostRecentPassiveSkill();
	}
}
