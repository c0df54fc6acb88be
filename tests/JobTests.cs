/*
 * Feeds hand-made game replies through MainData.ReceiveData and checks what the program shows: the
 * text of each result tab, which tab gets focus, and the line in the text box. Each test starts
 * from a reset state with the default tables loaded, usually receives the player's own status
 * first, and then the reply under test. Some replies depend on earlier ones, such as a boss detail
 * on the list that named the boss, or a battle result on the opponent or boss seen before it.
 */
using System;
using System.Windows.Forms;
using NetMonitor.LoW;
using NetMonitor.View;
using Xunit;
using static LowMonitor.Tests.GameData;

namespace LowMonitor.Tests
{
    /// <summary>Each job of shared/JOBS.md, run as the program runs it: a reply through MainData.ReceiveData.</summary>
    public class JobTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets fresh statics and the
        /// default tables.
        /// </summary>
        public JobTests()
        {
            Helpers.Reset();
            LoadTables();
        }

        /// <summary>
        /// Tabs used here: 0 own status, 1 large bosses, 3 tower opponent, 4 battle log.
        /// </summary>
        static string Tab(int i) => NMConsole.TabTextList[i];

        [Fact]
        public void OwnStatusFillsMainTab()
        {
            ReceiveMe();

            // Own status asks for focus without naming a tab, so FocusTab stays -1.
            Assert.True(NMConsole.NeedFocus);
            Assert.Equal(-1, NMConsole.FocusTab);
            Assert.StartsWith("見習い勇者", Tab(0));
            Assert.Contains("energy =  30/ 50 | force =   3/  5", Tab(0));
            Assert.Contains("atk =   320  | mag =    90", Tab(0));
            Assert.Contains("MP不足率", Tab(0));
            Assert.Contains("Equip[0] : 鋼の剣 +3", Tab(0));
            Assert.Contains("Card [1] : 氷の魔導士+:lv = 10:サーバー値", Tab(0));
            // 4 * max(atk, mag) plus each set card's atk and satk.
            Assert.Contains("対クエストボス火力:  2420", Tab(0));
        }

        [Fact]
        public void CardDeckSetsCardsBySetFlag()
        {
            MainData.ReceiveData(Amf.Reply("chara_data", Amf.O("chara_name", "見習い勇者")), DateTime.Now);
            // Five cards arrive but CardList keeps four, dropping the one with no class; set cards
            // are shown by set_flg, with flag n in slot n - 1.
            MainData.ReceiveData(Amf.Reply("charisma", 40, "card", new object[]
            {
                CardData("控えの弓兵", "1", 0, 90, 150),
                CardData("氷の魔導士", "2", 2, 160, 380),
                CardData("炎の剣士", "1", 1, 180, 420),
                // Add values and a level without server totals: rebuilt from the table row.
                Amf.O("card_id", 601, "card_name", "剣士", "class", "1", "card_lv", 8, "set_flg", 3, "add_atk", 5, "add_satk", 6),
                // No class: not a card the program can read, and passed over.
                Amf.O("card_id", 602, "card_name", "名無し", "set_flg", 0),
            }), DateTime.Now);

            Assert.Equal(4, MainData.CardList.Count);
            Assert.Contains("Card [0] : 炎の剣士:lv = 10:サーバー値", Tab(0));
            Assert.Contains("Card [1] : 氷の魔導士+:lv = 10:サーバー値", Tab(0));
            Assert.Contains("Card [2] : 剣士:lv = 8:計算値", Tab(0));
        }

