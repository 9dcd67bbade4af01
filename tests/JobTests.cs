/*
 * Plays the game end to end, with one fact per job. Each fact starts the program through Play,
 * which gives it a new save folder and restored statics. It then runs engine frames at 50 a second
 * and taps the scripts' own buttons by object and method name. Finally it reads back active Text
 * objects, UserManager state, the decoded save file or the printed output. Job00 instead feeds
 * host commands to Program.Main through standard input. The purchase and HTTP checks get their
 * answers from a local listener and wait in real time.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>One test a job of shared/JOBS.md, through the host's scenes, real frames and the scripts' own buttons.</summary>
public class JobTests
{
	[Fact]
	public void Job00_HostRunsTheCommandsOfStandardInput()
	{
		string folder = Play.NewFolder();
		Directory.CreateDirectory(folder);
		// Main gets no arguments, and the last assertion expects the save at save/save.dat below
		// the current directory, so this folder is made current before the run.
		Directory.SetCurrentDirectory(folder);
		Play.Restore();
		// Each line is one host command. Tapping ShopUI.Buy while no shop is open is expected to
		// print "tap: no active ShopUI". The back after it, on the play screen, raises the exit
		// question, which the final screen prints as its Message.
		Console.SetIn(new StringReader("wait 3\ntap NewgameUI OnClickCancel\nwait 10\nscreen\ntap ShopUI Buy 1\nback\nwait 0.1\nscreen\n"));
		string output = Play.Capture(() => Program.Main(new string[0]));
		Assert.Contains("tap: NewgameUI.OnClickCancel", output);
		Assert.Contains("Day: DAY 1", output);
		Assert.Contains("Food: ", output);
		Assert.Contains("tap: no active ShopUI", output);
		Assert.Contains("Message: " + StringManager.GetString("ask_exit"), output);
		Assert.True(File.Exists(Path.Combine(folder, "save", "save.dat")));
	}

	[Fact]
	public void Job01_StartAsksForANewGameThenOpensTheSavedDay()
	{
		string root = Play.NewFolder();
		Play.Start(root);
		// Half a second is 25 frames at Play's 50 a second; the new-game popup is expected to be
		// absent this early and present by 1.5 s.
		Play.Wait(0.5f);
		Assert.Null(Play.Text("Cancel"));
		Play.Wait(1);
		Play.Tap("NewgameUI", "OnClickCancel");
		Play.Wait(1);
		Assert.True(File.Exists(Path.Combine(root, "save.dat")));
		Assert.Equal("DAY 1", Play.Text("Day").text);

		UserManager.SetRound(3);
		UserManager.Save();
		// A second start in the same root finds save.dat, so no new-game popup is expected and the
		// saved round 3 shows by 1.5 s.
		Play.Start(root);
		Play.Wait(1.5f);
		Assert.Null(Play.Text("Cancel"));
		Assert.Equal("DAY 3", Play.Text("Day").text);
	}

	[Fact]
	public void Job02_DayOneIsClearedWithoutTapsAndTheNextDayStarts()
	{
		Play.NewGame(false);
		Assert.Equal(5, Play.Find("MapRoot").transform.childCount);
		Assert.Equal(2, ObjectManager.GetAlliesCount());

		// A kill pays its food once, even when a second hit lands on the body.
		Unit enemy = Play.Units("_enemyList")[0];
		enemy.Damage(100000);
		enemy.Damage(100000);
		Assert.Equal(2, UserManager.GetFood());

		Play.WaitUntil(() => UserManager.GetRound() == 2, 240);
		// Day 1 holds 22 enemies (RuleTests counts ten waves of 2 plus 2 more) at 2 food each, so
		// clearing it, the kill above included, gives 44.
		Assert.Equal(22 * 2, UserManager.GetFood());
		Assert.Contains("round=\"2\"", Play.SaveText());
		Play.WaitUntil(() => Play.Text("RoundDay") != null && Play.Text("RoundDay").text == "DAY 2", 10);
	}

	[Fact]
	public void Job03_TutorialEndsAfterTwoRevives()
	{
		Play.NewGame(true);
		Assert.True(Play.Find("Tutorial") != null);
		// 2.01 energy pays for exactly the two revives the tutorial asks for, at one each as Job04
		// shows; the 3 compares to three decimals.
		Assert.Equal(2.01f, UserManager.GetEnergy(), 3);
		Assert.Equal(0, ObjectManager.GetAlliesCount());
		float z = ObjectManager.GetPlayer().transform.position.z;
		Play.Wait(2);
		Assert.Equal(z, ObjectManager.GetPlayer().transform.position.z);

		Play.Tap("MainUI", "CreateAI");
		Play.Wait(2);
		Play.Tap("MainUI", "CreateAI");
		Play.Wait(2);
		Assert.False(UserManager._tutorial);
		Assert.True(Play.Find("Tutorial") == null);
		Assert.Equal(2, ObjectManager.GetAlliesCount());
		Assert.Contains("tut=\"False\"", Play.SaveText());
		Play.Wait(3);
		Assert.True(ObjectManager.GetPlayer().transform.position.z > z + 5);
	}

	[Fact]
	public void Job04_ReviveSpendsOneEnergyOnAFallenHumanAndEnergyRefills()
	{
		Play.NewGame(true);
		UserManager.SetEnergy(0.9f);
		// 0.9 is below the one energy a revive costs, so the tap is expected to change nothing and
		// to fire no Bullet.
		Play.Tap("MainUI", "CreateAI");
		Assert.Equal(0.9f, UserManager.GetEnergy());
		Assert.Equal(0, Play.Count("Bullet"));

		UserManager.SetEnergy(1.5f);
		Play.Tap("MainUI", "CreateAI");
		Play.Wait(2);
		Assert.Equal(1, ObjectManager.GetAlliesCount());
		Unit ally = Play.Units("_aiList")[0];
		Assert.Contains(Play.Field<int>(ally, "_id"), new int[] { 101, 102, 103, 104, 105, 201, 202, 203 });

		float energy = UserManager.GetEnergy();
		Play.Wait(5);
		// Energy refills at 0.1 a second: 5 s (250 frames) adds 0.5, compared to one decimal.
		Assert.Equal(energy + 5 * 0.1f, UserManager.GetEnergy(), 1);
		Assert.Equal(string.Format("{0:0.0}/{1:0.0}", UserManager.GetEnergy(), UserManager.GetEnergyMax()), Play.Text("Energy").text);
	}

	[Fact]
	public void Job05_DeathReplaysTheSameDay()
	{
		Play.NewGame(false);
		Play.WaitUntil(() => Play.Mode() == PLAY_MODE.PLAY, 10);
		ObjectManager.GetPlayer().Damage(100000);
		Play.Wait(0.1f);
		Assert.Equal(PLAY_MODE.DIE, Play.Mode());
		Assert.Equal("Rising again... 0%", Play.Text("DieProgress").text);
		Play.Wait(2.5f);
		// After 2.5 s the progress reads 50 to 59 percent, which puts the full rise between about
		// 4.2 and 5 s.
		Assert.Matches("^Rising again... 5[0-9]%$", Play.Text("DieProgress").text);

		Play.WaitUntil(() => Play.Text("RoundDay") != null, 10);
		Assert.Equal("DAY 1", Play.Text("RoundDay").text);
		Assert.Equal(1, UserManager.GetRound());
		Assert.True(ObjectManager.GetPlayer().IsLive());
	}

	[Fact]
	public void Job06_BuyingASkillSpendsFoodAndRaisesItsEffect()
	{
		Play.NewGame(true);
		Play.Tap("MainUI", "SetTab", "2");
		Assert.True(Play.Find("AlliesTab") != null && Play.Find("StatusTab") == null);
		Play.Wait(0.1f);
		Assert.Equal(StringManager.GetString("skill_201"), Play.Text("Name").text);

		Play.Tap("MainUI", "SetTab", "0");
		UserManager.SetFood(10000);
		Play.Wait(0.1f);
		// The price is read from the Cost label, so the expected food follows whatever the current
		// cost is; a cost of 150 would leave 9850.
		long cost = long.Parse(Play.Text("Cost").text);
		Play.Tap("BuyButton", "Buy");
		Assert.Equal(10000 - cost, UserManager.GetFood());
		Assert.Equal("Lv 2", Play.Text("Level").text);
		Assert.Equal(DataManager.GetSkillData(1).GetValue(2), ObjectManager.GetPlayer().GetMaxHP());
		Assert.Contains("<skill id=\"1\" lv=\"2\"", Play.SaveText());

		UserManager.SetFood(0);
		Play.Wait(0.1f);
		// With 0 food the button is expected to be non-interactable, and Program.Tap then answers
		// with that instead of "tap: …", which Play.Tap would reject.
		Assert.EndsWith("not interactable", Program.Tap("BuyButton", "Buy", null));

		int max = (int)DataManager.GetSkillData(4)._max;
		UserManager.SetSkillLevel(SKILL.V_MAX, max - 1);
		UserManager.SetFood(10000);
		Play.Wait(0.1f);
		// This buy takes V_MAX to its cap. Its Max label then reads MAX, only 4 BuyButton objects
		// stay active, and the energy cap equals the skill's value at that level.
		Play.Tap("BuyButton#4", "Buy");
		Assert.Equal("MAX", Play.Text("Max").text);
		Assert.Equal(4, Play.Count("BuyButton"));
		Assert.Equal(DataManager.GetSkillData(4).GetValue(max), UserManager.GetEnergyMax());
	}

	[Fact]
	public void Job07_ActiveSkillsUnlockThenRunOnCooldown()
	{
		Play.NewGame(true);
		Play.Wait(0.1f);
		Assert.Equal(5, Play.Count("Lock"));
		UserManager.SetFood(100000);
		Play.Tap("MainUI", "SetTab", "1");
		Play.Wait(0.1f);
		Play.Tap("BuyButton#1", "Buy");
		Play.Tap("BuyButton#2", "Buy");
		Play.Wait(0.1f);
		Assert.Equal(3, Play.Count("Lock"));

		Play.Tap("Skill102", "UseSkill");
		Assert.Equal(30f, UserManager.GetBerserkerTime());
		Play.Wait(0.1f);
		// The cooldown is 10 minutes; 0.1 s after use the label may already have dropped to 9m
		// 5Xs, hence the two accepted forms.
		Assert.Matches(new Regex(@"^(10m 0s|9m 5\ds)$"), Play.Text("Cooldown").text);
		UserManager.SetBerserkerTime(0);
		Play.Tap("Skill102", "UseSkill");
		Assert.Equal(0f, UserManager.GetBerserkerTime());

		Unit player = ObjectManager.GetPlayer();
		player.Damage(100);
		Play.Tap("Skill101", "UseSkill");
		// The heal adds skill 101's level-1 value as a percent of 200, truncated; a value of 30
		// would take the player from 200 − 100 to 100 + 60 = 160.
		Assert.Equal(200 - 100 + (int)(200 * DataManager.GetSkillData(101).GetValue(1) / 100), Play.Field<float>(player, "_hp"));
	}

	[Fact]
	public void Job08_AFullAdMeterPaysFoodForAnAd()
	{
		Play.NewGame(true);
		Play.Tap("ADButton", "ShowAD");
		Play.Wait(1);
		// An empty meter pays nothing: 4 is the food a NewGame(true) start already holds, as Job09
		// also expects.
		Assert.Equal(4, UserManager.GetFood());

		UserManager.AddAd(300);
		Play.Wait(0.1f);
		Assert.Equal("100%", Play.Text("AdPercent").text);
		Assert.True(Play.Find("AdOn") != null);
		// A skipped or failed ad pays nothing and keeps the meter full.
		Play.Find("ADButton").GetComponent<ADButtonUI>().AdCallback(false);
		Assert.Equal(4, UserManager.GetFood());
		Assert.Equal(1f, UserManager.GetAdRate());
		// The Unity Ads class here always reports a finished view, so this try pays 150 and
		// empties the meter, and the save records 4 + 150 = 154.
		Play.Tap("ADButton", "ShowAD");
		Play.Wait(1);
		Assert.Equal(4 + 150, UserManager.GetFood());
		Assert.Equal(0f, UserManager.GetAdRate());
		Assert.Contains("food=\"154\"", Play.SaveText());
		Assert.True(Play.Find("LoadingUI") == null);
	}

	[Fact]
	public void Job09_ShopBuysFoodOnlyWhenPaid()
	{
		Play.NewGame(true);
		Play.Tap("MainUI", "ShowShop");
		Play.Wait(0.1f);
		Assert.Equal("USD 0.99", Play.Text("Price1").text);
		Assert.Equal(Util.IntToCommaString(DataManager.GetShopData(1).GetValue(1)), Play.Text("Amount1").text);

		Play.Tap("ShopUI", "Buy", "1");
		Assert.True(Play.Find("LoadingUI") != null);
		Play.Wait(0.5f);
		Assert.True(Play.Find("LoadingUI") == null);
		Assert.Equal(4, UserManager.GetFood());

		// The listener answers msg 3 and echoes the request's t_id and p_id. Because it replies on
		// its own thread, the wait runs in real time, 20 ms a frame.
		using (HttpListener server = Play.Listen("/", form => "<result msg=\"3\" t_id=\"" + form["t_id"] + "\" p_id=\"" + form["p_id"] + "\"/>")) {
			Play.PointPurchaseServerAt(Play.Url(server));
			AndroidInAppPurchaseManager.PayNextPurchase();
			Play.Tap("ShopUI", "Buy", "1");
			Play.WaitUntil(() => UserManager.GetFood() > 4, 10, true);
		}
		Assert.Equal(4 + DataManager.GetShopData(1).GetValue(1), UserManager.GetFood());
		Assert.Equal(StringManager.GetString("shop_success"), Play.Text("Message").text);
		Assert.Empty(AndroidInAppPurchaseManager.Client.Inventory.Purchases);
		Assert.True(Play.Find("LoadingUI") == null);
	}

	[Fact]
	public void Job10_SoundChoicesHoldAfterARestart()
	{
		string root = Play.NewGame(true);
		Play.Tap("MainUI", "ShowOption");
		Play.Wait(0.1f);
		Play.Tap("OptionUI", "ChangeBGM", "false");
		Play.Tap("OptionUI", "ChangeEffect", "false");
		Assert.True(Play.Find("MusicOff") != null && Play.Find("MusicOn") == null && Play.Find("SoundOff") != null);
		Play.Tap("OptionUI", "Close");
		Assert.True(Play.Find("OptionUI") == null);

		Play.Start(root);
		Play.Wait(2);
		Assert.False(SoundManager._enableBGM);
		Play.Tap("MainUI", "ShowOption");
		Play.Wait(0.1f);
		Assert.True(Play.Find("MusicOff") != null && Play.Find("SoundOff") != null);
		Play.Tap("OptionUI", "ChangeBGM", "true");
		Assert.True(Play.Find("MusicOn") != null && Play.Find("MusicOff") == null);
	}

	[Fact]
	public void Job11_CloudSaveIsLoadedOnANewStart()
	{
		string root = Play.NewGame(true);
		UserManager.SetRound(4);
		UserManager.SetFood(77);
		Play.Tap("MainUI", "ShowOption");
		Play.Tap("OptionUI", "SaveToCloud");
		Assert.Equal(StringManager.GetString("ask_save"), Play.Text("Message").text);
		Play.Tap("OkCancelUI", "OnClickOK");
		Play.Wait(1);
		Assert.Equal(StringManager.GetString("cloud_save_complete_message"), Play.Text("Message").text);

		// Without save.dat the next start counts as a first one and shows the new-game popup,
		// whose OK loads from the cloud.
		File.Delete(Path.Combine(root, "save.dat"));
		Play.Start(root);
		Play.Wait(1.5f);
		Play.Tap("NewgameUI", "OnClickOK");
		Play.Wait(1);
		Assert.True(Play.Find("LoadingUI") != null);
		Play.Wait(3);
		Assert.Equal(StringManager.GetString("cloud_load_success"), Play.Text("Message").text);
		Play.Tap("OkUI", "OnClickOK");
		Play.Wait(1);
		Assert.Equal("DAY 4", Play.Text("Day").text);
		Assert.Equal(77, UserManager.GetFood());

		// With no saved game in the cloud, or when the list of saved games fails to load, the load
		// still answers, with its failure popup.
		Func<string, string> loadOnNewStart = folder => {
			Play.Start(folder);
			Play.Wait(1.5f);
			Play.Tap("NewgameUI", "OnClickOK");
			Play.Wait(4);
			return Play.Text("Message").text;
		};
		Assert.Equal(StringManager.GetString("cloud_load_failure"), loadOnNewStart(Play.NewFolder()));
		// An empty snapshot file makes ReadString in the GooglePlay stub throw
		// EndOfStreamException, an IOException, so listing the saved games reports failure.
		File.WriteAllText(Path.Combine(root, "cloud", "broken.snapshot"), "");
		// Deleting save.dat again makes this start ask for a new game once more; File.Delete
		// raises nothing if the file is already gone.
		File.Delete(Path.Combine(root, "save.dat"));
		Assert.Equal(StringManager.GetString("cloud_load_failure"), loadOnNewStart(root));
	}

	[Fact]
	public void Job12_BackClosesPanelsAndPopupsThenAsksToQuit()
	{
		Play.Start(Play.NewFolder());
		Play.Wait(1.5f);
		Play.Tap("NewgameUI", "OnClickCancel");
		Play.Wait(1);
		Engine.PressBack();
		Play.Wait(0.1f);
		Assert.True(Play.Find("OkCancelUI") == null);

		Play.Wait(5);
		Play.Tap("MainUI", "ShowShop");
		Play.Tap("MainUI", "ShowOption");
		Play.Back();
		Assert.True(Play.Find("OptionUI") == null && Play.Find("ShopUI") != null);
		Play.Back();
		Assert.True(Play.Find("ShopUI") == null);
		// With nothing left open, Back asks whether to quit, and a further Back cancels that
		// question.
		Play.Back();
		Assert.Equal(StringManager.GetString("ask_exit"), Play.Text("Message").text);
		Play.Back();
		Assert.True(Play.Find("OkCancelUI") == null);
		Play.Back();
		Play.Tap("OkCancelUI", "OnClickOK");
		Play.Wait(1);
		Assert.True(Engine.Quit);
	}

	[Fact]
	public void Job13_ProgressIsKeptEncodedAcrossARestart()
	{
		string root = Play.NewGame(true);
		UserManager.SetFood(5000);
		Play.Wait(0.1f);
		long cost = long.Parse(Play.Text("Cost").text);
		Play.Tap("BuyButton", "Buy");
		Assert.DoesNotContain("<save>", File.ReadAllText(Path.Combine(root, "save.dat")));

		Play.Start(root);
		Play.Wait(2);
		Assert.Equal(Util.IntToCommaString(5000 - cost), Play.Text("Food").text);
		Assert.Equal("Lv 2", Play.Text("Level").text);
	}

	[Fact]
	public void Job14_ReviewIsAskedOnceOnReachingDay21()
	{
		Play.NewGame(false);
		Play.WaitUntil(() => Play.Mode() == PLAY_MODE.PLAY, 10);
		UserManager.SetRound(20);
		string output = Play.Capture(() => {
			// ClearStage kills every enemy and every machine building, which ends the day.
			Play.ClearStage();
			Play.Wait(0.1f);
			Assert.Equal(21, UserManager.GetRound());
			Assert.Equal(StringManager.GetString("ask_review"), Play.Text("Message").text);
			Play.Tap("OkCancelUI", "OnClickOK");
		});
		Assert.Contains("OpenURL: market://", output);

		Play.WaitUntil(() => Play.Mode() == PLAY_MODE.PLAY, 20);
		Play.ClearStage();
		Play.Wait(0.1f);
		Assert.Equal(22, UserManager.GetRound());
		Assert.True(Play.Find("OkCancelUI") == null);
	}

	[Fact]
	public void Job15_BossBannerShowsOnceForFiveSeconds()
	{
		Play.NewGame(true);
		ObjectManager.AddBoss(0, 40, 10);
		Play.Wait(1);
		Assert.True(Play.Find("BossUI") != null);
		Play.Wait(5);
		Assert.True(Play.Find("BossUI") == null);
		Play.Wait(3);
		Assert.True(Play.Find("BossUI") == null);
	}

	[Fact]
	public void Job16_HouseAdShowsOnceAtTheFirstPlayStart()
	{
		string output = Play.Capture(() => {
			Play.Start(Play.NewFolder());
			Play.Wait(1.2f);
			Play.Tap("NewgameUI", "OnClickCancel");
			Play.Wait(10);
		});
		// GoogleMobileAd here reports the interstitial loaded 250 frames (5 s) after a load and
		// prints "the interstitial shows" on each show; over about 11 s that line must appear
		// exactly once.
		Assert.Single(Regex.Matches(output, "the interstitial shows"));
	}

	[Fact]
	public void Job17_ComponentsTheScenesUse()
	{
		Play.Start(Play.NewFolder());
		// The drag threshold is half a centimetre in pixels, cast down to an int: at 160 dpi, 0.5
		// × 160 / 2.54 = 31.49, so 31.
		Assert.Equal((int)(0.5f * UnityEngine.Screen.dpi / 2.54f), Play.Find("EventSystem").GetComponent<EventSystem>().pixelDragThreshold);

		GameObject bar = new GameObject("Bar", typeof(Image), typeof(ProgressBar));
		bar.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 20);
		// SetOriginSize sets the full width, replacing the 100 given above; SetRate(0.25) then
		// scales it to a quarter, 50.
		bar.GetComponent<ProgressBar>().SetOriginSize(new Vector2(200, 20));
		Assert.Equal(200f, bar.GetComponent<RectTransform>().sizeDelta.x);
		bar.GetComponent<ProgressBar>().SetRate(0.25f);
		Assert.Equal(50f, bar.GetComponent<RectTransform>().sizeDelta.x);
		bar.GetComponent<ProgressBar>().SetRate(10, 20, 25);
		Assert.Equal(200f, bar.GetComponent<RectTransform>().sizeDelta.x);

		GameObject parent = new GameObject("Parent");
		GameObject point = new GameObject("Point", typeof(RegenPoint));
		point.transform.position = new Vector3(1, 0, 5);
		point.GetComponent<RegenPoint>().StartRegen(parent);
		Play.Wait(10);
		// In 10 s (500 frames) the point is expected to spawn 3 or 4 children under parent, each
		// at the point's z of 5.
		Assert.InRange(parent.transform.childCount, 3, 4);
		Assert.Equal(5f, parent.transform.GetChild(0).position.z);
		point.GetComponent<RegenPoint>().StopRegen();
		int count = parent.transform.childCount;
		Play.Wait(6);
		Assert.Equal(count, parent.transform.childCount);

		string reply = null;
		using (HttpListener server = Play.Listen("/", form => "got " + form["name"])) {
			HttpManager.Post(1, Play.Url(server), new System.Collections.Generic.Dictionary<string, string> { { "name", "zombie" } },
				(id, result) => reply = result._result);
			Play.WaitUntil(() => reply != null, 10, true);
		}
		Assert.Equal("got zombie", reply);
	}
}
