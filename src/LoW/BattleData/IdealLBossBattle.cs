/*
 * Estimates how many battles the player needs against one large boss to reach a goal and renders
 * the result as text. calcReward picks the goal (kill, reach the reward line, or bring the boss to
 * 1 HP) and the amount left. CalcExpectedValue fills per-source damage expectations. CalcOdds uses
 * these, plus a sampled damage table, to fill the battle-count distribution, its mean and its
 * median. GetConsoleText and GetTextBoxText only read these fields, so they reflect whatever the
 * last calculation stored.
 */
namespace NetMonitor.LoW.BattleData
{
    using BravaLix._Library;
    using NetMonitor.LoW;
    using System;
    using System.Text;

    internal class IdealLBossBattle : AbstractIdealBattle
    {
        public readonly Chara chara;
        /// <summary>
        /// Expected damage per source against the boss: index 0 is the character, 1 to 3 the set
        /// cards, and 4 the total used by CalcOdds.
        /// </summary>
        public ExpectedDamage[] damage = new ExpectedDamage[5];
        /// <summary>
        /// Mean number of battles. PositiveInfinity marks the goal as unreachable and
        /// NegativeInfinity as done in one battle.
        /// </summary>
        public double ave_AtkNum = 0.0;
        public readonly LBoss lboss;
        public LBossGoal goal = LBossGoal.None;
        /// <summary>
        /// Index into req_AtkNum of the median bucket, or -1 if none was found.
        /// </summary>
        public double mid_AtkNum = 0.0;
        public int rewardLeft = -1;
        /// <summary>
        /// Share of simulated runs finishing in bucket j, meaning j + 1 battles; the last bucket
        /// holds every run not done within nine.
        /// </summary>
        public double[] req_AtkNum = new double[10];

        public IdealLBossBattle(Chara me, LBoss target)
        {
            chara = me;
            lboss = target;
            calcReward();
        }

        /// <summary>
        /// For the player's own boss the goal is a kill, needing all hp. Otherwise the reward line
        /// is chosen only while damage is still owed and that amount is below hp - 1. For example,
        /// req 10000, my 4000 and hp 20000 give Reward with 6000, but hp 5000 gives HP1 with 4999.
        /// A remainder of zero or less, as with hp 1, leaves no goal.
        /// </summary>
        public void calcReward()
        {
            if (lboss.myself)
            {
                goal = LBossGoal.Kill;
                rewardLeft = lboss.hp;
            }
            else if ((lboss.req_damage > lboss.my_damage) && ((lboss.req_damage - lboss.my_damage) < (lboss.hp - 1)))
            {
                goal = LBossGoal.Reward;
                rewardLeft = lboss.req_damage - lboss.my_damage;
            }
            else
            {
                goal = LBossGoal.HP1;
                rewardLeft = lboss.hp - 1;
            }
            if (rewardLeft <= 0)
            {
                goal = LBossGoal.None;
            }
        }