        [Fact]
        public void LargeBossListTagsEachBoss()
        {
            ReceiveMe();
            var me = Me();
            var other = Other("通りすがり");
            // Expected tags in order: ld 1 is the player's own; 謎の影 is not in boss.csv; ld 3 has
            // no recent damage; ld 4 has 3500 from me, at least the 3000 reward line, and 15500 of
            // 20000 is 77.5%, shown as 77; ld 5 has no damage from me and 1000 HP left, 5%; ld 6
            // has 1000 from me, short of 3000, at 75%.
            MainData.ReceiveData(Amf.Reply("lboss_list", new object[]
            {
                Boss(1, "火竜", 20000, 20000, true, null),
                Boss(2, "謎の影", 5000, 5000, false, null),
                Boss(3, "火竜", 20000, 20000, false, null),
                Boss(4, "火竜", 20000, 15500, false, new object[] { Damage(me, 3500), Damage(other, 1000) }),
                Boss(5, "火竜", 20000, 1000, false, new object[] { Damage(other, 19000) }),
                Boss(6, "火竜", 20000, 15000, false, new object[] { Damage(me, 1000), Damage(other, 4000) }),
            }), DateTime.Now);

            Assert.Equal(1, NMConsole.FocusTab);
            Assert.Equal(
                "[自引き] 火竜 (100%)\r\n[情報無] 謎の影 (100%)\r\n[ 未読 ] 火竜 (100%)\r\n" +
                "[達成済] 火竜 ( 77%)\r\n[不可能] 火竜 (  5%)\r\n[未達成] 火竜 ( 75%)\r\n",
                Tab(1).Replace(Environment.NewLine, "\r\n"));
            Assert.Equal("[大ボスリスト]全6件 未読1件 未報酬1件 ", NMConsole.TextBoxText);
        }

        /// <summary>
        /// A friend's boss seen in the list, then its detail: 20000 max HP, 15000 left, 3000
        /// reward line, 1000 dealt by me.
        /// </summary>
        static void ReceiveBossDetail()
        {
            // The list comes first so that boss 7 and its owner are known; the detail that follows
            // carries no chara_data of its own.
            MainData.ReceiveData(Amf.Reply("lboss_list", new object[] { Boss(7, "火竜", 20000, 20000, false, null) }), DateTime.Now);
            var damage = new object[] { Damage(Me(), 1000), Damage(Other("通りすがり"), 4000) };
            MainData.ReceiveData(Amf.Reply(Boss(7, "火竜", 20000, 15000, false, damage, detail: true)), DateTime.Now);
        }

        [Fact]
        public void LargeBossDetailEstimatesAttacksToTheGoal()
        {
            ReceiveMe();
            ReceiveBossDetail();

            Assert.Equal(1, NMConsole.FocusTab);
            Assert.Contains("依頼主 からの応援依頼", Tab(1));
            Assert.Contains("見習い勇者 (無   ) vs 火竜 (火 50) :", Tab(1));
            Assert.Contains("HP/MHP     =     15000/    20000 ( 75%)", Tab(1));
            // The 3000 reward line less the 1000 already dealt by me.
            Assert.Contains("報酬ラインまであと 2000", Tab(1));
            Assert.Contains("*中央値*", Tab(1));
            Assert.StartsWith("[大ボス][未] 報酬ラインまで 平均 ", NMConsole.TextBoxText);
            Assert.Contains(7, MainData.LBossList.List.Keys);
        }

        [Fact]
        public void TowerOpponentShowsExpectedDamageAndOdds()
        {
            ReceiveMe();
            // The opponent's axe and card come from the tables; the card is taken at its best.
            MainData.ReceiveData(Amf.Reply("target", Amf.O("chara_name", "塔の番人", "lv", 15,
                "equip", Amf.O("r_hand", Amf.O("item_name", "鉄の斧")),
                "setcard", new object[] { Amf.O("card_name", "剣士", "class", "2") })), DateTime.Now);

            Assert.Equal(3, NMConsole.FocusTab);
            Assert.Contains("見習い勇者 (無   ) vs 塔の番人 (無   ) :", Tab(3));
            Assert.Contains(" -Opponent- ", Tab(3));
            // Neither side is sure to win, so the odds come from the simulation.
            Assert.Matches(@"^\[対戦\]勝率  [ \d]{2}\d\.\d%$", NMConsole.TextBoxText);
        }

        [Fact]
        public void TowerBattleResultIsComparedWithTheEstimate()
        {
            ReceiveMe();
            MainData.ReceiveData(Amf.Reply("target", Amf.O("chara_name", "塔の番人", "lv", 15)), DateTime.Now);
            // The player's attacks of 300 and 180 sum to the 480 shown; the enemy's single attack
            // of 0 gives damage 0.
            MainData.ReceiveData(Amf.Reply(
                "battle", Amf.O("attack", new object[] { Attack(0, 300), Attack(1, 180) },
                                "e_attack", new object[] { Attack(0, 0) }),
                "setcards", Amf.O("setcard", new object[] { CardData("炎の剣士", "1", 1, 180, 420) }),
                "win", true), DateTime.Now);

            Assert.Equal(4, NMConsole.FocusTab);
            Assert.Contains("○/物/見習い勇者", Tab(4));
            Assert.Contains("○/物/炎の剣士", Tab(4));
            Assert.Contains("your atk = 480, damage = 0", Tab(4));
            Assert.Equal("[対戦ログ] you win.", NMConsole.TextBoxText);
        }

