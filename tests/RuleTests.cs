/*
 * Unit tests for the monitor's game rules. They cover AMF0 parsing, how card and equipment stats
 * are derived from server records and static tables, character totals, MP odds, element relations,
 * boss immunity and goals, confirming a boss battle result, and tower odds. Small builders turn
 * alternating key/value lists into parsed AMF values before the code under test reads them. Tests
 * that need static data call LoadTables first, because the tables are reset along with the rest of
 * the shared state before every test.
 */
using System;
using System.Linq;
using NetMonitor.AmfFormat;
using NetMonitor.LoW;
using NetMonitor.LoW.BattleData;
using NetMonitor.LoW.StaticData;
using NetMonitor.View;
using Xunit;
using static LowMonitor.Tests.GameData;

namespace LowMonitor.Tests
{
    /// <summary>The rules the jobs rest on.</summary>
    public class RuleTests
    {
        public RuleTests()
        {
            // xUnit creates a new instance for every test, so this reset runs before each one and
            // no test sees state left by another.
            Helpers.Reset();
        }

        /// <summary>An archive with no header and one message holding the given value bytes.</summary>
        static byte[] Message(params byte[] value)
        {
            byte[] head = { 0, 0, 0, 0, 0, 1, 0, 1, (byte)'t', 0, 1, (byte)'r', 0xff, 0xff, 0xff, 0xff };
            // The value bytes follow the fixed prefix directly, so each caller supplies exactly
            // one AMF0 value as the message body.
            return head.Concat(value).ToArray();
        }

        [Fact]
        public void Amf0ReadsEcmaArraysAndRefusesBadLengthsAndObjectEnds()
        {
            // Big-endian IEEE 754 double 1.0, the value that member "a" is expected to read back
            // as 1.
            byte[] one = { 0x3f, 0xf0, 0, 0, 0, 0, 0, 0 };
            // An ECMA array: marker 0x08 and a four-byte count of 2, then a number member and a
            // string member (marker 0x02), closed by an empty key and the object-end marker 0x09.
            var ecma = (AmfObjectData)Amf0Reader.ReadAmf0(Message(new byte[] { 0x08, 0, 0, 0, 2, 0, 1, (byte)'a', 0x00 }
                .Concat(one).Concat(new byte[] { 0, 1, (byte)'b', 0x02, 0, 1, (byte)'x', 0, 0, 0x09 }).ToArray())).Messages[0].Data;
            // Length is the array's declared count of 2.
            Assert.Equal(2u, ecma.Length);
            Assert.Equal(1, ecma.GetMember("A").GetIntValue());
            Assert.Equal("x", ecma.GetMember("b").GetStrValue());

            // A strict array that claims more elements than bytes are left.
            Assert.Throws<Exception>(() => Amf0Reader.ReadAmf0(Message(0x0A, 0, 0, 1, 0, 0x05)));
            // An empty key that is not followed by the object end.
            Assert.Throws<Exception>(() => Amf0Reader.ReadAmf0(Message(0x03, 0, 0, 0x05)));
        }

        /// <summary>
        /// Parses the key/value list as one AMF object and reads it as a card with no chara card
        /// list to draw add values from.
        /// </summary>
        static Card ReadCard(params object[] members)
        {
            return Card.FromAmfObject(Amf.Parse(Amf.O(members)), null);
        }

