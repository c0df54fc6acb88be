/*
 * LoWDataStatic holds process-wide lookup tables for bosses, equipment and card groups.
 * LoadCsvFiles fills them from three Shift-JIS CSV files under Program.DataDir. The Get* methods
 * read those tables and return null on any miss. The card and equipment lookups drop a " +n" style
 * suffix before searching, so enhanced item names resolve to their base entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BravaLix._Library;
using System.IO;
using NetMonitor.View;

namespace NetMonitor.LoW.StaticData
{
    static class LoWDataStatic
    {
        public static readonly Dictionary<string, LBossStatic> LBossDic
            = new Dictionary<string, LBossStatic>();
        public static readonly Dictionary<string, EquipmentStatic> EquipDic
            = new Dictionary<string, EquipmentStatic>();
        public static readonly Dictionary<string, CardGroupStatic> CardGroupDic
            = new Dictionary<string, CardGroupStatic>();

        public static CardStatic GetCardData(string key, int card_class)
        {
            // Only classes 1 to 3 are valid; anything else returns null without a lookup.
            if (card_class < 1 || card_class > 3) { return null; }
            // The name is cut at the first '+' only when it is not at position 0. For example, "X
            // +3" becomes "X".
            int len = key.IndexOf('+');
            if (len > 0)
            {
                key = key.Substring(0, len).Trim();
            }
            if (CardGroupDic.ContainsKey(key))
            {
                CardGroupStatic group = CardGroupDic[key];
                // For class 1, a second class-1 row stored as Sala takes precedence over the
                // regular class-1 card.
                if (card_class == 1 && group.Sala != null) { return group.Sala; }
                return group.Cards[card_class - 1];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Tries key, key+"A" and key+"B", the names LoadCsvFiles gives to duplicate boss names,
        /// and returns the first whose max_hp matches. It returns null when none match.
        /// </summary>
        public static LBossStatic GetLBossData(string key, int max_hp)
        {
            LBossStatic ret;
            if (LBossDic.ContainsKey(key))
            {
                ret = LBossDic[key];
                if (ret.max_hp == max_hp) { return ret; }
            }
            if (LBossDic.ContainsKey(key + "A"))
            {
                ret = LBossDic[key + "A"];
                if (ret.max_hp == max_hp) { return ret; }
            }
            if (LBossDic.ContainsKey(key + "B"))
            {
                ret = LBossDic[key + "B"];
                if (ret.max_hp == max_hp) { return ret; }
            }
            else { return null; }
            return null;
        }

        public static EquipmentStatic GetEquipData(string key)
        {
            int len = key.IndexOf('+');
            if (len > 0)
            {
                key = key.Substring(0, len).Trim();
            }
            if (EquipDic.ContainsKey(key))
            {
                return EquipDic[key];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Any exception inside the try logs an error and returns false. Rows added before the
        /// failure stay in the tables.
        /// </summary>
        public static bool LoadCsvFiles()
        {
            try
            {
                FileStream fs = null;
                StreamReader sr = null;
                string filepath_boss = Program.DataDir + @"boss.csv";
                string filepath_equip = Program.DataDir + @"equip.csv";
                string filepath_card = Program.DataDir + @"card.csv";
                string buffer = null;
                using (fs = new FileStream(filepath_boss, FileMode.Open))
                {
                    {
                        sr = new StreamReader(fs, Encoding.GetEncoding("SHIFT-JIS"));
                        while ((buffer = sr.ReadLine()) != null)
                        {
                            // Blank lines, lines starting with '#' and lines starting with a comma
                            // are skipped in all three files.
                            if (buffer.Length == 0 || buffer.StartsWith("#") || buffer.StartsWith(","))
                            {
                                continue;
                            }
                            string[] tokens = buffer.Split(',');
                            LBossStatic boss = new LBossStatic();
                            boss.ReadCsvLine(tokens);
                            string key = boss.GetDictionaryKey();
                            // The second boss row with the same key is stored under key+"A" and
                            // the third under key+"B". A fourth collides on "B", so Add throws and
                            // the whole load fails.
                            if (LBossDic.ContainsKey(key))
                            {
                                key = key + "A";
                                if (LBossDic.ContainsKey(key))
                                {
                                    key = boss.GetDictionaryKey() + "B";
                                }
                            }
                            LBossDic.Add(key, boss);
                        }
                    }
                }
                using (fs = new FileStream(filepath_equip, FileMode.Open))
                {
                    sr = new StreamReader(fs, Encoding.GetEncoding("SHIFT-JIS"));
                    while ((buffer = sr.ReadLine()) != null)
                    {
                        if (buffer.Length == 0 || buffer.StartsWith("#") || buffer.StartsWith(","))
                        {
                            continue;
                        }
                        string[] tokens = buffer.Split(',');
                        if (tokens.Length < 1 || tokens[0].Length == 0) { continue; }
                        EquipmentStatic equip = new EquipmentStatic();
                        equip.ReadCsvLine(tokens);
                        // A duplicate equipment key makes Add throw, which fails the load.
                        EquipDic.Add(equip.GetDictionaryKey(), equip);
                    }
                }
                using (fs = new FileStream(filepath_card, FileMode.Open))
                {
                    {
                        sr = new StreamReader(fs, Encoding.GetEncoding("SHIFT-JIS"));
                        while ((buffer = sr.ReadLine()) != null)
                        {
                            if (buffer.Length == 0 || buffer.StartsWith("#") || buffer.StartsWith(","))
                            {
                                continue;
                            }
                            string[] tokens = buffer.Split(',');
                            CardStatic card = new CardStatic();
                            card.ReadCsvLine(tokens);
                            string key = card.GetDictionaryKey();
                            CardGroupStatic tmpGroup = null;
                            if (CardGroupDic.ContainsKey(key))
                            {
                                tmpGroup = CardGroupDic[key];
                            }
                            else
                            {
                                tmpGroup = new CardGroupStatic();
                                CardGroupDic.Add(key, tmpGroup);
                            }
                            // The first row for each class fills its slot. A second class-1 row
                            // becomes Sala. Any other repeat throws and fails the load.
                            if (tmpGroup.Cards[card.card_class - 1] == null)
                            {
                                tmpGroup.Cards[card.card_class - 1] = card;
                            }
                            else
                            {
                                if (card.card_class == 1 && tmpGroup.Sala == null)
                                {
                                    tmpGroup.Sala = card;
                                }
                                else
                                {
                                    throw new Exception("card.csvに重複データあり");
                                }
                            }
                            card.Group = tmpGroup;
                            // One doubtful card marks its whole group as Doubt.
                            if (card.Doubt) { card.Group.Doubt = true; }
                        }
                    }
                }
            }
            catch
            {
                NMConsole.TextEnqueue("csvファイル読み取り失敗", View.TextType.Error);
                return false;
            }
            NMConsole.TextEnqueue("csvファイル読み取り完了", View.TextType.FileLoad);
            return true;
        }
    }
}