        [Fact]
        public void LargeBossBattleResultLogsDamageAndRemovesTheBossOnAWin()
        {
            ReceiveMe();
            ReceiveBossDetail();
            LBoss boss = MainData.LBossList.List[7];

            // 500 more brings my damage to 1000 + 500 = 1500 and the boss HP to 15000 - 500 =
            // 14500, leaving 3000 - 1500 = 1500 to the line.
            MainData.ReceiveData(Amf.Reply("battle", Amf.O("attack", new object[] { Attack(0, 500) }), "win", false), DateTime.Now);
            Assert.Equal(4, NMConsole.FocusTab);
            Assert.Contains("依頼主 からの応援依頼", Tab(4));
            Assert.Equal("[大ボスログ] 報酬ラインまであと 1500", NMConsole.TextBoxText);
            Assert.Equal(1500, boss.my_damage);
            Assert.Equal(14500, boss.hp);

            // 2000 more makes 3500, past 3000; with win true, the HP is set to 0 and boss 7 leaves
            // the list.
            MainData.ReceiveData(Amf.Reply("battle", Amf.O("attack", new object[] { Attack(0, 2000) }), "win", true), DateTime.Now);
            Assert.Equal("[大ボスログ] 報酬ライン達成", NMConsole.TextBoxText);
            Assert.Equal(0, boss.hp);
            Assert.DoesNotContain(7, MainData.LBossList.List.Keys);
        }

        [Fact]
        public void StateKeysGateTheBattleResult()
        {
            ReceiveMe();
            MainData.ReceiveData(Amf.Reply("target", Amf.O("chara_name", "塔の番人", "lv", 15)), DateTime.Now);
            // rank_data comes between the opponent and the battle, so the battle reply is not
            // logged and tab 4 stays empty.
            MainData.ReceiveData(Amf.Reply("rank_data", Amf.O("rank", 3)), DateTime.Now);
            MainData.ReceiveData(Amf.Reply("battle", Amf.O("attack", new object[] { Attack(0, 197) },
                "e_attack", new object[] { Attack(0, 30) }), "win", true), DateTime.Now);

            Assert.Equal("", Tab(4));
        }

        [Fact]
        public void RepliesNotInTheGamesFormOnlyLog()
        {
            ReceiveMe();
            string main = Tab(0);
            Helpers.DrainConsole();
            NMConsole.NeedFocus = false;

            // auth false is logged as 定型外amfデータ, the first expected line.
            var noAuth = Amf.O("chara_data", Amf.O("chara_name", "偽者"), "auth", false);
            MainData.ReceiveData(Amf.Archive(noAuth), DateTime.Now);
            byte[] badMarker = Amf.Reply("chara_data", Amf.O("chara_name", "偽者"));
            // The 12th byte from the end is the 0x09 that closes chara_data; 0x07 is not among
            // Amf0Data's markers, so reading fails.
            badMarker[badMarker.Length - 12] = 0x07;
            MainData.ReceiveData(badMarker, DateTime.Now);
            byte[] otherVersion = Amf.Reply("chara_data", Amf.O("chara_name", "偽者"));
            // Byte 1 is the low byte of the archive's version, now 3 instead of 0.
            otherVersion[1] = 3;
            MainData.ReceiveData(otherVersion, DateTime.Now);

            Assert.Collection(Helpers.DrainConsole(),
                line => Assert.EndsWith("Error   :定型外amfデータ", line),
                line => Assert.EndsWith("Error   :amfの解釈に失敗しました", line),
                line => Assert.EndsWith("Error   :定型外amfデータ", line));
            // None of the three replies asks for focus, changes the main tab or replaces the
            // player.
            Assert.False(NMConsole.NeedFocus);
            Assert.Equal(main, Tab(0));
            Assert.Equal("見習い勇者", MainData.Me.chara_name);
        }
    }
}