        [Fact]
        public void CardInfoComesFromServerTotalsAddValuesStaticDataOrNothing()
        {
            LoadTables();

            // The record carries the server's own totals, card_atk and card_satk, and these come
            // back unchanged.
            Card complete = ReadCard("card_name", "剣士", "class", "1", "card_lv", 5, "setcost", 3, "card_atk", 111, "card_satk", 222);
            Assert.Equal(CardInfo.Complete, complete.Info);
            Assert.Equal(new[] { 111, 222 }, new[] { complete.CardParam.atk, complete.CardParam.satk });

            // (100 + 10) and (200 + 20) grown for 4 levels at 5%.
            Card calculated = ReadCard("card_name", "剣士", "class", "1", "card_lv", 5, "add_atk", 10, "add_satk", 20);
            // Trace: atk 100 + 10 = 110 gains 110 × 0.05 × 4 = 22, giving 132; satk 220 gains 44,
            // giving 264.
            Assert.Equal(CardInfo.Calculated, calculated.Info);
            Assert.Equal(new[] { 132, 264 }, new[] { calculated.CardParam.atk, calculated.CardParam.satk });

            // The add values may come from the chara's card list instead, matched by id, slot and level.
            var setcard = (AmfArrayData)Amf.Parse(Amf.O("s", new object[] {
                Amf.O("card_name", "剣士", "class", "1", "card_id", 7, "set_flg", 1, "card_lv", 5) })).GetMember("s");
            // The setcard itself has no add values, so the 10 must be found in this list entry;
            // its id 7, set_flg 1 and level 5 match the setcard.
            var list = (AmfArrayData)Amf.Parse(Amf.O("c", new object[] {
                Amf.O("card_id", 7, "set_flg", 1, "card_lv", 5, "add_atk", 10, "add_satk", 20) })).GetMember("c");
            // The result equals the inline-add case above, 132.
            Assert.Equal(132, Card.SetcardFromAmfArray(setcard, list)[0].CardParam.atk);

            // With neither totals nor add values the card is Virtual: 100 grown 4 levels at 5% is
            // 100 + 20 = 120.
            Card atLevel = ReadCard("card_name", "剣士", "class", "1", "card_lv", 5);
            Assert.Equal(CardInfo.Virtual, atLevel.Info);
            Assert.Equal(120, atLevel.CardParam.atk);
            // With no card_lv the card is placed at level 10, and 100 grows 9 levels at 5%: 100 +
            // 45 = 145.
            Card atMax = ReadCard("card_name", "剣士", "class", "1");
            Assert.Equal(10, atMax.card_lv);
            Assert.Equal(145, atMax.CardParam.atk);
            // A class-2 card at its best adds twice 10% of the class-1 card at its best.
            Card classTwo = ReadCard("card_name", "剣士", "class", "2");
            Assert.Equal(150 + 28 + 169, classTwo.CardParam.atk);

            // A name the tables don't know gives Unknown, and atk is taken from the record's plain
            // "atk" field.
            Card unknown = ReadCard("card_name", "幻", "class", "1", "atk", 50);
            Assert.Equal(CardInfo.Unknown, unknown.Info);
            Assert.Equal(50, unknown.CardParam.atk);
            // A record without a class yields null rather than a card.
            Assert.Null(ReadCard("card_name", "剣士"));
        }

        [Fact]
        public void UpdateSetcardKeepsTheBetterInformedCards()
        {
            LoadTables();
            var chara = new Chara();
            Card[] virtualSet = { ReadCard("card_name", "剣士", "class", "1"), null, null };
            Card[] completeSet = { ReadCard("card_name", "剣士", "class", "1", "setcost", 3, "card_atk", 111, "card_satk", 222), null, null };
            Card[] otherSet = { ReadCard("card_name", "剣士", "class", "2"), null, null };

            // Replacing the empty setcard counts as a change.
            Assert.True(chara.UpdateSetcard(virtualSet));
            // A Complete card replaces a Virtual one of the same name and class.
            Assert.True(chara.UpdateSetcard(completeSet));
            // A less informed set doesn't displace a better informed one, and returns false.
            Assert.False(chara.UpdateSetcard(virtualSet));
            // The stored array is the very instance passed in.
            Assert.Same(completeSet, chara.setcard);
            // A different card is always taken, whatever its information level.
            Assert.True(chara.UpdateSetcard(otherSet));
            // A two-element array of nulls is not stored, and returns false.
            Assert.False(chara.UpdateSetcard(new Card[2]));
        }

        /// <summary>
        /// CalcParam reads the equipment, so equip must be assigned before it runs; the chara is
        /// fixed at level 5.
        /// </summary>
        static Chara Equipped(params object[] slots)
        {
            var chara = new Chara { lv = 5 };
            chara.equip = Equipment.EquipFromAmfObject(Amf.Parse(Amf.O(slots)));
            chara.CalcParam();
            return chara;
        }

        [Fact]
        public void CalcParamAddsEquipmentAndTakesTheStrongestElement()
        {
            Chara water = Equipped(
                "r_hand", Amf.O("item_name", "a", "atk", 50, "earth", 20),
                "l_hand", Amf.O("item_name", "b", "def", 30, "water", 25),
                "body", Amf.O("item_name", "c", "mag", 70, "earth", 0));
            // Each of atk, def and mag is the equipment sum plus 10, while rst 10 and sp 150 come
            // with no equipment.
            Assert.Equal(new[] { 60, 40, 80, 10, 150 }, new[] { water.Param.atk, water.Param.def, water.Param.mag, water.Param.rst, water.Param.sp });
            Assert.Equal(Element.Water, water.Param.element.type);
            // Water 25 outranks earth 20, and earth's 0 on the body item adds nothing to it.
            Assert.Equal(25, water.Param.element.num);
            Assert.Equal(2, water.Param.type);

            // On a tie the element listed first (the lower value) stays.
            Chara tie = Equipped("r_hand", Amf.O("item_name", "a", "atk", 50, "water", 20), "body", Amf.O("item_name", "c", "earth", 20));
            Assert.Equal(Element.Earth, tie.Param.element.type);
            Assert.Equal(1, tie.Param.type);
        }

