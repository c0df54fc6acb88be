/*
 * Estimates a battle between the player's Kssm (index 0) and an opponent (index 1), treating the
 * opponent's cards as best-case cards. CalcExpectedValue fills the damage table with the minimum,
 * maximum and expected damage for each row. Rows 0 to 3 are the normal attack and the three set
 * cards, and row 4 is the weighted total. CalcOdds uses that table to check for a certain win or
 * loss, and otherwise runs a Monte Carlo simulation of both sides' total damage to set Odds. Mes
 * and OddsToString turn the table and Odds into report text, so they are meant to be called after
 * CalcOdds.
 */
using System;
using System.Text;
using BravaLix._Library;

namespace NetMonitor.LoW.BattleData {
	class IdealKssmBattle {
		/// <summary>
		/// Index 0 is the player and index 1 the opponent; every loop finds the other side as 1 -
		/// i.
		/// </summary>
		public readonly Kssm[] kssm = new Kssm[2];
		/// <summary>
		/// For each side, rows 0 to 3 are the normal attack and set cards 1 to 3, and row 4 totals
		/// three normal attacks plus two uses of each card.
		/// </summary>
		public readonly ExpectedDamage[,] damage = new ExpectedDamage[2, 5];
		/// <summary>
		/// Fraction of simulated pairs in which the player deals at least as much damage as the
		/// opponent, or positive or negative infinity for a certain win or loss.
		/// </summary>
		public double Odds;
		/// <summary>
		/// Set by CalcExpectedValue so that CalcOdds builds the table only once; the row 4 totals
		/// are added to, never cleared.
		/// </summary>
		public bool expected = false;
		ExpectedDamage[] DamAve = new ExpectedDamage[2];  // SimulateCountの時のみ

		/// <summary>
		/// Label column width, measured with LangManager.GetStrlenLang rather than with string
		/// length.
		/// </summary>
		public const int MAX_NAME_COUNT = 24;

		public IdealKssmBattle(Kssm me, Kssm target)
		{
			kssm[0] = me;
			kssm[1] = target;

			// The opponent's cards are replaced in place with CreateBestCard(-1) results, so the
			// Kssm passed in is itself changed; cards without StaticData stay as they are.
			if(target.myself == false) {
				for(int i = 0; i < target.setcard.Length; i++) {
					if(target.setcard[i] != null) {
						if(target.setcard[i].StaticData != null) {
							target.setcard[i] = target.setcard[i].StaticData.CreateBestCard(-1);
						}
					}
				}
			}
		}

		public string Mes()
		{
			StringBuilder sb = new StringBuilder();
			if(string.IsNullOrEmpty(kssm[0].chara_name)) {
				sb.Append("情報不足により計算不能");
				sb.Append(Environment.NewLine);
				sb.Append("自分の情報がありません");
				return sb.ToString();
			}
			sb.Append("※対戦相手が最良の育成をしていると仮定");
			sb.Append(Environment.NewLine);
			sb.Append("※期待値の計算にはMPを考慮しない");
			sb.Append(Environment.NewLine);
			sb.Append(kssm[0].chara_name);
			sb.Append(" (");
			sb.Append(kssm[0].Param.element.ToString());
			sb.Append(") vs ");
			sb.Append(kssm[1].chara_name);
			sb.Append(" (");
			sb.Append(kssm[1].Param.element.ToString());
			sb.Append(") :");
			sb.Append(Environment.NewLine);
			for(int i = 0; i < 2; i++) {
				// j = -1 is the header, 0 the normal attack, 1 to 3 the set cards and 4 the total;
				// the " * 3" and " * 2" suffixes show how often each row counts in the total.
				for(int j = -1; j < 5; j++) {
					string mes = "";
					int len = 0;
					Kssm k = kssm[i];
					// セットカード名かカードリストを出力
					if(j == -1) {
						if(i == 0) mes = " -You- ";
						else mes = " -Opponent- ";
					}
					else if(j == 0) {
						mes = k.chara_name;
					}
					// 4はパートナーカードのトータル
					else if(j == 4) {
						mes = "合計";
					}
					else {
						Card card = k.setcard[j - 1];
						// A missing card or a card with Unknown info prints a note and skips the
						// padding and the damage columns.
						if(card == null) {
							sb.Append("(カードなし)");
							sb.Append(Environment.NewLine);
							continue;
						}
						mes = card.NameWithClass;
						if(card.Info == CardInfo.Unknown) {
							sb.Append(mes);
							sb.Append("(csvデータなし)");
							sb.Append(Environment.NewLine);
							continue;
						}
					}
					sb.Append(mes);
					len = LangManager.GetStrlenLang(mes);
					if(len < MAX_NAME_COUNT) {
						sb.Append(new string(' ', MAX_NAME_COUNT - len));
					}
					if(j == -1) {
						sb.Append(ExpectedDamage.Title);
					}
					else {
						sb.Append(damage[i, j].ToString());
						if(j == 0) {
							sb.Append(" * 3");
						}
						else if(j != 4) {
							sb.Append(" * 2");
						}
					}
					sb.Append(Environment.NewLine);
				}
			}
			sb.Append(OddsToString());
			return sb.ToString();
		}

