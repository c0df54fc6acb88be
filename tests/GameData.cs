/*
 * Builds test inputs in the game's form: three CSV tables written to a fresh temporary folder and
 * loaded through LoWDataStatic, and AMF object trees for the player, other characters, large
 * bosses, damage entries and attacks. The tests pass these trees to Amf.Reply, which serializes
 * them for MainData.ReceiveData.
 */
using System;
using NetMonitor.LoW;
using NetMonitor.LoW.StaticData;
using Xunit;

namespace LowMonitor.Tests
{
    /// <summary>Hand-made tables and bodies in the game's form, shared by the job and rule tests.</summary>
    static class GameData
    {
        /// <summary>
        /// Leading columns shared by every default table row below.
        /// </summary>
        public const string Base = "0,一般,常設,";

        /// <summary>Writes the three tables in Shift-JIS and loads them as the window does.</summary>
        public static void LoadTables(string[] boss = null, string[] equip = null, string[] card = null)
        {
            WriteTables(boss, equip, card);
            // Loading must succeed; the lines it logs are then drained, so each test starts with
            // an empty text queue.
            Assert.True(LoWDataStatic.LoadCsvFiles());
            Helpers.DrainConsole();
        }

        public static void WriteTables(string[] boss, string[] equip, string[] card)
        {
            string dir = Helpers.TempDir();
            // A null argument takes the default table: a line starting with '#' followed by its
            // rows.
            Helpers.WriteCsv(dir, "boss.csv", boss ?? new[] { "#boss", Base + "火竜,火,0,5,なし,竜,20,20000,3000,150,120" });
            Helpers.WriteCsv(dir, "equip.csv", equip ?? new[] { "#equip", Base + "鉄の斧,無,0,右手,剣,0,1,5,5,400,0,0,0" });
            Helpers.WriteCsv(dir, "card.csv", card ?? new[]
            {
                "#card",
                Base + "剣士_1,無,0,10,R,1,3,1,物,50,300,10,10,100,200,0.05,0.05",
                Base + "剣士_2,無,0,20,SR,2,5,10,物,60,300,10,10,150,300,0.05,0.05",
            });
            // This is set after the files exist; DataDir becomes dir + LoWData\, the folder
            // WriteCsv wrote to.
            Helpers.SetExeDir(dir);
        }

        public static Amf.Obj CardData(string name, string cls, int setFlg, int atk, int satk)
        {
            // Only the name, class, set flag, atk and satk vary; level 10 and the other stats are
            // the same for every card.
            return Amf.O("card_name", name, "class", cls, "card_lv", 10, "set_flg", setFlg, "setcost", 5,
                "card_type", 1, "sp", 80, "card_per", 300, "critical", 10, "balance", 15,
                "card_atk", atk, "card_satk", satk);
        }

        public static Amf.Obj Me()
        {
            // These numbers feed JobTests: 4 * max(320, 90) + 180 + 420 + 160 + 380 = 2420, the
            // quest-boss figure asserted there.
            return Amf.O(
                "chara_id", "1001",
                "chara_name", "見習い勇者",
                "lv", 12,
                "action", Amf.O("energy", Amf.O("now", 30, "max", 50, "next_up", 100),
                                "force", Amf.O("now", 3, "max", 5, "next_up", 50)),
                "parameter", Amf.O("atk", 320, "mag", 90, "def", 150, "rst", 110, "balance", 10, "critical", 15, "sp", 240),
                "equip", Amf.O("r_hand", Amf.O("item_name", "鋼の剣+3", "item_type", 1, "atk", 240)),
                "setcard", new object[] { CardData("炎の剣士", "1", 1, 180, 420), CardData("氷の魔導士", "2", 2, 160, 380) });
        }

        public static void ReceiveMe()
        {
            MainData.ReceiveData(Amf.Reply("chara_data", Me()), DateTime.Now);
        }

        public static Amf.Obj Other(string name)
        {
            // The id is '9' plus the name's length, so 依頼主 gets 93 and 通りすがり gets 95; names of
            // equal length share an id.
            return Amf.O("chara_id", "9" + name.Length, "chara_name", name, "lv", 30);
        }

        /// <summary>
        /// A large-boss entry as the list sends it, with its owner; the detail leaves the owner
        /// out, since a reply's own chara_data is the player's status.
        /// </summary>
        public static Amf.Obj Boss(int ldId, string name, int maxHp, int hp, bool myself, object[] recentDamage, bool detail = false)
        {
            // Members are added in the order ld_id, myself, chara_data, lboss, recent_damage, and
            // the AMF writer keeps that order; lb_id is 'b' plus ldId.
            var boss = Amf.O("ld_id", ldId, "myself", myself);
            if (!detail)
                boss.Add(new System.Collections.Generic.KeyValuePair<string, object>("chara_data", Other("依頼主")));
            boss.Add(new System.Collections.Generic.KeyValuePair<string, object>("lboss", Amf.O("lboss_name", name, "lboss_rank", 5, "max_hp", maxHp, "hp", hp, "req_force", 20, "lb_id", "b" + ldId)));
            if (recentDamage != null)
                boss.Add(new System.Collections.Generic.KeyValuePair<string, object>("recent_damage", recentDamage));
            return boss;
        }

        public static Amf.Obj Damage(Amf.Obj chara, int damage)
        {
            return Amf.O("chara_data", chara, "damage", damage);
        }

        public static Amf.Obj Attack(int action, int atk, bool skill = false)
        {
            // Every attack carries an element with an empty type and num 0.
            return Amf.O("action", action, "atk", atk, "skill", skill, "element", Amf.O("type", "", "num", 0));
        }
    }
}