        [Fact]
        public void EquipmentKeepsItsSlotAndTheRecordsOwnFields()
        {
            LoadTables();
            Equipment[] equip = Equipment.EquipFromAmfObject(Amf.Parse(Amf.O(
                "body", Amf.O("item_name", "革の鎧", "def", 30),
                "r_hand", Amf.O("item_name", "鉄の斧", "item_id", "77", "plus", 2, "lock", true, "equip", true, "trade_flg", 1))));

            // The array is indexed by slot, not by record order: body lands at index 2 and r_hand
            // at index 0, although body was listed first.
            Assert.Equal(EquipmentArea.body, equip[2].area);
            // Stats from the table, grown by the record's plus (400 and twice 5%); the rest from the record.
            Equipment axe = equip[0];
            Assert.Equal(EquipmentInfo.Calculated, axe.Info);
            // Trace: 400 + 400 × 0.05 × 2 = 440.
            Assert.Equal(440, axe.Param.atk);
            // The record's "lock" key fills lock_flg.
            Assert.Equal(("77", 2, true, true, 1), (axe.item_id, axe.plus, axe.lock_flg, axe.equip, axe.trade_flg));
        }

        [Fact]
        public void CalcMpIsTheChanceThatTheCardsSkillsCostMoreThanTheMp()
        {
            // A new Chara already has a setcard array, and the null middle slot is left empty to
            // show that empty slots are skipped.
            var chara = new Chara();
            chara.setcard[0] = new Card("a", 1);
            chara.setcard[0].CardParam.sp = 60;
            chara.setcard[0].CardParam.s_per = 500;
            chara.setcard[2] = new Card("b", 1);
            chara.setcard[2].CardParam.sp = 30;
            chara.setcard[2].CardParam.s_per = 1000;

            // b always fires twice (60); a firing once or twice takes the total past 100.
            chara.Param.sp = 100;
            // Trace: b costs 60 for its two firings, so the total passes 100 only if a fires at
            // least once; that has odds 1 − 0.5 × 0.5 = 0.75, compared to 9 decimal places.
            Assert.Equal(0.75, chara.CalcMp(), 9);
            chara.Param.sp = 180;
            // The largest total, 2 × 60 + 2 × 30 = 180, only equals the MP, so nothing counts and
            // the result is negative infinity, not 0.
            Assert.Equal(double.NegativeInfinity, chara.CalcMp());
        }

        static ElementStr E(Element type, int num)
        {
            return new ElementStr { type = type, num = num };
        }

        [Fact]
        public void ElementAdvantageRunsEarthWaterFireWindAndBackToEarth()
        {
            // Each element beats the next in the cycle and multiplies the attack by 1.2.
            Assert.Equal(1.2, E(Element.Earth, 20).GetElementFactor(Element.Water));
            Assert.Equal(1.2, E(Element.Water, 20).GetElementFactor(Element.Fire));
            Assert.Equal(1.2, E(Element.Fire, 20).GetElementFactor(Element.Wind));
            Assert.Equal(1.2, E(Element.Wind, 20).GetElementFactor(Element.Earth));
            // A disadvantage, a pair two apart and no element leave the attack as it is.
            Assert.Equal(1.0, E(Element.Water, 20).GetElementFactor(Element.Earth));
            Assert.Equal(1.0, E(Element.Earth, 20).GetElementFactor(Element.Fire));
            Assert.Equal(1.0, E(Element.Earth, 20).GetElementFactor(Element.None));

            // GetAffinity works on a different scale from GetElementFactor: an advantage gives
            // 1.2, being beaten gives −1.3, and a neutral pair gives 0 rather than 1.
            Assert.Equal(1.2, E(Element.Earth, 20).GetAffinity(E(Element.Water, 30)));
            Assert.Equal(-1.3, E(Element.Earth, 20).GetAffinity(E(Element.Wind, 30)));
            Assert.Equal(0.0, E(Element.Earth, 20).GetAffinity(E(Element.Fire, 30)));

            // The element weak to this one is the one it beats.
            Assert.Equal(Element.Water, E(Element.Earth, 20).GetWeakElement());
            Assert.Equal(Element.Earth, E(Element.Wind, 20).GetWeakElement());
        }

