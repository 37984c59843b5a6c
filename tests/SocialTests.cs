using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IdleEngine.Models;
using IdleEngine.Modules;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Xunit;

public class SocialTests
{
	static FriendManager Friends { get { return Singleton<FriendManager>.instance; } }
	static IList<UTNotifications.ScheduledNotification> Scheduled { get { return UTNotifications.Manager.Instance.Scheduled; } }

	static string Progress()
	{
		return "stage " + Singleton<OpponentManager>.instance.Stage + " perks " + string.Join(",", Singleton<PerkManager>.instance.GetAllPerks().Select(p => p.Level));
	}

	static void AssertLoaded(string progress, double cash, Dictionary<string, int> team)
	{
		Assert.Equal(progress, Progress());
		Assert.True(Singleton<InventoryManager>.instance.CurrentCoins() >= cash);
		Assert.All(team, t => Assert.Equal(t.Value, Singleton<TeammateManager>.instance.TeammateForIdentifier(t.Key).Level));
	}

	[Fact]
	public void ASaveMadeInOneRunLoadsInTheNextAndFromTheCloudWithoutTheFile()
	{
		string data = Game.NewDataPath();
		Game.Start(data);
		Host.Play("press hire");
		Singleton<OpponentManager>.instance.WarpToStage(4);
		Singleton<InventoryManager>.instance.ChangeInventory("perk_point", 5, false);
		Singleton<PerkManager>.instance.LevelUpPerk(Singleton<PerkManager>.instance.PerkForIdentifier("Player-0"));
		Game.Wait(3);
		string progress = Progress();
		double cash = Singleton<InventoryManager>.instance.CurrentCoins();
		Dictionary<string, int> team = Singleton<TeammateManager>.instance.GetAllTeammates().Where(t => t.IsUnlocked()).ToDictionary(t => t.Identifier, t => t.Level);
		Assert.Contains("stage 4 perks 2", progress);
		Assert.NotEmpty(team);
		Game.Leave();
		Game.Wait(0.1f);
		Game.Start(data);
		AssertLoaded(progress, cash, team);
		File.Delete(Path.Combine(data, "SaveGame_V3.data"));
		Game.Start(data);
		AssertLoaded(progress, cash, team);
	}

