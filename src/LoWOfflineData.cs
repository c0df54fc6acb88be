/*
 * Decodes captured AMF messages, keeps a shared model of the player, other characters, cards and
 * LBoss entries, and turns it into win-odds predictions shown on the console tabs.
 * MainData.ReceiveData checks the message shape, refreshes the player from "chara_data", then acts
 * on the first recognised top-level key, which also decides the screen state kept between
 * messages. A tower "target" builds an IdealTowerBattle, whose CalcExpectedValue must run before
 * CalcOdds, and the boss screen builds or reuses an IdealLBossBattle. A later "battle" result is
 * compared with the last prediction only when the remembered state matches its type. LBoss and
 * LBossDamageLog build boss records and set Doubt when live values disagree with static data, and
 * EquipmentStatic reads one equipment csv row.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BravaLix._Library;

namespace NetMonitor
{
    namespace LoW.BattleData
    {
//---------------------------------------------------------
// 理想値計算(対混沌の塔)
//---------------------------------------------------------

        class IdealTowerBattle : AbstractIdealBattle
        {
            /// <summary>
            /// Win probability in 0..1 after CalcOdds; set to positive or negative infinity when
            /// the total damage ranges of the two sides cannot overlap, which GetTextBoxText prints
            /// as 100.0% or 0.0%.
            /// </summary>
            public double Odds;
            // 0:me 1:target
            public readonly Chara[] chara = new Chara[2];
            // 0:me 1:target
            public readonly ExpectedDamage[][] damages = new ExpectedDamage[2][];
            private ExpectedDamage[] DamAve = new ExpectedDamage[2];

            /// <summary>
            /// The player is stored at index 0 and the opponent at index 1. For an opponent not
            /// flagged myself, every card with static data is replaced by CreateBestCard(-1). This
            /// writes into the opponent's own setcard array, so the Chara object cached by MainData
            /// keeps the replaced cards after this prediction is gone.
            /// </summary>
            public IdealTowerBattle(Chara me, Chara target)
                : base()
            {
                chara[0] = me;
                chara[1] = target;
                if (!target.myself)
                {
                    // 情報用の装備カードを最強育成済みのものに　さらに、それが無ければ4MAXで上書き
                    for (int i = 0; i < target.setcard.Length; i++)
                    {
                        if (target.setcard[i] != null && target.setcard[i].StaticData != null)
                        {
                            target.setcard[i] = target.setcard[i].StaticData.CreateBestCard(-1);
                        }
                    }
                }
            }

            #region Output
            /// <summary>
            /// Returns a message and stops early when the player has no name, or when either calced
            /// or expected is still false, so both CalcExpectedValue and CalcOdds must have run.
            /// Otherwise it prints the caveats and a "name (element) vs name (element)" header. For
            /// each side it prints a title row, a name row, three card rows and a total row, then
            /// appends the one-line odds text from GetTextBoxText.
            /// </summary>
            public override string GetConsoleText()
            {
                StringBuilder sb = new StringBuilder();
                if (string.IsNullOrEmpty(chara[0].chara_name))
                {
                    sb.Append("情報不足により計算不能"); sb.Append(Environment.NewLine);
                    sb.Append("自分の情報がありません"); sb.Append(Environment.NewLine);
                    sb.Append("装備、街に戻る等をクリックして情報を更新して下さい");
                    return sb.ToString();
                }
                else if (!calced || !expected)
                {
                    sb.Append("不明な理由により計算失敗"); sb.Append(Environment.NewLine);
                    sb.Append("プログラムのエラーです"); sb.Append(Environment.NewLine);
                    return sb.ToString();
                }
                if (!chara[0].cardInfoComplete)
                {
                    sb.Append("◆自己カードの育成情報がありません(最良育成を仮定)"); sb.Append(Environment.NewLine);
                }
                if (Doubt)
                {
                    sb.Append("◆装備またはカードのcsv情報が不足または矛盾しています"); sb.Append(Environment.NewLine);
                }
                sb.Append("※対戦相手のカードは最良の育成(2MM、4MM)を仮定します"); sb.Append(Environment.NewLine);
                sb.Append("※期待値の計算にはMPを考慮しません"); sb.Append(Environment.NewLine);
                sb.Append(chara[0].chara_name);
                sb.Append(" (");
                sb.Append(chara[0].Param.element.ToString());
                sb.Append(") vs ");
                sb.Append(chara[1].chara_name);
                sb.Append(" (");
                sb.Append(chara[1].Param.element.ToString());
                sb.Append(") :"); sb.Append(Environment.NewLine);
                for (int i = 0; i < 2; i++)
                {
                    // j = -1 is the column title row, 0 the character row, 1..3 the card slots and
                    // 4 the total, which matches the five damage rows plus a header.
                    for (int j = -1; j < 5; j++)
                    {
                        string name = "";
                        int count = 0;
                        Chara c = chara[i];
                        if (j == -1)
                        {
                            if (i == 0) { name = " -You- "; }
                            else { name = " -Opponent- "; }
                        }
                        else if (j == 0) { name = c.chara_name; }
                        else if (j == 4) { name = "合計"; }
                        else
                        {
                            Card card = c.setcard[j - 1];
                            // An empty slot or a card without csv data prints a short line and
                            // skips the padding and damage columns for that row.
                            if (card == null) { sb.Append("(カードなし)"); sb.Append(Environment.NewLine); continue; }
                            name = card.NameWithClass;
                            if (card.Info == CardInfo.Unknown) { sb.Append(name); sb.Append("(csvデータなし)"); sb.Append(Environment.NewLine); continue; }
                        }
                        sb.Append(name);
                        // Padding uses the display width from LangManager.GetStrlenLang rather
                        // than string.Length, so mixed-width names line up. A name three units
                        // shorter than MAX_NAME_COUNT gets three spaces, and a name at or over the
                        // limit gets none.
                        count = LangManager.GetStrlenLang(name);
                        if (count < MAX_NAME_COUNT) { sb.Append(new string(' ', MAX_NAME_COUNT - count)); }
                        if (j == -1)
                        {
                            sb.Append(ExpectedDamage.Title);
                        }
                        else
                        {
                            sb.Append(damages[i][j].ToString());
                            if (j == 0) { sb.Append(" * 3"); }
                            else if (j != 4) { sb.Append(" * 2"); }
                        }

                        sb.Append(Environment.NewLine);
                    }
                }
                sb.Append(GetTextBoxText());
                return sb.ToString();
            }

            /// <summary>
            /// Before CalcOdds has set calced, only the "情報不足" text is returned. Values above
            /// 0.9995 or below 0.0005 would round to 100.0 or 0.0 under one decimal, so they are
            /// shown as "&gt;99.9%" and "&lt; 0.1%" instead. For example, Odds 0.4237 becomes "
            /// 42.4%" through the right-aligned width-5 format.
            /// </summary>
            public override string GetTextBoxText()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("[対戦]勝率  ");
                if (!calced) { sb.Append("情報不足"); return sb.ToString(); }
                if (double.IsPositiveInfinity(Odds))
                {
                    sb.Append("100.0%");
                }
                else if (double.IsNegativeInfinity(Odds))
                {
                    sb.Append("  0.0%");
                }
                else if (Odds > 0.9995)
                {
                    sb.Append(">99.9%");
                }
                else if (Odds < 0.0005)
                {
                    sb.Append("< 0.1%");
                }
                else
                {
                    sb.Append(string.Format("{0,5:0.0}%", Odds * 100));
                }
                if (Doubt)
                {
                    sb.Append(" (csvデータ不足)");
                }
                return sb.ToString();
            }

            #endregion Output

            #region 勝率計算

            /// <summary>
            /// Needs a named player and computes expected values first if they are missing. It
            /// recomputes Doubt from both characters' parameters and cards before anything else, so
            /// the csv warning holds even for the certain-win or certain-loss shortcut. Otherwise
            /// it draws SimulateCount damage samples per side from m_DamageSimulate and compares
            /// every pairing of them.
            /// </summary>
            public void CalcOdds(int SimulateCount)
            {
                // 計算不能 return;
                if (string.IsNullOrEmpty(chara[0].chara_name)) { return; }
                // 期待値を計算していなければ やる
                if (!expected) { CalcExpectedValue(); }
                // 精度判定
                Doubt = false;
                foreach (Chara c in chara)
                {
                    if (c.ParamIsDoubt) { Doubt = true; }
                    foreach (Card card in c.setcard)
                    {
                        if (card != null && card.Doubt) { Doubt = true; }
                    }
                }
                // 計算の必要がない場面 (確定勝ち/負け)
                if (damages[0][4].Min > damages[1][4].Max)
                {
                    Odds = double.PositiveInfinity;
                    calced = true;
                    return;
                }
                if (damages[0][4].Max < damages[1][4].Min)
                {
                    Odds = double.NegativeInfinity;
                    calced = true;
                    return;
                }
                int[] me = m_DamageSimulate(SimulateCount, chara[0], chara[1].Param);
                int[] target = m_DamageSimulate(SimulateCount, chara[1], chara[0].Param);
                // 計算値比較
                System.Array.Sort(me);
                System.Array.Sort(target);
                {
                    // The counters are long because win can reach SimulateCount squared, which
                    // exceeds int once SimulateCount passes 46340.
                    long i0 = 0;
                    long i1 = 0;
                    long win = 0;
                    while (true)
                    {
                        // When me[i0] is below target[i1], the i1 target samples already passed
                        // are all at or below me[i0], so i1 winning pairs are added, ties
                        // included. Trace with me=[3,5] and target=[4,5]: 3<4 adds 0, then 5
                        // passes 4 and 5, and the tail adds (2-1)*2=2, so win=2 out of 4 pairs and
                        // Odds=0.5.
                        if (me[i0] < target[i1])
                        {
                            ++i0;
                            win += i1;
                            if (i0 >= SimulateCount) { break; }
                        }
                        else
                        {
                            ++i1;
                            // The merge reads me[i0] and target[i1] directly, so both arrays must
                            // hold at least SimulateCount entries.
                            if (i1 >= SimulateCount)
                            {
                                // i0側の残りすべてが勝ち
                                win += (SimulateCount - i0) * SimulateCount;
                                break;
                            }
                        }
                    }
                    // Dividing by SimulateCount here and again below gives win / SimulateCount²,
                    // the share of all sample pairs in which the player's total is at least the
                    // opponent's.
                    Odds = (double)win / SimulateCount;
                }
                Odds /= SimulateCount;
                calced = true;
            }

            /// <summary>
            /// chara[1].CalcParam runs first because chara[1].Param is read twice: once when the
            /// opponent attacks and once as the defence the player's row is computed against. The
            /// player's Param is used as it is already held.
            /// </summary>
            public void CalcExpectedValue()
            {
                // 計算不能 return;
                if (string.IsNullOrEmpty(chara[0].chara_name)) { return; }
                chara[1].CalcParam();
                damages[0] = m_ExpectedValue(chara[0], chara[1].Param);
                damages[1] = m_ExpectedValue(chara[1], chara[0].Param);
                expected = true;
            }


            #endregion 勝率計算

        }
    }
}
namespace NetMonitor
{
    namespace LoW.StaticData
    {
        /// <summary>
        /// Static equipment record built from one csv row. The base class reads the leading
        /// columns, and this class continues at column 6.
        /// </summary>
        class EquipmentStatic : AbstractLoWDataStatic
        {
            public EquipmentArea area { get; set; }
            public int item_rarity { get; set; }
            public int Lv制限 { get; set; }
            public int plus_max { get; set; }
            public int sell_cost { get; set; }
            public GrowthRate GRate;

            /// <summary>
            /// Column 6 picks the slot and column 7 the type: 剣/盾/鎧 give type 1 and 杖/腕輪/服 give
            /// type 2. Any unknown value sets Doubt plus a None or -1 sentinel. Columns 8..15 are
            /// sp, level limit, critical, balance, atk, mag, def and rst, and int.Parse throws on a
            /// malformed number.
            /// </summary>
            public override void ReadCsvLine(string[] tokens)
            {
                base.ReadCsvLine(tokens);
                int i = 6;
                switch (tokens[i++])
                {
                    case "右手": area = EquipmentArea.r_hand; break;
                    case "左手": area = EquipmentArea.l_hand; break;
                    case "体": area = EquipmentArea.body; break;
                    default: Doubt = true; area = EquipmentArea.None; break;
                }
                switch (tokens[i++])
                {
                    case "剣": case "盾": case "鎧": Param.type = 1; break;
                    case "杖": case "腕輪": case "服": Param.type = 2; break;
                    default: Doubt = true; Param.type = -1; break;
                }
                Param.sp = int.Parse(tokens[i++]);
                Lv制限 = int.Parse(tokens[i++]);
                Param.critical = int.Parse(tokens[i++]);
                Param.balance = int.Parse(tokens[i++]);
                Param.atk = int.Parse(tokens[i++]);
                Param.mag = int.Parse(tokens[i++]);
                Param.def = int.Parse(tokens[i++]);
                Param.rst = int.Parse(tokens[i++]);
                // When column 16 is present and non-empty, columns 17..20 must also exist, because
                // growth rates and sell_cost are then read without further length checks. In the
                // fallback branch sell_cost keeps its default of 0.
                if (tokens.Length > i && tokens[i].Length > 0)
                {
                    GRate.atk = double.Parse(tokens[i++]);
                    GRate.mag = double.Parse(tokens[i++]);
                    GRate.def = double.Parse(tokens[i++]);
                    GRate.rst = double.Parse(tokens[i++]);
                    sell_cost = int.Parse(tokens[i++]);
                }
                else
                {
                    m_SetGrowthRate();
                }                
            }
            
            #region Growth

            /// <summary>
            /// Default growth rates chosen by slot and type. Right hand gets 0.05 on atk (type 1)
            /// or mag. Left hand splits 0.02/0.03 between def and rst, and body splits 0.05/0.02,
            /// with the larger share on def for type 1. Any type other than 1, including the -1
            /// sentinel, takes the second branch, and area None leaves GRate untouched.
            /// </summary>
            public void m_SetGrowthRate()
            {
                // プロトプラズム装備
                switch (area)
                {
                    case EquipmentArea.r_hand:
                        if (Param.type == 1)
                        {
                            // 右手装備商より攻撃成長値を付与
                            GRate.atk = 0.05;
                        }
                        else
                        {
                            // 右手装備商より魔攻成長値を付与
                            GRate.mag = 0.05;
                        }
                        break;
                    case EquipmentArea.l_hand:
                        if (Param.type == 1)
                        {
                            // 左手装備商より物防→魔防成長値を付与
                            GRate.def = 0.02;
                            GRate.rst = 0.03;
                        }
                        else
                        {
                            // 左手装備商より魔防→物防成長値を付与
                            GRate.def = 0.03;
                            GRate.rst = 0.02;
                        }
                        break;
                    case EquipmentArea.body:
                        if (Param.type == 1)
                        {
                            // 体装備賞より物防→魔防成長値を付与
                            GRate.def = 0.05;
                            GRate.rst = 0.02;
                        }
                        else
                        {
                            // 体装備賞より魔防→物防成長値を付与
                            GRate.def = 0.02;
                            GRate.rst = 0.05;
                        }
                        break;
                }
            }

            #endregion Growth

            #region Interface

            /// <summary>
            /// Entries are keyed by name alone, so two csv rows with the same name map to the same
            /// key.
            /// </summary>
            public override string GetDictionaryKey()
            {
                return name;
            }

            #endregion Interface
        }
    }
    namespace LoW
    {
        /// <summary>
        /// Process-wide state shared by every received message: the player, cached characters, card
        /// and equipment lists, and the LBoss list.
        /// </summary>
        static class MainData
        {
            /// <summary>
            /// The player's single Chara. GetChara hands it back whenever a name matches, so the
            /// player is never added to CharaList.
            /// </summary>
            public static Chara Me = new Chara();
            public static List<Card> CardList = new List<Card>();
            public static List<Equipment> EquipmentList = new List<Equipment>();
            /// <summary>
            /// Other characters seen in messages, keyed by chara_name and updated in place when
            /// they appear again.
            /// </summary>
            public static Dictionary<string, Chara> CharaList = new Dictionary<string, Chara>();
            public static LBossList LBossList = new LBossList();
            
#region AMF and Network

            /// <summary>
            /// A name matching the player returns Me without applying chara_data; Me changes only
            /// through RenewCharaData. A known name is updated in place. A new Chara is filed under
            /// the chara_name it holds after UpdateData.
            /// </summary>
            public static Chara GetChara(AmfFormat.AmfObjectData chara_data, DateTime time)
            {
                Chara chara = null;
                string name = chara_data.GetMember("chara_name").GetStrValue();
                if (Me.chara_name == name) { return Me; }
                if (CharaList.ContainsKey(name))
                {
                    chara = CharaList[name];
                    chara.UpdateData(chara_data, time);
                    return chara;
                }
                chara = new Chara();
                chara.UpdateData(chara_data, time);
                CharaList.Add(chara.chara_name, chara);
                return chara;
            }


            /// <summary>
            /// Setting myself after the update is what lets IdealTowerBattle skip the best-card
            /// replacement for the player and lets LBoss.UpdateData count the player's own damage.
            /// </summary>
            public static void RenewCharaData(AmfFormat.AmfObjectData chara_data, DateTime time)
            {
                Me.UpdateData(chara_data, time);
                Me.myself = true;
            }

            public static void ReceiveData(Network.Datagram data)
            {
                // Only datagrams of type X_AMF are decoded; everything else is ignored silently.
                if (data.type != Network.DatagramType.X_AMF) { return; }
                ReceiveData(data.Payload, data.Time);
            }

            /// <summary>
            /// Fills tab 0 with the player's summary and sets the same focus request that is used
            /// after the player's status is renewed.
            /// </summary>
            public static void Start()
            {
                View.NMConsole.TabTextList[0] = Me.MyData();
                View.NMConsole.NeedFocus = true;
                View.NMConsole.FocusTab = -1;
            }

            /// <summary>
            /// The last prediction made. It outlives the message that created it, so a later
            /// "battle" result can be checked against it and a boss prediction can be reused while
            /// ld_id stays the same.
            /// </summary>
            private static BattleData.AbstractIdealBattle lastIdeal;
            /// <summary>
            /// The last recognised screen. It changes only when a message yields a state that is
            /// neither None nor the current one.
            /// </summary>
            private static LowState state;
            
            /// <summary>
            /// Any decode failure, or any shape other than one header and one message whose data is
            /// an object ending in "auth" = true, prints one error line and returns. Accepted
            /// messages update the player first, then go through the key dispatch, and a failure in
            /// that stage is reduced to one error line by the catch below.
            /// </summary>
            public static void ReceiveData(byte[] buffer, DateTime time)
            {
                AmfFormat.Amf0Archive archive = null;
                try
                {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer))
                    {
                        archive = AmfFormat.Amf0Reader.ReadAmf0(ms);
                    }
                }
                catch
                {
                    View.NMConsole.TextEnqueue("amfの解釈に失敗しました", View.TextType.Error);
                    return;
                }
                if (archive != null && archive.Headers.Length == 1 && archive.Headers[0].HeaderData != null
                    && archive.Messages.Length == 1 && archive.Messages[0].Data != null)
                {
                    // ok
                }
                else
                {
                    View.NMConsole.TextEnqueue("定型外amfデータ", View.TextType.Error);
                    return;
                }
                AmfFormat.AmfObjectData root = archive.Messages[0].Data as AmfFormat.AmfObjectData;
                if (root == null || root.Members.Count == 0)
                {
                    View.NMConsole.TextEnqueue("定型外amfデータ", View.TextType.Error);
                    return;
                }
                AmfFormat.AmfObjectMember terminalMember = root.Members[root.Members.Count - 1];
                if (terminalMember.Key != "auth" || !(terminalMember.Value is AmfFormat.AmfBooleanData) || !(terminalMember.Value as AmfFormat.AmfBooleanData).b)
                {
                    View.NMConsole.TextEnqueue("定型外amfデータ", View.TextType.Error);
                    return;
                }
                // The debug dump is written before any processing, so even messages that later
                // fail are captured.
                if (Program.FlagOutputTxt) { Program.OutputDebugFile(root, ".txt", time); }
                try
                {
                    LowState CurrentState = LowState.None;
                    // エラー(リセマラ直後等)の場合に、
                    // とりあえずamfの先頭にあるステータス情報(Me)だけは更新するため ここに
                    AmfFormat.AmfObjectData amf_chara_data = root.GetMember("chara_data") as AmfFormat.AmfObjectData;
                    bool RenewMyStatus = false;
                    if (amf_chara_data != null) { RenewCharaData(amf_chara_data, time); RenewMyStatus = true; }
                    // Only the first member whose key appears in the switch is handled. Each
                    // handled case ends in the break after the switch, which leaves the loop,
                    // while unknown keys hit continue. The member order in the message therefore
                    // decides which key wins.
                    foreach (AmfFormat.AmfObjectMember obj in root.Members)
                    {
                        switch (obj.Key)
                        {
                            case "lboss_list":
                                CurrentState = LowState.LBossList;
                                // The value is cast to an array without a check; if it is another
                                // type, the resulting exception lands in the outer catch.
                                LBossList.UpdateData((obj.Value as AmfFormat.AmfArrayData).Array, time);
                                View.NMConsole.NeedFocus = true; View.NMConsole.FocusTab = 1;
                                View.NMConsole.TabTextList[1] = LBossList.GetConsoleText();
                                View.NMConsole.TextBoxText = LBossList.GetTextBoxText();
                                break;
                            case "recent_damage":
                                CurrentState = LowState.LBoss;
                                LBossList.LastLBoss = LBossList.GetLBoss(root, time);
                                break;
                            case "rank_data": CurrentState = LowState.Tower; break;
                            case "target":
                                {
                                    AmfFormat.AmfData passNum = root.GetMember("pass_num");
                                    if (passNum != null) { passNum.GetIntValue(); }
                                    Chara target = GetChara(obj.Value as AmfFormat.AmfObjectData, time);
                                    // The opponent's rank is overwritten with the player's before
                                    // the prediction is built.
                                    target.battle_rank = Me.battle_rank;// 他人の場合はランキングが無いので仮入れ
                                    // The prediction is built, computed and displayed on tab 3,
                                    // then stored so the next "battle" message can compare the
                                    // real result with it.
                                    BattleData.IdealTowerBattle ideal = new BattleData.IdealTowerBattle(Me, target);
                                    ideal.CalcExpectedValue();
                                    ideal.CalcOdds(Setting.Config.Instance.NumberOfSimBattle);
                                    {
                                        View.NMConsole.NeedFocus = true; View.NMConsole.FocusTab = 3;
                                        View.NMConsole.TabTextList[3] = ideal.GetConsoleText();
                                        View.NMConsole.TextBoxText = ideal.GetTextBoxText();
                                    }
                                    CurrentState = LowState.Tower_Opponent;
                                    lastIdeal = ideal;
                                    break;
                                }
                            case "battle":
                                // An array value under "battle" is not a single result, so it ends
                                // the loop without doing anything.
                                if (obj.Value is AmfFormat.AmfArrayData) { break; }
                                BattleData.BattleResult result = BattleData.BattleResult.FromAmfObject(root);
                                string text = null;
                                if (lastIdeal != null)
                                {
                                    // This compares against the state kept from earlier messages,
                                    // since this case leaves CurrentState at None. The check only
                                    // runs if the previous screen was the matching tower opponent
                                    // or LBoss screen.
                                    if (result.type == BattleData.BattleType.Tower && state == LowState.Tower_Opponent)
                                    {
                                        text = result.Confirm(lastIdeal as BattleData.IdealTowerBattle);
                                    }
                                    else if(result.type == BattleData.BattleType.LBoss && state == LowState.LBoss)
                                    {
                                        text = result.Confirm(lastIdeal as BattleData.IdealLBossBattle);
                                    }
                                    if (text != null)
                                    {
                                        View.NMConsole.NeedFocus = true; View.NMConsole.FocusTab = 4;
                                        View.NMConsole.TabTextList[4] = text;
                                        View.NMConsole.TextBoxText = result.TextBoxText;
                                    }

                                }
                                break;
                            case "pstock":
                                // While the last boss's timelimit, compared with the local clock
                                // rather than the message time, is still ahead, "pstock" does not
                                // switch the state to Town.
                                if (LBossList.LastLBoss is LBoss && LBossList.LastLBoss.timelimit > DateTime.Now) { break; }
                                CurrentState = LowState.Town;
                                break;
                            case "charisma":// card
                                AmfFormat.AmfData cardData = root.GetMember("card");
                                if (cardData == null) { break; }
                                // The card list is rebuilt from scratch. Cards with set_flg 1..3
                                // fill equipped slots 0..2, and the player's display is refreshed
                                // only when UpdateSetcard reports a change.
                                CardList.Clear();
                                AmfFormat.AmfData[] list = (cardData as AmfFormat.AmfArrayData).Array;
                                Card[] my_cards = new Card[3];
                                foreach (AmfFormat.AmfData card in list)
                                {
                                    Card c = Card.FromAmfObject(card as AmfFormat.AmfObjectData, null);
                                    if (c != null) { CardList.Add(c); }
                                    if (c != null && c.set_flg > 0) { my_cards[c.set_flg - 1] = c; }
                                }
                                if (Me.UpdateSetcard(my_cards))
                                {
                                    RenewMyStatus = true;
                                }
                                break;
                            case "reward_list": CurrentState = LowState.Quest; break;
                            case "friend": CurrentState = LowState.Friends; break;
                            default: continue;
                        }
                        break;
                    }
                    // ここから枝分かれ 判定への到達判定
                    {
                        // isChanged is true only for a recognised state that differs from the
                        // stored one. A message with no recognised key keeps the previous state.
                        bool isChanged = !(CurrentState == LowState.None || CurrentState == state);
                        if (isChanged) { state = CurrentState; }
                        if (RenewMyStatus)
                        {
                            View.NMConsole.TabTextList[0] = Me.MyData();
                            View.NMConsole.NeedFocus = true; View.NMConsole.FocusTab = -1;
                        }
                        // The boss prediction is recomputed only on the LBoss screen, and only
                        // when that screen was just entered or the player's status changed. It
                        // reuses the previous IdealLBossBattle when its ld_id matches the current
                        // boss, and always reruns both calculations before showing tab 1.
                        if (state == LowState.LBoss && LBossList.LastLBoss != null && (isChanged || RenewMyStatus))
                        {
                            BattleData.IdealLBossBattle ideal;
                            if (lastIdeal != null && lastIdeal is BattleData.IdealLBossBattle && (lastIdeal as BattleData.IdealLBossBattle).lboss.ld_id == LBossList.LastLBoss.ld_id)
                            {
                                ideal = lastIdeal as BattleData.IdealLBossBattle;
                            }
                            else
                            {
                                ideal = new BattleData.IdealLBossBattle(Me, LBossList.LastLBoss);
                            }
                            ideal.CalcExpectedValue();
                            ideal.CalcOdds(Setting.Config.Instance.NumberOfSimBattle);
                            {
                                View.NMConsole.NeedFocus = true; View.NMConsole.FocusTab = 1;
                                View.NMConsole.TabTextList[1] = ideal.GetConsoleText();
                                View.NMConsole.TextBoxText = ideal.GetTextBoxText();
                            }
                            lastIdeal = ideal;
                        }
                    }
                }
                catch
                {
                    View.NMConsole.TextEnqueue("amfデータの処理中に予期しないエラー", View.TextType.Error);
                }
            }

#endregion AMF and Network

        }
    }
    namespace LoW
    {
        /// <summary>
        /// One entry of a boss's recent damage history. The damage-only constructor attributes the
        /// damage to MainData.Me. FromAmfObject fills chara and damage only from members present,
        /// so missing members keep their default values.
        /// </summary>
        struct LBossDamageLog
        {
            public Chara chara;
            public int damage;

            public LBossDamageLog(int damage)
            {
                chara = MainData.Me;
                this.damage = damage;
            }

            public static LBossDamageLog FromAmfObject(AmfFormat.AmfObjectData obj, DateTime update)
            {
                LBossDamageLog log = new LBossDamageLog();
                foreach (AmfFormat.AmfObjectMember member in obj.Members)
                {
                    switch (member.Key)
                    {
                        case "chara_data":
                            {
                                log.chara = MainData.GetChara(member.Value as AmfFormat.AmfObjectData, update);
                                break;
                            }
                        case "damage":
                            log.damage = member.Value.GetIntValue();
                            break;
                    }
                }
                return log;
            }

        }
        /// <summary>
        /// A boss instance. The readonly fields come from static data when a match is found, and
        /// the fields below them are updated from each AMF message. Instances compare by ld_id.
        /// </summary>
        class LBoss : IComparable<LBoss>
        {
            public readonly int lboss_rank;
            public readonly int req_force_base;
            public readonly int max_hp;
            public readonly int req_damage;
            public readonly BParameter Param;
            public readonly TimeSpan limit;
            public readonly List<LBossDamageLog> recent_damage = new List<LBossDamageLog>();
            public NetMonitor.LoW.StaticData.LBossStatic StaticData;
            public LBossInfo Info;
            // Dynamic Data
            public Chara owner;
            public string lboss_name;
            public int hp;
            public int req_force;
            public int ld_id;
            public string lb_id;
            public bool Doubt;
            public int my_damage;
            public DateTime timelimit;
            public DateTime lastUpdate;
            public bool myself, friend_flg;
            public int sec;
            public bool readRecentDamage;


            /// <summary>
            /// Used when no static data matches. The readonly rank, Param, req values and limit
            /// stay at their defaults.
            /// </summary>
            private LBoss(string name, int max_hp)
            {
                lboss_name = name;
                this.max_hp = max_hp;
                this.Doubt = false;
            }

            /// <summary>
            /// Copies the static values. data.limit is read as minutes.
            /// </summary>
            private LBoss(NetMonitor.LoW.StaticData.LBossStatic data)
            {
                this.StaticData = data;
                this.Info = LBossInfo.Calculated;
                lboss_name = data.name;
                this.Doubt = data.Doubt;
                lboss_rank = data.lboss_rank;
                req_damage = data.req_damage;
                req_force_base = data.req_force;
                max_hp = data.max_hp;
                Param = data.Param;
                limit = TimeSpan.FromMinutes(data.limit);
            }

            #region アクセッサ static
            public static int GetLBossID(AmfFormat.AmfObjectData obj)
            {
                return obj.GetMember("ld_id").GetIntValue();
            }

            /// <summary>
            /// Looks up static data by name and max_hp. A match gives an instance marked Calculated
            /// and filled by UpdateData. Anything else gives a placeholder marked Unknown and
            /// Doubt. An empty name has already been replaced by "(名称不明)" before the placeholder
            /// check, so only max_hp &gt; 0 decides whether its data is read.
            /// </summary>
            public static LBoss FromAmfObject(AmfFormat.AmfObjectData obj, DateTime update)
            {
                LBoss boss = null;
                NetMonitor.LoW.StaticData.LBossStatic data = null;
                string name = null;
                int max_hp = 0;
                // core
                AmfFormat.AmfObjectData lboss = obj.GetMember("lboss") as AmfFormat.AmfObjectData;
                if (lboss != null)
                {
                    AmfFormat.AmfStringData boss_name = lboss.GetMember("lboss_name") as AmfFormat.AmfStringData;
                    if (boss_name != null)
                    {
                        name = boss_name.GetStrValue();
                        max_hp = lboss.GetMember("max_hp").GetIntValue();
                        if (!string.IsNullOrEmpty(name) && max_hp > 0)
                        {
                            data = NetMonitor.LoW.StaticData.LoWDataStatic.GetLBossData(name, max_hp);
                            if (data != null)
                            {
                                boss = new LBoss(data);
                                boss.UpdateData(obj, update);
                                return boss;
                            }
                        }
                    }
                }
                if (string.IsNullOrEmpty(name)) { name = "(名称不明)"; }
                boss = new LBoss(name, max_hp);
                if (!string.IsNullOrEmpty(name) && max_hp > 0)
                {// 仮にdictionaryに入ってなかったら暫定キャラクタで記録
                    boss.UpdateData(obj, update);
                }
                {
                    boss.Info = LBossInfo.Unknown;
                }
                boss.lastUpdate = update;
                boss.Doubt = true;
                return boss;
            }

            #endregion アクセッサ static

            #region アクセッサ

            /// <summary>
            /// Applies every recognised member of the message. Doubt is set on a rank or max_hp
            /// mismatch and is never cleared here. When recent_damage is present, the log is
            /// rebuilt and checked against hp. For example, max_hp 1000 with logged damage 300 and
            /// 200 must leave hp at 500, or Doubt is set.
            /// </summary>
            public void UpdateData(AmfFormat.AmfObjectData obj, DateTime update)
            {
                lastUpdate = update;
                bool log = false;
                foreach (AmfFormat.AmfObjectMember data in obj.Members)
                {
                    switch (data.Key)
                    {
                        case "chara_data":
                            this.owner = MainData.GetChara(data.Value as AmfFormat.AmfObjectData, update);
                            break;
                        case "ld_id":
                            this.ld_id = data.Value.GetIntValue();
                            break;
                        case "timelimit":
                            this.timelimit = data.Value.GetDateTimeValue();
                            break;
                        case "sec":
                            this.sec = data.Value.GetIntValue();
                            break;
                        case "myself":
                            this.myself = data.Value.GetBooleanValue(); break;
                        case "friend_flg":
                            this.friend_flg = data.Value.GetBooleanValue(); break;
                        case "lboss":
                            AmfFormat.AmfObjectData _lboss = data.Value as AmfFormat.AmfObjectData;
                            foreach (AmfFormat.AmfObjectMember lb in _lboss.Members)
                            {
                                switch (lb.Key)
                                {
                                    case "lboss_rank":
                                        {
                                            // continue here skips to the next inner member, which
                                            // behaves the same as break because nothing follows
                                            // the switch.
                                            if (lboss_rank == lb.Value.GetIntValue()) { continue; }
                                            Doubt = true;
                                            break;
                                        }
                                    case "max_hp":
                                        {
                                            if (max_hp == lb.Value.GetIntValue()) { break; }
                                            Doubt = true;
                                            break;
                                        }
                                    case "hp": hp = lb.Value.GetIntValue(); break;
                                    case "req_force": req_force = lb.Value.GetIntValue(); break;
                                    case "lb_id": lb_id = lb.Value.GetStrValue(); break;
                                }
                            }
                            break;
                        case "recent_damage":
                            {
                                readRecentDamage = true;
                                log = true;
                                recent_damage.Clear();
                                // A null recent_damage leaves an empty log, so the check then
                                // expects hp to equal max_hp.
                                if (data.Value is AmfFormat.AmfNullData) { break; }
                                AmfFormat.AmfArrayData rd = (AmfFormat.AmfArrayData)data.Value;
                                foreach (AmfFormat.AmfData d in rd.Array)
                                {
                                    recent_damage.Add(LBossDamageLog.FromAmfObject(d as AmfFormat.AmfObjectData, update));
                                }
                                break;
                            }
                    }
                }
                if (log)
                {
                    int total = 0;
                    this.my_damage = 0;
                    foreach (LBossDamageLog r in recent_damage)
                    {
                        total += r.damage;
                        if (r.chara.myself) { my_damage += r.damage; }
                    }
                    // hp is whatever this or an earlier call last read, so the check uses the
                    // previous hp if this message had no "lboss" member.
                    if (max_hp - total != hp) { Doubt = true; }
                }
                // The warning is printed once per static record, because the static data is marked
                // Doubt right after it.
                if (Doubt && StaticData != null && !StaticData.Doubt)
                {
                    View.NMConsole.TextEnqueue("データ不整合:LBOSS."+this.lboss_name, View.TextType.Warnning);
                    StaticData.Doubt = true;
                }
            }

            /// <summary>
            /// Records damage dealt by the player locally, reducing hp and adding to my_damage
            /// without rerunning the consistency check.
            /// </summary>
            public void AddDamageLog(int damage)
            {
                recent_damage.Add(new LBossDamageLog(damage));
                my_damage += damage;
                hp -= damage;
            }


            #endregion アクセッサ

            #region Interface

            /// <summary>
            /// Any ability other than None, ImmuneToPhysical and ImmuneToMagic gets the "(一部無効)"
            /// suffix.
            /// </summary>
            public string NameWithAbl
            {
                get
                {
                    if (Param.ability == BattleAbility.None) { return lboss_name; }
                    else if (Param.ability == BattleAbility.ImmuneToPhysical) { return lboss_name + "(物理無効)"; }
                    else if (Param.ability == BattleAbility.ImmuneToMagic) { return lboss_name + "(魔法無効)"; }
                    return lboss_name + "(一部無効)";
                }
            }

            public int CompareTo(LBoss other)
            {
                return this.ld_id.CompareTo(other.ld_id);
            }

            #endregion Interface
        }
    }

}