        [Fact]
        public void ImmunityFollowsTheAttacksTypeOrElement()
        {
            // Flags combine: this boss ignores physical attacks, fire, and attacks with no
            // element.
            var boss = new BParameter { ability = BattleAbility.ImmuneToPhysical | BattleAbility.ImmuneToFire | BattleAbility.ImmuneToNoElement };
            var magic = new BParameter { type = 2 };
            var fireMagic = new BParameter { type = 2 };
            fireMagic.element = E(Element.Fire, 10);
            var waterMagic = new BParameter { type = 2 };
            waterMagic.element = E(Element.Water, 10);

            // A type 1 attack with no element is refused as physical.
            Assert.True(boss.ImmuneTo(new BParameter { type = 1 }));
            // Magic with no element is refused through ImmuneToNoElement, not through any magic
            // flag.
            Assert.True(boss.ImmuneTo(magic));
            Assert.True(boss.ImmuneTo(fireMagic));
            // Water magic passes because no water flag is set.
            Assert.False(boss.ImmuneTo(waterMagic));
            // With no ability flags nothing is refused.
            Assert.False(new BParameter().ImmuneTo(new BParameter { type = 1 }));
        }

        [Fact]
        public void GrowthAddsTheTruncatedGainOfEachNonZeroStat()
        {
            var param = new BParameter { atk = 110, satk = 100, mag = 33, def = 0 };
            var grown = param.Growth(new GrowthRate { atk = 0.05, satk = 0.29, mag = 0.1, def = 0.5 }, 4);
            // 22, 116 (0.29 * 4 is a hair under 1.16 in floating point), 13.2 and nothing for 0.
            Assert.Equal(new[] { 132, 216, 46, 0 }, new[] { grown.atk, grown.satk, grown.mag, grown.def });
            // Zero levels return a value equal to the input.
            Assert.Equal(param, param.Growth(new GrowthRate { atk = 0.05 }, 0));
        }

        [Fact]
        public void TablesNameDuplicateBossesAAndBAndKeepASecondClassOneCardAsSala()
        {
            // All three boss rows share one name and differ in their hp figures, which
            // GetLBossData uses to tell them apart.
            LoadTables(
                boss: new[]
                {
                    Base + "石像,無,0,3,物,石,10,1000,300,100,60",
                    Base + "石像,無,0,4,魔,石,10,2000,600,100,60",
                    Base + "石像,無,0,5,地火,石,10,3000,900,100,60",
                },
                card: new[]
                {
                    Base + "剣士_1,無,0,10,R,1,3,1,物,50,300,10,10,100,200,0.05,0.05",
                    Base + "剣士_S,無,0,10,R,1,3,1,物,50,300,10,10,120,240,0.05,0.05",
                });

            // The first row keeps the plain name, and the later duplicates get A and B appended in
            // row order.
            Assert.Equal(new[] { "石像", "石像A", "石像B" }, LoWDataStatic.LBossDic.Keys);
            // The field holding 魔 becomes ImmuneToMagic, and 地火 sets both earth and fire.
            Assert.Equal(BattleAbility.ImmuneToMagic, LoWDataStatic.GetLBossData("石像", 2000).Param.ability);
            Assert.Equal(BattleAbility.ImmuneToEarth | BattleAbility.ImmuneToFire, LoWDataStatic.GetLBossData("石像", 3000).Param.ability);
            // An hp that matches no row gives null.
            Assert.Null(LoWDataStatic.GetLBossData("石像", 999));
            CardGroupStatic group = LoWDataStatic.CardGroupDic["剣士"];
            // 剣士_S is a second class-1 row in the same group, kept as Sala with its own atk of
            // 120.
            Assert.Equal(120, group.Sala.Param.atk);
            // The "+" suffix on the group name looks up Sala.
            Assert.Same(group.Sala, LoWDataStatic.GetCardData("剣士+", 1));
        }

        [Fact]
        public void AThirdClassOneCardFailsTheLoad()
        {
            string row = Base + "剣士_1,無,0,10,R,1,3,1,物,50,300,10,10,100,200,0.05,0.05";
            WriteTables(null, null, new[] { row, row, row });

            // A third class-1 row for one group makes the whole load fail.
            Assert.False(LoWDataStatic.LoadCsvFiles());
            // Exactly one console line is written for the failure.
            Assert.EndsWith("Error   :csvファイル読み取り失敗", Helpers.DrainConsole().Single());
        }