		public string OddsToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("勝率  ");
			// Infinite Odds come only from the overlap check in CalcOdds; the two thresholds catch
			// values that the last branch would print as 100.0% or 0.0%.
			if(Double.IsInfinity(Odds) && Odds > 0) {
				sb.Append("100.0% (必勝)");
			}
			else if(Double.IsInfinity(Odds)) {
				sb.Append("  0.0% (必敗)");
			}
			else if(Odds > 0.9995) {
				sb.Append(">99.9% (ほぼ必勝)");
			}
			else if(Odds < 0.0005) {
				sb.Append("< 0.1% (ほぼ必敗)");
			}
			else {
				sb.Append(String.Format("{0,5:0.0}%", Odds * 100));
			}
			return sb.ToString();
		}

		public void CalcOdds(int SimulateCount)
		{
			if(string.IsNullOrEmpty(kssm[0].chara_name)) {
				return;
			}

			if(expected == false) {
				CalcExpectedValue();
			}

			// 必勝必敗判定・・・2つ生成された値が互いに重ならなければそれぞれ必勝必敗
			if(damage[0, 4].Min > damage[1, 4].Max) {
				Odds = Double.PositiveInfinity;
				return;
			}
			if(damage[0, 4].Max < damage[1, 4].Min) {
				Odds = Double.NegativeInfinity;
				return;
			}

			MTRandom rnd = new MTRandom();
			long[] SampleSum = new long[2];
			// SimulateCount must be at least 1, because the merge below reads the first element of
			// each array.
			int[] Samples0 = new int[SimulateCount];
			int[] Samples1 = new int[SimulateCount];

			for(int p = 0; p < 2; p++) {
				int[] Samples = Samples0;
				if(p == 1) {
					Samples = Samples1;
				}
				Kssm k = kssm[p];
				Kssm target = kssm[1 - p];
				// Each card index appears twice, matching the * 2 weight; the array is shuffled in
				// place and keeps its order from one sample to the next.
				int[] ids = { 0, 1, 2, 0, 1, 2 };

				double factor = 1.0;
				for(int i = 0; i < SimulateCount; i++) {
					// MP is reset for each sample and is spent by special moves in shuffled order,
					// so earlier cards can leave later cards without MP.
					int mpCount = k.Param.sp;
					Samples[i] = 0;
					factor = k.Param.element.GetElementFactor(target.Param.element.type);
					double Bal = k.Param.balance * 0.01;
					double Cri = k.Param.critical * 0.01;
					double atk;
					double def;
					if(k.Param.type == 1) {
						atk = k.Param.atk * factor;
						def = target.Param.def;
					}
					else {
						atk = k.Param.mag * factor;
						def = target.Param.rst;
					}
					// 最初に通常攻撃
					for(int j = 0; j < 3; j++) {
						double D;
						// A critical hit ignores defence, while a normal hit subtracts def and
						// adds nothing if the result is negative. The roll spans atk*(1-Bal) to
						// atk*(1+Bal); for example, atk 100 and Bal 0.2 give 80 to 120.
						if(Cri > rnd.NextDouble()) {
							D = atk * (1 - Bal + Bal * rnd.NextDouble() * 2);
						}
						else {
							D = atk * (1 - Bal + Bal * rnd.NextDouble() * 2) - def;
							if(D < 0) {
								continue;
							}
						}
						// Adding 0.5 before truncating rounds to the nearest integer.
						Samples[i] += (int)(D + 0.5);
					}
					int n = ids.Length;
					// Card Shuffle
					double s_per = 0;
					// Fisher-Yates shuffle of ids.
					while(n > 1) {
						n--;
						int id = rnd.Next(n + 1);
						int temp = ids[id];
						ids[id] = ids[n];
						ids[n] = temp;
					}
					for(int j = 0; j < ids.Length; j++) {
						Card card = k.setcard[ids[j]];
						if(card == null) {
							continue;
						}
						factor = card.CardParam.element.GetElementFactor(target.Param.element.type);
						atk = card.CardParam.atk * factor;
						Bal = card.CardParam.balance * 0.01;
						Cri = card.CardParam.critical * 0.01;
						s_per = card.CardParam.s_per * 0.001;
						if(card.CardParam.type == 1) {
							def = target.Param.def;
						}
						else {
							def = target.Param.rst;
						}
						// MPが足りていて、確率内なら最初に必殺技発動
						if(s_per > rnd.NextDouble() && mpCount >= card.CardParam.sp) {
							mpCount -= card.CardParam.sp;
							atk = card.CardParam.satk * factor;
						}
						double D;
						if(Cri > rnd.NextDouble()) {
							D = atk * (1 - Bal + Bal * rnd.NextDouble() * 2);
						}
						else {
							D = atk * (1 - Bal + Bal * rnd.NextDouble() * 2) - def;
							if(D < 0) {
								continue;
							}
						}
						Samples[i] += (int)(D + 0.5);
					}
					SampleSum[p] += Samples[i];
				}
			}
			// ソート
			Array.Sort(Samples0);
			Array.Sort(Samples1);
			// odds
			long count = 0;
			long LoseTimes = 0;
			long GoodTimes = 0;
			// Merges the two sorted sample sets. LoseTimes advances to the number of opponent
			// samples not above Samples0[count], and that number is added to GoodTimes. Example
			// with N=2, Samples0 {3,5} and Samples1 {4,5}: the 3 adds 0, then LoseTimes reaches 2
			// and the remaining 5 adds 2, so Odds = 2/4 = 0.5, with ties counted as wins.
			while(true) {
				if(Samples0[count] < Samples1[LoseTimes]) {
					count++;
					GoodTimes += LoseTimes;
					if(count >= SimulateCount) {
						break;
					}
				}
				else {
					LoseTimes++;
					if(LoseTimes >= SimulateCount) {
						break;
					}
				}
			}
			// Once every opponent sample has been passed, each remaining player sample beats all
			// of them; long keeps SimulateCount squared from overflowing.
			GoodTimes += (SimulateCount - count) * SimulateCount;
			Odds = (double)GoodTimes / SimulateCount;
			Odds /= SimulateCount;
			// DamAve takes the lowest, mean and highest simulated totals from the sorted samples.
			DamAve[0].Min = Samples0[0];
			DamAve[1].Min = Samples1[0];
			DamAve[0].Expected = (int)(SampleSum[0] / SimulateCount);
			DamAve[1].Expected = (int)(SampleSum[1] / SimulateCount);
			DamAve[0].Max = Samples0[SimulateCount - 1];
			DamAve[1].Max = Samples1[SimulateCount - 1];
		}

