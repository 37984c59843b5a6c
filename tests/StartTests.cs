using IdleEngine.Modules;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void BootLoadsTheDataAndPutsTheFirstOpponentInTheRing()
	{
		Game.Start();
		Assert.NotEmpty(I2.Loc.LocalizationManager.GetAllLanguages());
		Assert.NotNull(Singleton<TeammateManager>.instance.TeammateForIdentifier("the_rock"));
		Assert.NotNull(Singleton<OpponentManager>.instance.CurrentOpponent);
		Assert.Contains("HP: 500/500", Host.Texts());
	}

	[Fact]
	public void ADeviceWithACommaDecimalSeparatorReadsTheDataFilesDecimalsAsWritten()
	{
		var culture = System.Globalization.CultureInfo.CurrentCulture;
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try
		{
			Game.Start();
			IdleEngine.Models.Teammate cena = Singleton<TeammateManager>.instance.TeammateForIdentifier("john_cena");
			Assert.Equal(0.05, cena.CritChance(false));
		}
		finally
		{
			System.Globalization.CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void ASecondStartLoadsTheSave()
	{
		string data = Game.NewDataPath();
		Game.Start(data);
		Host.Play("press attack");
		Singleton<InventoryManager>.instance.ChangeCoins(250, false);
		string name = Singleton<PlayerManager>.instance.Player.Name;
		Assert.Equal(1, Singleton<AchievementManager>.instance.launchCount);
		Game.Leave();
		Game.Start(data);
		Assert.Equal(name, Singleton<PlayerManager>.instance.Player.Name);
		Assert.Equal(2, Singleton<AchievementManager>.instance.launchCount);
		Assert.True(Singleton<InventoryManager>.instance.CurrentCoins() >= 250);
	}

	[Fact]
	public void SerializedDataReadsBackTheGamesOwnKindsOfValues_AndRefusesATypeFromOutsideTheGame()
	{
		var values = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<int>> { { "stages", new System.Collections.Generic.List<int> { 1, 2 } } };
		var read = (System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<int>>)Serializer.DeserializeObject(Serializer.SerializeObject(values));
		Assert.Equal(values["stages"], read["stages"]);
		Assert.Throws<System.Runtime.Serialization.SerializationException>(() => Serializer.DeserializeObject(Serializer.SerializeObject(new System.Version(1, 2))));
	}
}