        /// <summary>
        /// Builds the multi-line report: warnings about missing or doubtful data, the matchup, one
        /// row per damage source, boss HP and the battle-count distribution, ending with the
        /// GetTextBoxText line.
        /// </summary>
        public override string GetConsoleText()
        {
            StringBuilder builder = new StringBuilder();
            if (string.IsNullOrEmpty(chara.chara_name))
            {
                builder.Append("情報不足により計算不能");
                builder.Append(Environment.NewLine);
                builder.Append("自分の情報がありません");
                builder.Append(Environment.NewLine);
                builder.Append("装備、街に戻る等をクリックして情報を更新して下さい");
                return builder.ToString();
            }
            if (!chara.cardInfoComplete)
            {
                builder.Append("◆自己カードの育成情報がありません(最良育成を仮定)");
                builder.Append(Environment.NewLine);
            }
            if (lboss.StaticData == null)
            {
                builder.Append("◆大ボスのcsvデータがありません");
                builder.Append(Environment.NewLine);
            }
            else if (lboss.Doubt)
            {
                builder.Append("◆大ボスのcsvデータが不完全または矛盾しています");
                builder.Append(Environment.NewLine);
            }
            builder.Append("※期待値の計算にはMPを考慮しません");
            builder.Append(Environment.NewLine);
            if (lboss.owner != null)
            {
                builder.Append(lboss.owner.chara_name);
                builder.Append(" からの応援依頼");
                builder.Append(Environment.NewLine);
            }
            builder.Append(chara.chara_name);
            builder.Append(" (");
            builder.Append(chara.Param.element.ToString());
            builder.Append(") vs ");
            builder.Append(lboss.lboss_name);
            builder.Append(" (");
            builder.Append(lboss.Param.element.ToString());
            builder.Append(") :");
            builder.Append(Environment.NewLine);
            string str = "";
            // Row -1 is the header, 0 the character, 1 to 3 the set cards and 4 the total. An
            // empty or unknown card prints a note and skips its damage cell.
            for (int i = -1; i < 5; i++)
            {
                int nameWidth;
                if (i == -1)
                {
                    str = " -You- ";
                }
                else if (i == 0)
                {
                    str = chara.chara_name;
                }
                else if (i == 4)
                {
                    str = "合計";
                }
                else
                {
                    Card card = chara.setcard[i - 1];
                    if (card == null)
                    {
                        builder.Append("(カードなし)");
                        builder.Append(Environment.NewLine);
                        continue;
                    }
                    str = card.NameWithClass;
                    if (card.Info == CardInfo.Unknown)
                    {
                        builder.Append(str);
                        builder.Append("(csvデータなし)");
                        builder.Append(Environment.NewLine);
                        continue;
                    }
                }
                builder.Append(str);
                nameWidth = LangManager.GetStrlenLang(str);
                // Pads to MAX_NAME_COUNT columns using the width GetStrlenLang reports.
                if (nameWidth < MAX_NAME_COUNT)
                {
                    builder.Append(new string(' ', MAX_NAME_COUNT - nameWidth));
                }
                if (i == -1)
                {
                    builder.Append(ExpectedDamage.Title);
                }
                else
                {
                    builder.Append(damage[i].ToString());
                    if (i == 0)
                    {
                        builder.Append(" * 3");
                    }
                    else if (i != 4)
                    {
                        builder.Append(" * 2");
                    }
                }
                builder.Append(Environment.NewLine);
            }
            builder.Append(" -Boss- ");
            builder.Append(Environment.NewLine);
            builder.Append(lboss.NameWithAbl);
            builder.Append(Environment.NewLine);
            // Integer percent: a value that rounds down to 0 is shown as 1, as with hp 50 of
            // 10000, and max_hp of 0 or less shows 100.
            int hpPercent = 100;
            if (lboss.max_hp > 0)
            {
                hpPercent = (lboss.hp * 100) / lboss.max_hp;
                if (hpPercent == 0)
                {
                    hpPercent = 1;
                }
            }
            builder.Append(string.Format("HP/MHP     = {0,9}/{1,9} ({2,3}%)", lboss.hp, lboss.max_hp, hpPercent));
            builder.Append(Environment.NewLine);
            builder.Append(string.Format("your atk   = {0,9}", lboss.my_damage));
            // The reached marker needs a boss that is not the player's own and whose requirement
            // was calculated.
            if (!lboss.myself && (lboss.Info == LBossInfo.Calculated) && (lboss.req_damage <= lboss.my_damage))
            {
                builder.Append(" *報酬ライン達成済*");
            }
            builder.Append(Environment.NewLine);
            // Without a goal the report stops after the HP lines.
            if (goal == LBossGoal.None)
            {
                return builder.ToString();
            }
            if (goal == LBossGoal.Reward)
            {
                builder.Append("報酬ラインまであと ");
            }
            else if (goal == LBossGoal.Kill)
            {
                builder.Append("撃破まであと ");
            }
            else if (goal == LBossGoal.HP1)
            {
                builder.Append("HP1 まであと ");
            }
            builder.Append(rewardLeft);
            builder.Append(Environment.NewLine);
            if (double.IsPositiveInfinity(ave_AtkNum))
            {
                builder.Append("不可能");
            }
            else if (double.IsNegativeInfinity(ave_AtkNum))
            {
                builder.Append("一確");
            }
            else
            {
                // Buckets with no runs are skipped, and the last bucket is labelled as that many
                // battles or more.
                for (int j = 0; j < req_AtkNum.Length; j++)
                {
                    if (req_AtkNum[j] == 0.0)
                    {
                        continue;
                    }
                    if (j == (req_AtkNum.Length - 1))
                    {
                        builder.Append($"{j + 1,2}撃以上 {req_AtkNum[j] * 100,4:0.0}%");
                    }
                    else
                    {
                        builder.Append($"{j + 1,2}撃     {req_AtkNum[j] * 100,4:0.0}%");
                    }
                    // mid_AtkNum holds a bucket index, so the marker lands on the median row.
                    if (j == mid_AtkNum)
                    {
                        builder.Append(" *中央値*");
                    }
                    builder.Append(Environment.NewLine);
                }
            }
            builder.Append(Environment.NewLine);
            builder.Append(GetTextBoxText());
            builder.Append(Environment.NewLine);
            return builder.ToString();
        }

