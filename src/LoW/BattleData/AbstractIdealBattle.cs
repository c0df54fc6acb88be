/*
 * Estimates the damage an attacker (a master `Param` plus up to three cards in `setcard`) deals to
 * a defender `BParameter`, in two ways. `m_DamageSimulate` runs random trials. In each trial the
 * master makes three normal attacks, then the cards attack in an order taken from `orderList`, and
 * special attacks draw on a per-trial `sp` pool. `m_ExpectedValue` instead totals per-unit
 * expected damage, with the same weights of three master hits and two hits per card. Both methods
 * index card slots 0 to 2, so `setcard` must hold at least three entries. Subclasses turn the
 * results into text through `GetConsoleText` and `GetTextBoxText`.
 */
using System;
using System.Xml.Serialization;
using BravaLix._Library;

namespace NetMonitor.LoW.BattleData
{
    abstract class AbstractIdealBattle
    {
        public const int MAX_NAME_COUNT = 24;

        public bool expected;
        public bool calced; // 期待値計算済みか？
        public bool Doubt;

        // 計算済みのダメージシミュレーション結果を文字列として返す
        public abstract string GetConsoleText();
        public abstract string GetTextBoxText();

        // 各ユニットに対するダメージをシミュレーション
        // SimulateCount : シミュレーション回数
        protected int[] m_DamageSimulate(int SimulateCount, Chara chara, BParameter defParam)
        {
            MTRandom random = new MTRandom();

            double atk, def, bal, cri, sPer, dmg;
            int[] order;
            double elementFactor = 1.0;

            // One damage total per trial; the caller derives statistics from the array.
            int[] results = new int[SimulateCount];
            bool defenderImmune;
            // Slots that hold null keep false here, and the card loop skips them before reading
            // this flag.
            bool[] cardImmune = new bool[chara.setcard.Length];

            // 属性有利のチェック
            elementFactor = chara.Param.element.GetElementFactor(defParam.element.type);

            // Immunity depends only on the two parameter sets, so it is worked out once rather
            // than in every trial.
            defenderImmune = defParam.ImmuneTo(chara.Param);

            for (int i = 0; i < chara.setcard.Length; i++)
            {
                if (chara.setcard[i] != null)
                {
                    cardImmune[i] = defParam.ImmuneTo(chara.setcard[i].CardParam);
                }
            }

            // ダメージシミュレーションを実施
            for (int looper = 0; looper < SimulateCount; looper++)
            {
                // Each trial starts with a full `sp` pool, so a special attack in one trial never
                // affects another.
                int sp = chara.Param.sp;
                results[looper] = 0;

                // Must be reset every trial, because the card loop below overwrites
                // `elementFactor` with each card's own factor.
                elementFactor = chara.Param.element.GetElementFactor(defParam.element.type);
                // マスター攻撃
                if (!defenderImmune)
                {
                    // `balance` and `critical` are percentages, so a value of 20 becomes 0.2.
                    bal = chara.Param.balance * 0.01;
                    cri = chara.Param.critical * 0.01;

                    if (chara.Param.type == 1) //物理
                    {
                        atk = chara.Param.atk * elementFactor;
                        def = defParam.def;
                    }
                    else //魔法
                    {
                        atk = chara.Param.mag * elementFactor;
                        def = defParam.rst;
                    }

                    // Each hit is `atk` scaled by a uniform factor between `1 - bal` and `1 +
                    // bal`; for example, atk 100 with bal 0.2 gives 80 to 120.
                    for (int cclp = 0; cclp < 3; cclp++) //通常攻撃を３回
                    {
                        // クリティカル
                        if (cri > random.NextDouble())
                        {
                            dmg = atk * (1.0 - bal + bal * random.NextDouble() * 2);
                        }
                        else
                        {
                            // Only a non-critical hit subtracts the defence; a critical hit
                            // ignores it.
                            dmg = atk * (1.0 - bal + bal * random.NextDouble() * 2) - def;
                            if (dmg < 0)
                            {
                                // A hit that defence reduces below zero adds nothing, rather than
                                // lowering the total.
                                continue;
                            }
                        }
                        // Adding 0.5 before truncating rounds non-negative damage half up, so
                        // 119.5 becomes 120.
                        results[looper] += (int)(dmg + 0.5);
                    }
                }

                // コンボによる攻撃順序
                order = orderList[looper % orderList.Length];

                for (int cclp = 0; cclp < order.Length; cclp++)
                {
                    Card currentCard = chara.setcard[order[cclp]];
                    if (currentCard != null)
                    {
                        // `s_per` is in thousandths, so 250 becomes a 25% chance.
                        sPer = currentCard.CardParam.s_per * 0.001;
                        if (cardImmune[order[cclp]])
                        {
                            // The defender blocks the damage, but a special attack can still fire
                            // and spend `sp`, leaving less for the cards after it.
                            if (sPer > random.NextDouble() && sp >= currentCard.CardParam.sp)
                            {
                                sp -= currentCard.CardParam.sp;
                            }
                            continue;
                        }
                        // Each card uses its own element against the defender, not the master's.
                        elementFactor = currentCard.CardParam.element.GetElementFactor(defParam.element.type);

                        atk = currentCard.CardParam.atk * elementFactor;
                        bal = currentCard.CardParam.balance * 0.01;
                        cri = currentCard.CardParam.critical * 0.01;

                        if (currentCard.CardParam.type == 1) //物理
                        {
                            def = defParam.def;
                        }
                        else //魔法
                        {
                            def = defParam.rst;
                        }

                        //スペシャルアタック
                        if (sPer > random.NextDouble() && sp >= currentCard.CardParam.sp)
                        {
                            sp -= currentCard.CardParam.sp;
                            // A special attack swaps in `satk`; the critical roll below still
                            // applies to it.
                            atk = currentCard.CardParam.satk * elementFactor;
                        }

                        // クリティカル
                        if (cri > random.NextDouble())
                        {
                            dmg = atk * (1.0 - bal + bal * random.NextDouble() * 2);
                        }
                        else
                        {
                            dmg = atk * (1.0 - bal + bal * random.NextDouble() * 2) - def;
                            if (dmg < 0)
                            {
                                continue;
                            }
                        }

                        results[looper] += (int)(dmg + 0.5);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Returns five entries: index 0 is the master, 1 to 3 are card slots 0 to 2, and 4 is the
        /// weighted total. Entry 4 starts at zero because the array holds default structs.
        /// </summary>
        protected ExpectedDamage[] m_ExpectedValue(Chara attacker, BParameter defParam)
        {
            ExpectedDamage[] results = new ExpectedDamage[5];

            results[0] = attacker.CalcExpected(defParam);
            for (int cclp = 0; cclp < 3; cclp++)
            {
                int ccres = cclp + 1;
                Card currentCard = attacker.setcard[cclp];
                if (currentCard == null)
                {
                    // An empty slot gets an all-zero entry, so it adds nothing to the total.
                    results[ccres] = new ExpectedDamage();
                    continue;
                }
                results[ccres] = currentCard.CalcExpected(defParam);
            }

            // The master is counted three times and each card twice, matching the three normal
            // hits and the two appearances per slot in each `orderList` row. For example, a master
            // of 100 and cards of 50, 40 and 0 give 480.
            for (int i = 0; i < 4; i++)
            {
                results[4] += results[i];
                results[4] += results[i];
                if (i == 0)
                {
                    results[4] += results[i];
                }
            }

            return results;
        }


        /// <summary>
        /// Each of the 90 rows has six entries, holding card slots 0, 1 and 2 twice each, and
        /// `m_DamageSimulate` picks one row per trial.
        /// </summary>
        public readonly int[][] orderList = {
            new int[] {0,0,1,1,2,2},
            new int[] {0,0,1,2,1,2},
            new int[] {0,0,1,2,2,1},
            new int[] {0,0,2,1,1,2},
            new int[] {0,0,2,1,2,1},
            new int[] {0,0,2,2,1,1},
            new int[] {0,1,0,1,2,2},
            new int[] {0,1,0,2,1,2},
            new int[] {0,1,0,2,2,1},
            new int[] {0,1,1,0,2,2},
            new int[] {0,1,2,0,1,2},
            new int[] {0,1,2,0,2,1},
            new int[] {0,1,1,2,0,2},
            new int[] {0,1,2,1,0,2},
            new int[] {0,1,2,2,0,1},
            new int[] {0,1,1,2,2,0},
            new int[] {0,1,2,1,2,0},
            new int[] {0,1,2,2,1,0},
            new int[] {0,2,0,1,1,2},
            new int[] {0,2,0,1,2,1},
            new int[] {0,2,0,2,1,1},
            new int[] {0,2,1,0,1,2},
            new int[] {0,2,1,0,2,1},
            new int[] {0,2,2,0,1,1},
            new int[] {0,2,1,1,0,2},
            new int[] {0,2,1,2,0,1},
            new int[] {0,2,2,1,0,1},
            new int[] {0,2,1,1,2,0},
            new int[] {0,2,1,2,1,0},
            new int[] {0,2,2,1,1,0},
            new int[] {1,0,0,1,2,2},
            new int[] {1,0,0,2,1,2},
            new int[] {1,0,0,2,2,1},
            new int[] {1,0,1,0,2,2},
            new int[] {1,0,2,0,1,2},
            new int[] {1,0,2,0,2,1},
            new int[] {1,0,1,2,0,2},
            new int[] {1,0,2,1,0,2},
            new int[] {1,0,2,2,0,1},
            new int[] {1,0,1,2,2,0},
            new int[] {1,0,2,1,2,0},
            new int[] {1,0,2,2,1,0},
            new int[] {1,1,0,0,2,2},
            new int[] {1,2,0,0,1,2},
            new int[] {1,2,0,0,2,1},
            new int[] {1,1,0,2,0,2},
            new int[] {1,2,0,1,0,2},
            new int[] {1,2,0,2,0,1},
            new int[] {1,1,0,2,2,0},
            new int[] {1,2,0,1,2,0},
            new int[] {1,2,0,2,1,0},
            new int[] {1,1,2,0,0,2},
            new int[] {1,2,1,0,0,2},
            new int[] {1,2,2,0,0,1},
            new int[] {1,1,2,0,2,0},
            new int[] {1,2,1,0,2,0},
            new int[] {1,2,2,0,1,0},
            new int[] {1,1,2,2,0,0},
            new int[] {1,2,1,2,0,0},
            new int[] {1,2,2,1,0,0},
            new int[] {2,0,0,1,1,2},
            new int[] {2,0,0,1,2,1},
            new int[] {2,0,0,2,1,1},
            new int[] {2,0,1,0,1,2},
            new int[] {2,0,1,0,2,1},
            new int[] {2,0,2,0,1,1},
            new int[] {2,0,1,1,0,2},
            new int[] {2,0,1,2,0,1},
            new int[] {2,0,2,1,0,1},
            new int[] {2,0,1,1,2,0},
            new int[] {2,0,1,2,1,0},
            new int[] {2,0,2,1,1,0},
            new int[] {2,1,0,0,1,2},
            new int[] {2,1,0,0,2,1},
            new int[] {2,2,0,0,1,1},
            new int[] {2,1,0,1,0,2},
            new int[] {2,1,0,2,0,1},
            new int[] {2,2,0,1,0,1},
            new int[] {2,1,0,1,2,0},
            new int[] {2,1,0,2,1,0},
            new int[] {2,2,0,1,1,0},
            new int[] {2,1,1,0,0,2},
            new int[] {2,1,2,0,0,1},
            new int[] {2,2,1,0,0,1},
            new int[] {2,1,1,0,2,0},
            new int[] {2,1,2,0,1,0},
            new int[] {2,2,1,0,1,0},
            new int[] {2,1,1,2,0,0},
            new int[] {2,1,2,1,0,0},
            new int[] {2,2,1,1,0,0},
         };
    }
}