		public void CalcExpectedValue()
		{
			if(string.IsNullOrEmpty(kssm[0].chara_name)) {
				return;
			}

			double atk;
			double def;
			double sAtk;
			double bal;
			double cri;
			double exp;
			double sPer;

			// Only the opponent's parameters are rebuilt from level and equipment; the player's
			// Param is used as it stands.
			kssm[1].CalcParam();

			for(int i = 0; i < 2; i++) {
				Kssm k = kssm[i];
				Kssm target = kssm[1 - i];
				BParameter param = k.Param;
				double factor = k.Param.element.GetElementFactor(target.Param.element.type);
				bal = param.balance * 0.01;
				cri = param.critical * 0.01;
				if(k.Param.type == 1) {
					atk = param.atk * factor;
					def = target.Param.def;
				}
				else {
					atk = param.mag * factor;
					def = target.Param.rst;
				}
				// 集計
				//通常攻撃
				damage[i, 0].Min = (int)Math.Max(atk * (1 - bal) - def, 0);
				damage[i, 0].Max = (int)Math.Max(atk * (1 + bal) + 0.9999, damage[i, 0].Min);
				// A critical hit averages atk because the balance range is symmetric and defence
				// is skipped.
				exp = atk * cri;
				// Min has already been truncated, so this branch needs atk*(1-bal)-def to be at
				// least 1; otherwise the partial formula below is used.
				if(damage[i, 0].Min > 0) {
					exp += (atk - def) * (1 - cri);
				}
				else if(atk * (1 + bal) > def && bal > 0) {
					// When only part of the balance range gets through defence, this term is the
					// mean of the part above def. For example, atk 100, bal 0.5 and def 100 give
					// 50 * 0.5 / 4 / 0.5 = 12.5 per non-critical hit.
					exp += (atk * (1 + bal) - def) * (bal - (def - atk) / atk) / 4 / bal * (1 - cri);
				}
				damage[i, 0].Expected = (int)exp;
				//カード
				for(int j = 0; j < 3; j++) {
					int arrayIndex = j + 1;
					Card card = k.setcard[j];
					if(card == null) {
						// An empty slot gets a default entry, so it adds nothing to row 4.
						damage[i, arrayIndex] = new ExpectedDamage();
						continue;
					}
					param = card.CardParam;
					factor = param.element.GetElementFactor(target.Param.element.type);
					atk = param.atk * factor;
					sAtk = param.satk * factor;
					bal = param.balance * 0.01;
					cri = param.critical * 0.01;
					sPer = param.s_per * 0.001;
					if(param.type == 1) {
						def = target.Param.def;
					}
					else {
						def = target.Param.rst;
					}
					// Min and Max cover both the normal and the special attack, since the special
					// may or may not fire; MP is not considered here.
					damage[i, arrayIndex].Min = (int)Math.Max(Math.Min(atk, sAtk) * (1 - bal) - def, 0);
					damage[i, arrayIndex].Max = (int)(Math.Max(atk, sAtk) * (1 + bal) + 0.9999);
					// sPer is the special-move chance; s_per is in tenths of a percent, so 250 means
					// 0.25.
					exp = (atk * (1 - sPer) + sAtk * sPer) * cri;
					// The normal part and the special part each use the same full or partial
					// defence rule as the normal attack, weighted by 1 - sPer and sPer.
					if(atk * (1 - bal) > def) {
						exp += (atk - def) * (1 - sPer) * (1 - cri);
					}
					else if(atk * (1 + bal) > def && bal > 0) {
						exp += (atk * (1 + bal) - def) * (bal - (def - atk) / atk) / 4 / bal * (1 - sPer) * (1 - cri);
					}
					if(sAtk * (1 - bal) > def) {
						exp += (sAtk - def) * sPer * (1 - cri);
					}
					else if(sAtk * (1 + bal) > def && bal > 0) {
						exp += (sAtk * (1 + bal) - def) * (bal - (def - sAtk) / sAtk) / 4 / bal * sPer * (1 - cri);
					}
					damage[i, arrayIndex].Expected = (int)exp;
				}
				//トータル
				for(int j = 0; j < 4; j++) {
					damage[i, 4] += damage[i, j];
					damage[i, 4] += damage[i, j];
					if(j == 0) {
						damage[i, 4] += damage[i, j];
					}
				}
			}
			expected = true;
		}
	}
}
