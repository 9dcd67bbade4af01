/*
 * Checks, one fact each, the rules the end-to-end jobs rest on. These are NanoXML parsing of
 * elements, attributes and absent values, the encoded save and how Load treats missing or
 * out-of-range entries, and the SkillData, ShopData and Util formulas on fixed numbers. They also
 * cover boss data by step, stage sizes by round, the purchase flow against a local HTTP listener,
 * and the order in which PopupManager takes Back. Facts that need the game start it through Play,
 * each in a new folder with restored statics.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>The rules the jobs rest on: parsing, the save file, the balance formulas, the stage, billing and Back.</summary>
public class RuleTests
{
	[Fact]
	public void NanoXml_ParsesElementsAndAttributes()
	{
		// The culture is kept and set back in finally, so a failing assertion can't leave de-DE
		// for later tests.
		CultureInfo culture = CultureInfo.CurrentCulture;
		// A culture with a decimal comma: the float attributes must still read with a point.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try {
			// The input mixes an XML declaration, comments before and inside elements, loose text,
			// single and double quotes, self-closing tags with and without a space, and an empty
			// element pair.
			NanoXMLNode root = new NanoXMLDocument(
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<!-- heading -->\n" +
				"<root a=\"1\">\n\t<!-- a comment -->\n\tsome text\n" +
				"\t<item id=\"7\" name='Ann' f=\"2.5\" b=\"true\"/>\n" +
				"\t<item id=\"-3\" f=\"0.25\" b=\"1\" />\n" +
				"\t<group n=\"x\"><sub k=\"v\"></sub>inner text<!-- c --><sub k=\"w\"/></group>\n" +
				"\t<empty></empty>\n</root>").RootNode;

			Assert.Equal("1", root.GetAttributeText("a"));
			NanoXMLNode[] nodes = root.SubNodes.ToArray();
			// Only elements count as sub-nodes: the two items, group and empty make 4, and
			// comments and text are not counted.
			Assert.Equal(4, nodes.Length);

			Assert.Equal(7, nodes[0].GetAttributeInt("id"));
			Assert.Equal("Ann", nodes[0].GetAttributeText("name"));
			Assert.Equal(2.5f, nodes[0].GetAttributeFloat("f"));
			Assert.True(nodes[0].GetAttributeBool("b"));
			Assert.Empty(nodes[0].SubNodes);

			Assert.Equal(-3, nodes[1].GetAttributeInt("id"));
			Assert.Equal(0.25f, nodes[1].GetAttributeFloat("f"));
			Assert.True(nodes[1].GetAttributeBool("b"));

			NanoXMLNode[] subs = nodes[2].SubNodes.ToArray();
			Assert.Equal("x", nodes[2].GetAttributeText("n"));
			// Inside group, the text and comment between the two sub elements are skipped and the
			// elements keep their order.
			Assert.Equal(new[] { "v", "w" }, subs.Select(s => s.GetAttributeText("k")).ToArray());
			Assert.Empty(nodes[3].SubNodes);

			// Absent attributes.
			Assert.Null(nodes[1].GetAttribute("name"));
			Assert.Equal(string.Empty, nodes[1].GetAttributeText("name"));
			Assert.Equal(0, nodes[3].GetAttributeInt("id"));
			Assert.Equal(0f, nodes[3].GetAttributeFloat("f"));
			Assert.False(nodes[3].GetAttributeBool("b"));
			// "true" and "1" both read as true; a value such as "x" reads as false.
			Assert.False(nodes[2].GetAttributeBool("n"));
		} finally {
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void Save_RoundTripsEncodedThroughARestart()
	{
		string root = Play.NewGame(false);
		UserManager.SetFood(1234567);
		UserManager.SetRound(17);
		UserManager.SetSkillLevel(SKILL.PLAYER_HP, 12);
		UserManager.SetSkillLevel(SKILL.HEAL, 3);
		// UseSkill stamps HEAL's last-used time, which must be above 0 and come back unchanged
		// after the restart.
		UserManager.UseSkill(SKILL.HEAL);
		long used = UserManager.GetSkillLastUsedTime(SKILL.HEAL);
		UserManager.SetBerserkerTime(12.5f);
		UserManager.SetMoreFoodTime(7.25f);
		UserManager.SetHardSkinTime(3.5f);
		UserManager._review = true;
		UserManager.Save();

		string coded = File.ReadAllText(Path.Combine(root, "save.dat")).Trim();
		Assert.DoesNotContain("<", coded);
		string xml; bool error;
		new GameSecurity.Decoder().Converter(coded, out xml, out error);
		Assert.False(error);
		// The decoded text begins with the info element, food first and then round, so the
		// attributes are written in that order.
		Assert.StartsWith("<save><info food=\"1234567\" round=\"17\"", xml);

		Play.Start(root);
		Assert.False(UserManager._first);
		Assert.Equal(1234567, UserManager.GetFood());
		Assert.Equal(17, UserManager.GetRound());
		Assert.Equal(12, UserManager.GetSkillLevel(SKILL.PLAYER_HP));
		Assert.Equal(3, UserManager.GetSkillLevel(SKILL.HEAL));
		// AI_HP, never set here, keeps the level 1 it had in the new game's save, while BERSERKER
		// stays at 0.
		Assert.Equal(1, UserManager.GetSkillLevel(SKILL.AI_HP));
		Assert.Equal(0, UserManager.GetSkillLevel(SKILL.BERSERKER));
		Assert.True(used > 0);
		Assert.Equal(used, UserManager.GetSkillLastUsedTime(SKILL.HEAL));
		Assert.Equal(0, UserManager.GetSkillLastUsedTime(SKILL.PLAYER_HP));
		Assert.Equal(12.5f, UserManager.GetBerserkerTime());
		Assert.Equal(7.25f, UserManager.GetMoreFoodTime());
		Assert.Equal(3.5f, UserManager.GetHardSkinTime());
		Assert.False(UserManager._tutorial);
		Assert.True(UserManager._review);

		// Held in memory, the third byte of each stored triple is not the value's own byte.
		foreach (object held in new object[] { (GameSecurity.SInt32)17, (GameSecurity.SInt64)1234567L, (GameSecurity.SFloat)12.5f, (GameSecurity.SBool)true }) {
			byte[] stored = Play.Field<byte[]>(held, "_bytes");
			// Passes when any triple's third byte differs from the XOR of its first two; a triple
			// 0x0F, 0xF0, 0x00 would pass, since 0x0F XOR 0xF0 is 0xFF.
			Assert.Contains(Enumerable.Range(0, stored.Length / 3), i => stored[i * 3 + 2] != (stored[i * 3] ^ stored[i * 3 + 1]));
		}
	}

	[Fact]
	public void Load_RaisesLevelsToOneAndStartsFreshWithoutAFile()
	{
		// No file: a new game with Clear's defaults.
		string root = Play.NewFolder();
		Play.Start(root);
		Assert.True(UserManager._first);
		Assert.Equal(0, UserManager.GetFood());
		Assert.Equal(1, UserManager.GetRound());
		Assert.True(UserManager._tutorial);
		foreach (SKILL s in new[] { SKILL.PLAYER_HP, SKILL.PLAYER_POWER, SKILL.PLAYER_SUB, SKILL.V_ADD, SKILL.V_MAX,
				SKILL.AI_HP, SKILL.AI_POWER, SKILL.TYPE_RANGE, SKILL.TYPE_DASH, SKILL.TYPE_GIANT })
			Assert.Equal(1, UserManager.GetSkillLevel(s));
		Assert.Equal(0, UserManager.GetSkillLevel(SKILL.HEAL));
		// A start without a file does not create one.
		Assert.False(File.Exists(Path.Combine(root, "save.dat")));

		// A file with levels of 0 and below, an id of 0, and no tut flag.
		Util.WriteStringToFile("<save><info food=\"5\" round=\"3\" ad_time=\"0\"/><skill_list>" +
			"<skill id=\"1\" lv=\"0\"/><skill id=\"101\" lv=\"-4\" time=\"99\"/><skill id=\"0\" lv=\"7\"/><skill id=\"2\" lv=\"6\" time=\"0\"/>" +
			"</skill_list></save>", "save.dat");
		Play.Start(root);
		Assert.False(UserManager._first);
		Assert.Equal(5, UserManager.GetFood());
		Assert.Equal(3, UserManager.GetRound());
		// Levels of 0 and below are raised to 1, so skill 1's 0 and HEAL's −4 both read 1, and
		// HEAL keeps its last-used time of 99.
		Assert.Equal(1, UserManager.GetSkillLevel(SKILL.PLAYER_HP));
		Assert.Equal(1, UserManager.GetSkillLevel(SKILL.HEAL));
		Assert.Equal(99, UserManager.GetSkillLastUsedTime(SKILL.HEAL));
		Assert.Equal(6, UserManager.GetSkillLevel(SKILL.PLAYER_POWER));
		Assert.Equal(0, UserManager.GetSkillLastUsedTime(SKILL.PLAYER_POWER));
		// Skills the file leaves out read as 0, not Clear's 1; a missing tut keeps Clear's true.
		Assert.Equal(0, UserManager.GetSkillLevel(SKILL.AI_HP));
		Assert.True(UserManager._tutorial);
	}

	[Fact]
	public void SkillData_ValueGrowthAndTabCosts()
	{
		SkillData skill = new SkillData();
		skill._start = 10f;
		skill._add = 2.5f;
		skill._growth = SKILL_GROWTH.LINEAR;
		Assert.Equal(10f, skill.GetValue(1));
		// The LINEAR results fit start + add × (level − 1): 10 + 2.5 × 3 = 17.5 at level 4.
		Assert.Equal(17.5f, skill.GetValue(4));
		skill._growth = SKILL_GROWTH.FACTORIAL;
		Assert.Equal(10f, skill.GetValue(1));
		// The FACTORIAL results fit start + add × (1 + 2 + … + (level − 1)): 10 + 2.5 × 6 = 25 at
		// level 4.
		Assert.Equal(25f, skill.GetValue(4));
		skill._growth = SKILL_GROWTH.SQUARE;
		// The SQUARE results fit start + add × 2^level, level 0 included: 10 + 2.5 × 1 = 12.5 and
		// 10 + 2.5 × 8 = 30.
		Assert.Equal(12.5f, skill.GetValue(0));
		Assert.Equal(30f, skill.GetValue(3));

		skill._cost = 100;
		skill._tab = SKILL_TAB.STATUS;
		Assert.Equal(136, skill.GetCost(10));
		skill._cost = 1000;
		Assert.Equal(3150, skill.GetCost(100));
		skill._cost = 40;
		skill._tab = SKILL_TAB.ALLIES;
		Assert.Equal(88, skill.GetCost(10));
		skill._cost = 1000;
		Assert.Equal(3680, skill.GetCost(100));
		skill._cost = 100;
		skill._tab = SKILL_TAB.ACTIVE;
		Assert.Equal(100, skill.GetCost(0));
		Assert.Equal(1000, skill.GetCost(3));
		Assert.Equal(2610, skill.GetCost(5));
		skill._tab = SKILL_TAB.ABILITY;
		// ABILITY is priced as ACTIVE: 2610 at level 5 for both.
		Assert.Equal(2610, skill.GetCost(5));
	}

	[Fact]
	public void ShopAndUtil_RoundingAndCommas()
	{
		ShopData shop = new ShopData();
		shop._value = 100;
		Assert.Equal(1100, shop.GetValue(1));
		Assert.Equal(1200, shop.GetValue(2));
		shop._value = 1300;
		Assert.Equal(52000, shop.GetValue(10));

		Assert.Equal(999, Util.UpInt(999, 3));
		Assert.Equal(1000, Util.UpInt(1000, 3));
		Assert.Equal(1010, Util.UpInt(1001, 3));
		Assert.Equal(2010, Util.UpInt(2000, 3));
		Assert.Equal(124000, Util.UpInt(123456, 3));
		Assert.Equal(200, Util.UpInt(123, 1));

		Assert.Equal("0", Util.IntToCommaString(0));
		Assert.Equal("999", Util.IntToCommaString(999));
		// Zero groups keep their padding, so 1005 reads "1,005", and a minus sign stays in front
		// of the first group, as in "-12,030,004".
		Assert.Equal("1,005", Util.IntToCommaString(1005));
		Assert.Equal("1,000,000", Util.IntToCommaString(1000000));
		Assert.Equal("1,234,567", Util.IntToCommaString(1234567));
		Assert.Equal("-5", Util.IntToCommaString(-5));
		Assert.Equal("-12,030,004", Util.IntToCommaString(-12030004));
	}

	[Fact]
	public void GetBossData_StepZeroAndWrapBy21()
	{
		Play.Start(Play.NewFolder());
		// Step 0 returns the very same object as step 1, and steps past 21 wrap: 22 gives 1, 42
		// gives 21, 44 gives 44 − 42 = 2. A negative step gives null.
		Assert.Same(DataManager.GetBossData(1), DataManager.GetBossData(0));
		Assert.Equal(1, DataManager.GetBossData(0)._step);
		Assert.Equal(21, DataManager.GetBossData(21)._step);
		Assert.Equal(1, DataManager.GetBossData(22)._step);
		Assert.Equal(21, DataManager.GetBossData(42)._step);
		Assert.Equal(2, DataManager.GetBossData(44)._step);
		Assert.Equal(new[] { 13, 15, 13 }, DataManager.GetBossData(30)._boss);
		Assert.Null(DataManager.GetBossData(-1));
	}

	[Fact]
	public void InitStage_WaveSizesAndBosses()
	{
		Play.NewGame(false);
		FieldInfo enemies = typeof(ObjectManager).GetField("_enemyList", BindingFlags.NonPublic | BindingFlags.Instance);
		FieldInfo buildings = typeof(ObjectManager).GetField("_buildingList", BindingFlags.NonPublic | BindingFlags.Instance);
		ObjectManager manager = (ObjectManager)UnityEngine.Object.FindObjectOfType(typeof(ObjectManager));
		Func<int, int> stage = round => {
			UserManager.SetRound(round);
			ObjectManager.InitStage();
			return ((Unit[])enemies.GetValue(manager)).Count(u => u.gameObject.activeInHierarchy && u.IsLive());
		};
		Func<int> bosses = () => ((Building[])buildings.GetValue(manager)).Count(b => b != null && b.gameObject.activeInHierarchy && b._type == 0);
		Func<int> groups = () => ((Building[])buildings.GetValue(manager)).Count(b => b != null && b.gameObject.activeInHierarchy && b._type > 0);

		// Round 1: ten waves of 2, the last 2 more; no buildings.
		Assert.Equal(22, stage(1));
		Assert.Equal(0, bosses() + groups());
		// Round 9: waves of 4 to 6, the last 2 more.
		int count = stage(9);
		// Nine waves of 4 to 6 and a last wave 2 larger, 6 to 8, give between 9 × 4 + 6 = 42 and 9
		// × 6 + 8 = 62 enemies.
		Assert.InRange(count, 9 * 4 + 6, 9 * 6 + 8);
		Assert.Equal(0, bosses());
		// Round 100: the size is held at 30 a wave.
		Assert.Equal(9 * 30 + 32, stage(100));
		Assert.Equal(3, bosses());
		// Every fifth day, the bosses of step day / 5 (5: one; 30: two; 45: three).
		stage(5);
		Assert.Equal(1, bosses());
		stage(30);
		Assert.Equal(2, bosses());
		stage(45);
		Assert.Equal(3, bosses());
		// 44 is not a multiple of five, so no boss is placed.
		stage(44);
		Assert.Equal(0, bosses());
	}

	[Fact]
	public void Purchase_ServerReplyDecidesOnceAndUnpaidEndsEmpty()
	{
		Play.NewGame(true);
		List<string> results = new List<string>();
		Action<string> onResult = id => results.Add(id);
		PurchaseManager.PurchaseResult += onResult;
		List<Dictionary<string, string>> posts = new List<Dictionary<string, string>>();
		string msg = "3";
		// The reply runs on the listener's background thread, so each form is added under a lock.
		using (HttpListener server = Play.Listen("/", form => {
			lock (posts) posts.Add(form);
			return "<result msg=\"" + msg + "\" t_id=\"" + form["t_id"] + "\" p_id=\"" + form["p_id"] + "\"/>";
		})) {
			Play.PointPurchaseServerAt(Play.Url(server));
			// Paid, the server answers a multiple of 3: the product's id, consumed from the inventory.
			AndroidInAppPurchaseManager.PayNextPurchase();
			PurchaseManager.Purchase("food_1");
			Play.WaitUntil(() => results.Count == 1, 10, true);
			Assert.Equal("food_1", results[0]);
			Assert.Equal("food_1", posts[0]["p_id"]);
			Assert.Empty(AndroidInAppPurchaseManager.Client.Inventory.Purchases);

			// Paid, the server answers 4: an empty result, consumed all the same.
			msg = "4";
			AndroidInAppPurchaseManager.PayNextPurchase();
			PurchaseManager.Purchase("food_1");
			Play.WaitUntil(() => results.Count == 2, 10, true);
			Assert.Equal(string.Empty, results[1]);
			Assert.Equal(2, posts.Count);
			// Each purchase sends its own t_id.
			Assert.NotEqual(posts[0]["t_id"], posts[1]["t_id"]);

			// Unpaid: an empty result and no request.
			PurchaseManager.Purchase("food_1");
			Play.WaitUntil(() => results.Count == 3, 10, true);
			Assert.Equal(string.Empty, results[2]);
			// An unpaid purchase makes no request, so there are still only two posts.
			Assert.Equal(2, posts.Count);

			// The server's answer was final: the 15 s time-out grants nothing more.
			for (DateTime end = DateTime.Now.AddSeconds(16); DateTime.Now < end; Thread.Sleep(20)) Engine.Frame();
			// 16 s of real frames, past the 15 s time-out, bring no further result.
			Assert.Equal(3, results.Count);
		}
	}

	[Fact]
	public void Purchase_PendingIsFinishedAtTheNextPlayStart()
	{
		string root = Play.NewGame(false);
		UserManager.Save();
		// Nothing in this fact serves this address, so the purchase gets no answer before the
		// restart.
		Play.PointPurchaseServerAt("http://127.0.0.1:9/");
		AndroidInAppPurchaseManager.PayNextPurchase();
		PurchaseManager.Purchase("food_2");
		Play.Wait(0.1f);
		// Until the server has answered, the pending purchase is kept in esave_p.dat.
		Assert.Contains("food_2", Util.ReadStringFromFile("esave_p.dat"));

		// The program ends before the server answered; at the next start the purchase is sent again.
		Play.Start(root);
		using (HttpListener server = Play.Listen("/", form => "<result msg=\"3\" t_id=\"" + form["t_id"] + "\" p_id=\"" + form["p_id"] + "\"/>")) {
			Play.PointPurchaseServerAt(Play.Url(server));
			long food = UserManager.GetFood();
			Play.Wait(1.5f);
			Play.WaitUntil(() => Play.Mode() == PLAY_MODE.PLAY, 10);
			// With a purchase pending, the shop is expected to be open once play starts, and the
			// food arrives after the listener answers.
			Assert.True(Play.Find("ShopUI") != null);
			Play.WaitUntil(() => UserManager.GetFood() > food, 10, true);
			Assert.Equal(food + DataManager.GetShopData("food_2").GetValue(1), UserManager.GetFood());
		}
		Assert.DoesNotContain("food_2", Util.ReadStringFromFile("esave_p.dat"));
	}

	[Fact]
	public void Back_CancelsTheNewestPopupUnlessLoadingCoversIt()
	{
		Play.NewGame(false);
		List<string> answers = new List<string>();
		PopupCallback answer = (id, button) => answers.Add(id + button);
		Func<int> popups = () => Engine.Objects.Count(go => go.activeInHierarchy && go.GetComponent<OkCancelUI>() != null);

		// No popup, no overlay: Back is not taken.
		Assert.False(PopupManager.Back());

		// The newest first, then the next.
		PopupManager.OKCancelPopup(1, "ask_exit", answer);
		PopupManager.OKPopup(2, "shop_success", answer);
		Assert.True(PopupManager.Back());
		// An answer is the popup id plus the button, so "2cancel" shows that the newest popup went
		// first; the 0.02 s wait is one frame at 50 a second.
		Assert.Equal(new[] { "2cancel" }, answers);
		Play.Wait(0.02f);
		Assert.True(PopupManager.Back());
		Assert.Equal(new[] { "2cancel", "1cancel" }, answers);
		Play.Wait(0.02f);
		Assert.Equal(0, popups());

		// The loading overlay shown after a popup swallows Back; a popup shown after the overlay does not.
		PopupManager.OKCancelPopup(3, "ask_exit", answer);
		PopupManager.EnableLoadingUI();
		// Back while the overlay is newest is taken but answers no popup, so the count stays at 2.
		Assert.True(PopupManager.Back());
		Assert.Equal(2, answers.Count);
		PopupManager.OKCancelPopup(4, "ask_exit", answer);
		Assert.True(PopupManager.Back());
		Assert.Equal("4cancel", answers[2]);
		Play.Wait(0.02f);

		// Through the Back key in PlayScene: swallowed by the overlay, no exit question either.
		Engine.PressBack();
		Play.Wait(0.1f);
		Assert.Equal(3, answers.Count);
		// The Back key goes the same way: the overlay takes it, popup 3 stays open and no exit
		// question is added.
		Assert.Equal(1, popups());
		PopupManager.DisableLoadingUI();
		Engine.PressBack();
		Play.Wait(0.1f);
		Assert.Equal("3cancel", answers[3]);
		Assert.Equal(0, popups());

		// An overlay alone also takes Back.
		PopupManager.EnableLoadingUI();
		Assert.True(PopupManager.Back());
		PopupManager.DisableLoadingUI();
		Assert.False(PopupManager.Back());
	}
}