        /// <summary>
        /// One-line summary made of a status tag from the boss's reward state, the goal and the
        /// mean battle count. If there is a goal but no finished calculation, only the
        /// insufficient-data note is printed.
        /// </summary>
        public override string GetTextBoxText()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("[大ボス]");
            if (!calced && (goal != LBossGoal.None))
            {
                builder.Append(" (情報不足)");
                return builder.ToString();
            }
            if (lboss.myself)
            {
                builder.Append("[自引き]");
            }
            else if (lboss.req_damage == 0)
            {
                builder.Append("[？]");
            }
            else if (lboss.req_damage <= lboss.my_damage)
            {
                builder.Append("[済]");
            }
            else if ((lboss.req_damage - lboss.my_damage) > (lboss.hp - 1))
            {
                builder.Append("[不可]");
            }
            else
            {
                builder.Append("[未]");
            }
            if (goal == LBossGoal.None)
            {
                builder.Append(" 目標なし");
                return builder.ToString();
            }
            if (goal == LBossGoal.Kill)
            {
                builder.Append(" 撃破まで ");
            }
            else if (goal == LBossGoal.Reward)
            {
                builder.Append(" 報酬ラインまで ");
            }
            else
            {
                builder.Append(" HP1まで ");
            }
            if (double.IsPositiveInfinity(ave_AtkNum))
            {
                builder.Append("不可能");
            }
            else if (double.IsNegativeInfinity(ave_AtkNum))
            {
                builder.Append("一確");
            }
            else if (ave_AtkNum > 100.0)
            {
                builder.Append("100撃以上");
            }
            else
            {
                builder.Append($"平均 {ave_AtkNum,5:#0.00}撃");
            }
            if (Doubt)
            {
                builder.Append(" (csvデータ不足)");
            }
            return builder.ToString();
        }
        /// <summary>
        /// Requires a named character and a boss, and computes expected damage first if that has
        /// not been done. Doubt is rebuilt from the boss, the character's parameters and each set
        /// card.
        /// </summary>
        public void CalcOdds(int SimulateCount)
        {
            if (string.IsNullOrEmpty(chara.chara_name) || (lboss == null))
            {
                return;
            }
            if (!expected)
            {
                CalcExpectedValue();
            }
            if (goal == LBossGoal.None)
            {
                return;
            }
            Doubt = false;
            if (lboss.Doubt)
            {
                Doubt = true;
            }
            if (chara.ParamIsDoubt)
            {
                Doubt = true;
            }
            foreach (Card card in chara.setcard)
            {
                if ((card != null) && card.Doubt)
                {
                    Doubt = true;
                }
            }
            // These cases are decided without sampling: either the minimum total damage already
            // reaches the goal, or the maximum or expected total is zero.
            if (rewardLeft <= damage[4].Min)
            {
                ave_AtkNum = double.NegativeInfinity;
                calced = true;
            }
            else if ((damage[4].Max == 0) || (damage[4].Expected == 0))
            {
                ave_AtkNum = double.PositiveInfinity;
                calced = true;
            }
            else
            {
                // Monte Carlo: each run draws battle damages with replacement from the sampled
                // table until the goal is met or nine draws were made. The run is then counted in
                // the bucket of its last draw index.
                int[] baseDamageTable = m_DamageSimulate(SimulateCount, chara, lboss.Param);
                MTRandom random = new MTRandom();
                int[] runsByAtkNum = new int[req_AtkNum.Length];
                long atkNumSum = 0L;
                for (int i = 0; i < SimulateCount; i++)
                {
                    int total = 0;
                    int index = 0;
                    while (index < (req_AtkNum.Length - 1))
                    {
                        total += baseDamageTable[random.Next(SimulateCount)];
                        if (total >= rewardLeft)
                        {
                            break;
                        }
                        index++;
                    }
                    runsByAtkNum[index]++;
                    if (total >= rewardLeft)
                    {
                        atkNumSum += 1 + index;
                    }
                    else
                    {
                        atkNumSum += (1 + index) + (((rewardLeft - total) / damage[4].Expected) + 1);
                    }
                }
                ave_AtkNum = (double)atkNumSum / SimulateCount;
                // The median is the first bucket where the cumulative count exceeds half the runs.
                // With 1000 runs and cumulative counts 200, 450, 700 it is index 2, shown as 3
                // battles.
                mid_AtkNum = -1.0;
                int runCount = 0;
                for (int j = 0; j < req_AtkNum.Length; j++)
                {
                    req_AtkNum[j] = (double)runsByAtkNum[j] / SimulateCount;
                    runCount += runsByAtkNum[j];
                    if ((mid_AtkNum < 0.0) && (runCount > (SimulateCount / 2)))
                    {
                        mid_AtkNum = j;
                    }
                }
                calced = true;
            }
        }

        /// <summary>
        /// Skipped while the character's name is unknown. It refreshes the goal before recomputing
        /// damage, so both match the current boss state.
        /// </summary>
        public void CalcExpectedValue()
        {
            if (!string.IsNullOrEmpty(chara.chara_name))
            {
                calcReward();
                damage = m_ExpectedValue(chara, lboss.Param);
                expected = true;
            }
        }
    }
}