	[Fact]
	public void AdminGrantsAndMessageArriveOnceAtTheNextStart()
	{
		string data = Game.NewDataPath();
		Game.Start(data);
		string edits = "{\"ts\":\"" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\",\"msg\":\"Sorry!\",\"grants\":{\"coin\":1000000000}}";
		PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new Dictionary<string, string> { { "admin_edits", edits } } });
		Game.Wait(0.1f);
		Game.Start(data);
		Assert.Equal("Sorry!", Singleton<SaveManager>.instance.AdminMessage);
		Assert.InRange(Singleton<InventoryManager>.instance.CurrentCoins(), 1e9, 2e9);
		Game.Leave();
		Game.Wait(0.1f);
		Game.Start(data);
		Assert.Null(Singleton<SaveManager>.instance.AdminMessage);
		Assert.InRange(Singleton<InventoryManager>.instance.CurrentCoins(), 1e9, 2e9);
	}

	// A player starts in the data folder and joins the most relevant live event.
	static LiveEvent Join(string data)
	{
		Game.Start(data);
		LiveEvent liveEvent = Singleton<LiveEventsManager>.instance.MostRelevantEvent();
		Assert.True(liveEvent.IsActive());
		bool joined = false;
		Singleton<LiveEventsManager>.instance.JoinLiveEvent(liveEvent, null, r => joined = r);
		Game.Wait(0.1f);
		Assert.True(joined);
		return liveEvent;
	}

	// A second player's data folder, sharing the backend stand-in's data of the first.
	static string SharingBackendWith(string first)
	{
		string second = Game.NewDataPath();
		Directory.CreateDirectory(second);
		File.CreateSymbolicLink(Path.Combine(second, "playfab.json"), Path.Combine(first, "playfab.json"));
		return second;
	}

	[Fact]
	public void AJoinedPlayersRelaunchReportsTheStageWonAndReadsTheSharedLeaderboardBack()
	{
		string a = Game.NewDataPath(), b = SharingBackendWith(a);
		LiveEvent liveEvent = Join(a);
		Assert.Equal(100, liveEvent.leaderboard.Count);
		Singleton<OpponentManager>.instance.WarpToStage(3);
		Game.Wait(1);
		Assert.Equal(3, liveEvent.playerEntry.score);
		Game.Leave();
		Join(b);
		string idB = Singleton<BackendManager>.instance.playfabID;
		SettingsTests.StartServed(SettingsTests.DataFolder(), a);
		Game.Wait(0.5f);
		liveEvent = Singleton<LiveEventsManager>.instance.liveEvents[liveEvent.eventIdentifier];
		Assert.True(Singleton<LiveEventsManager>.instance.initialized);
		Assert.Equal(3, liveEvent.playerEntry.score);
		Assert.Contains(liveEvent.leaderboard, e => e.playerId == idB);
		Assert.Equal(liveEvent.playerRank, liveEvent.leaderboard.IndexOf(liveEvent.playerEntry) + 1);
	}

	// Two players sharing the backend stand-in: b asks a by a's friend code and a accepts; a is left in the game.
	static (string, string) Befriend(string a, string b)
	{
		Game.Start(a);
		Game.Wait(5);
		EngineLoop.SendApplicationPause(true);
		Game.Wait(0.1f);
		string codeA = Friends.friendCode, idA = Singleton<BackendManager>.instance.playfabID;
		Game.Start(b);
		string idB = Singleton<BackendManager>.instance.playfabID, error = "none";
		Friends.AddFriendByFriendCode(codeA, e => error = e);
		Game.Wait(0.2f);
		Assert.Null(error);
		Assert.Equal(FriendManager.vYouRequested, Friends.allFriends[idA].status);
		Game.Start(a);
		Assert.Equal(FriendManager.vTheyRequested, Friends.allFriends[idB].status);
		Friends.AcceptFriend(idB, null);
		return (idA, idB);
	}

	// The friends dialog's cell of a friend, as its scene gives it.
	static FriendCell Cell(string friendId)
	{
		FriendCell cell = MainGuiTests.Child("FriendCell", null, typeof(FriendCell)).GetComponent<FriendCell>();
		MainGuiTests.Fill(cell);
		cell.Setup(Friends.allFriends[friendId]);
		return cell;
	}

	[Fact]
	public void AFriendRequestIsAcceptedChattedAndRemoved()
	{
		string a = Game.NewDataPath(), b = SharingBackendWith(a);
		(string idA, string idB) = Befriend(a, b);
		Friends.SendChat(idB, "hello", null);
		Game.Wait(0.2f);
		Game.Start(b);
		Assert.Equal(FriendManager.vFriends, Friends.allFriends[idA].status);
		Assert.Equal("hello", Friends.allFriends[idA].chats[0].message);
		Assert.Equal(Singleton<BackendManager>.instance.publicInfo.Keys, Friends.allFriends[idA].tags.Keys);
		Friends.RemoveFriend(idA, null);
		Game.Wait(0.2f);
		Game.Start(a);
		Assert.False(Friends.allFriends.ContainsKey(idB));
	}

	[Fact]
	public void AFriendsBoostIsSentAcceptedAndRaisesTheDamage()
	{
		string a = Game.NewDataPath(), b = SharingBackendWith(a);
		(string idA, string idB) = Befriend(a, b);
		Game.Wait(0.2f);
		Game.Start(b);
		Cell(idA).OnSendGift();
		Game.Wait(0.1f);
		System.Threading.Thread.Sleep(3000);
		Game.Wait(0.1f);
		Game.Start(a);
		double damage = Singleton<PlayerManager>.instance.Player.Damage();
		Assert.True(Friends.BoostAvailable(idB));
		Cell(idB).OnReceiveGift();
		Assert.False(Friends.BoostAvailable(idB));
		Assert.True(Friends.GetTotalFriendBoosts() > 0);
		Assert.True(Singleton<PlayerManager>.instance.Player.Damage() > damage);
	}

	[Fact]
	public void AFriendCodeMustBeAnotherPlayers()
	{
		Game.Start();
		List<string> errors = new List<string>();
		Friends.AddFriendByFriendCode(Friends.friendCode, e => errors.Add(e));
		Friends.AddFriendByFriendCode("NOBODY1", e => errors.Add(e));
		Game.Wait(0.2f);
		Assert.Equal(new[] { "Must enter another player's friend code", "Error: Could not find player with this friend code" }, errors);
		Assert.Empty(Friends.allFriends);
	}

	[Fact]
	public void LeavingSchedulesNotificationsAndComingBackCancelsThem()
	{
		Game.Start();
		EngineLoop.SendApplicationPause(true);
		// Notifications clamped to the same hour replace each other, so which ones stay depends on the time of day.
		Assert.NotEmpty(Scheduled);
		Assert.All(Scheduled, n => Assert.True(n.triggerDateTime > DateTime.Now));
		int count = Scheduled.Count;
		EngineLoop.SendApplicationPause(false);
		Game.Wait(0.2f);
		Assert.Empty(Scheduled);
		EngineLoop.SendApplicationPause(true);
		Assert.Equal(count, Scheduled.Count);
		Singleton<NotificationManager>.instance.UnregisterForNotifications();
		EngineLoop.SendApplicationPause(true);
		Assert.Empty(Scheduled);
	}
}