        static LBoss Dragon(int hp, int myDamage, bool myself)
        {
            // hp and myself pass through to GameData.Boss; my_damage is overwritten afterwards, so
            // any value in the record is replaced.
            LBoss boss = LBoss.FromAmfObject(Amf.Parse(Boss(1, "火竜", 20000, hp, myself, null)), DateTime.Now);
            boss.my_damage = myDamage;
            return boss;
        }

        [Fact]
        public void BossGoalIsTheKillOnYourOwnTheRewardWhileReachableElseLeavingOneHp()
        {
            LoadTables();
            var me = new Chara { chara_name = "見習い勇者" };
            (LBossGoal, int) Goal(LBoss boss)
            {
                var ideal = new IdealLBossBattle(me, boss);
                return (ideal.goal, ideal.rewardLeft);
            }

            // Your own boss is to be killed, and rewardLeft is all of its hp.
            Assert.Equal((LBossGoal.Kill, 5000), Goal(Dragon(5000, 0, true)));
            // Someone else's boss with 1000 damage done needs 2000 more for the reward.
            Assert.Equal((LBossGoal.Reward, 2000), Goal(Dragon(5000, 1000, false)));
            // The 2000 can't be dealt out of 1500 hp, so the goal falls to HP1 and rewardLeft is
            // hp − 1.
            Assert.Equal((LBossGoal.HP1, 1499), Goal(Dragon(1500, 1000, false)));
            // With 3000 already done, the goal is likewise HP1 at hp − 1.
            Assert.Equal((LBossGoal.HP1, 4999), Goal(Dragon(5000, 3000, false)));
            // A boss with 1 hp leaves nothing to deal without killing it, so there is no goal.
            Assert.Equal(LBossGoal.None, Goal(Dragon(1, 0, false)).Item1);
        }

        static BattleResult Result(bool win, params object[] battle)
        {
            // Wraps the battle members under "battle" next to the win flag, as one result record.
            return BattleResult.FromAmfObject(Amf.Parse(Amf.O("battle", Amf.O(battle), "win", win)));
        }

        [Fact]
        public void BossResultIsConfirmedOnlyForABossAndALossLogsAtMostHpLessOne()
        {
            LoadTables();
            ReceiveMe();
            LBoss boss = Dragon(1000, 0, false);
            // Confirm works on the boss held in MainData.LBossList, so the boss is registered
            // there first.
            MainData.LBossList.List.Add(boss.ld_id, boss);
            var ideal = new IdealLBossBattle(MainData.Me, boss);

            // A record with an e_attack list is not confirmed; Confirm returns null.
            Assert.Null(Result(false, "attack", new object[] { Attack(0, 10) }, "e_attack", new object[0]).Confirm(ideal));
            Assert.NotNull(Result(false, "attack", new object[] { Attack(0, 5000) }).Confirm(ideal));
            // 5000 damage against 1000 hp is cut to 999 (hp − 1), so a loss never logs a kill: the
            // boss is left at 1 hp and stays in the list.
            Assert.Equal(1, boss.hp);
            Assert.Equal(999, boss.my_damage);
            Assert.Contains(boss.ld_id, MainData.LBossList.List.Keys);
        }

        [Fact]
        public void TowerOddsAreSureWhenTheDamageRangesDoNotOverlap()
        {
            var strong = new Chara { chara_name = "強者", lv = 50 };
            strong.Param = new BParameter { atk = 900, def = 500, rst = 500, balance = 10, type = 1, sp = 500 };
            strong.myself = true;
            // weak keeps the default parameters, so the two damage ranges can't overlap.
            var weak = new Chara { chara_name = "弱者", lv = 1 };

            var win = new IdealTowerBattle(strong, weak);
            win.CalcOdds(100);
            // The percentage is right-aligned, so 100.0 and 0.0 end at the same column.
            Assert.Equal("[対戦]勝率  100.0%", win.GetTextBoxText());

            // The sides are swapped: a level-1 chara faces an equipped one.
            var loss = new IdealTowerBattle(new Chara { chara_name = "弱者", Param = BParameter.Lv1Chara }, Equipped(
                "r_hand", Amf.O("item_name", "a", "atk", 900), "body", Amf.O("item_name", "c", "def", 500)));
            loss.CalcOdds(100);
            Assert.Equal("[対戦]勝率    0.0%", loss.GetTextBoxText());
        }
    }
}
