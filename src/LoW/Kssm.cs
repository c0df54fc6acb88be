/*
 * Holds one character's state as read from AMF objects and derives battle parameters from it.
 * UpdateData walks an AMF object's members by key, updates the fields and reports whether
 * identity, level, cards or equipment changed. Card updates go through UpdateSetcard, which
 * decides whether the new set replaces the old one. CalcParam rebuilds Param from level and
 * equipment, which the battle code does for the opponent, and MyData formats the state as text.
 */
using System;
using System.Text;
using NetMonitor.AmfFormat;
using NetMonitor.LoW.StaticData;

namespace NetMonitor.LoW {
	class Kssm {
		public int lv;
		public string chara_id;
		public string chara_name;
		/// <summary>
		/// Three card slots; UpdateSetcard accepts only arrays of this length.
		/// </summary>
		public Card[] setcard = new Card[3];
		public Equipment[] equip = new Equipment[3];
		public DateTime lastUpdate;
		public DateTime lastChanged;
		/// <summary>
		/// Param.type 1 makes the battle code use atk against def, and any other value makes it use
		/// mag against rst.
		/// </summary>
		public BParameter Param = new BParameter();
		public bool myself;
		public ActionParam energy;
		public ActionParam force;
		public int setcard_charisma;
		public int exp_now;
		public int exp_next;
		public int battle_rank;
		public int battle_winnum;
		public bool lboss;
		public bool pstock;//パートナーストックLv3
		public bool Doubt;
		public bool isFriend = false;//フレンド
		public DateTime lastFriendTime = DateTime.MinValue;//最後にフレンド判定した時間
		public DateTime FriendTime = DateTime.MinValue;

		public void CalcParam()
		{
			int[] elementNum = new int[5];
			// Starts from the level 1 base and adds 10 sp per level above 1; for example, lv 5
			// adds 40.
			Param = BParameter.Lv1Chara;
			Param.sp += (lv - 1) * 10;
			for(int i = 0; i < equip.Length; i++) {
				if(equip[i] != null) {
					Param += equip[i].Param;
					if(equip[i].Param.element.type != Element.None) {
						// Element amounts are summed per type, with elementNum indexed by the
						// Element value.
						elementNum[(int)equip[i].Param.element.type] += equip[i].Param.element.num;
					}
				}
			}
			Param.element.type = Element.None;
			Param.element.num = 0;
			// The type with the largest sum wins, and ties keep the lower index because the
			// comparison is strict. Slot 0 is never chosen, and if every sum is zero the element
			// stays None with num 0.
			for(int i = 1; i < elementNum.Length; i++) {
				if(elementNum[i] > Param.element.num) {
					Param.element.type = (Element)i;
					Param.element.num = elementNum[i];
				}
			}
			// Equal atk and mag give type 1, the same rule UpdateData uses.
			if(Param.atk < Param.mag) {
				Param.type = 2;
			}
			else {
				Param.type = 1;
			}
		}

		public void UpdateSetcard(Card[] newCards)
		{
			// A null or wrong-length array is ignored, and an inconsistent set replaces the old
			// one outright.
			if(newCards == null || newCards.Length != setcard.Length) {
				return;
			}
			if(!Card.Consistent(setcard, newCards)) {
				setcard = newCards;
				return;
			}
			// For consistent sets, only the first slot where both cards exist decides. The new set
			// replaces the old one when the old card is Virtual or the new one is Complete, unless
			// the old card is Complete or the new one is Virtual. If no such slot exists, nothing
			// changes.
			for(int i = 0; i < setcard.Length; i++) {
				if(setcard[i] == null || newCards[i] == null) {
					continue;
				}
				if(setcard[i].Info == CardInfo.Complete || newCards[i].Info == CardInfo.Virtual) {
					return;
				}
				if(setcard[i].Info != CardInfo.Virtual && newCards[i].Info != CardInfo.Complete) {
					break;
				}
				setcard = newCards;
				return;
			}
		}

		public bool UpdateData(AmfObjectData obj, DateTime updateTime)
		{
			bool IsChanged = false;
			int tmp_value = 0;
			// Unlisted keys are ignored. Only chara_id, chara_name, lv, setcard and equip affect
			// the return value, and the other keys update their fields without changing it.
			foreach(AmfObjectMember om in obj.Members) {
				switch(om.Key) {
					case "chara_id":
						if(chara_id == null || chara_id != om.Value.GetStrValue()) {
							IsChanged = true;
							chara_id = om.Value.GetStrValue();
						}
						break;
					case "chara_name":
						if(chara_name == null || chara_name != om.Value.GetStrValue()) {
							IsChanged = true;
							chara_name = om.Value.GetStrValue();
						}
						break;
					case "lv":
						tmp_value = om.Value.GetIntValue();
						if(lv != tmp_value) {
							IsChanged = true;
							lv = tmp_value;
						}
						break;
					case "setcard":
						Card[] tmpSetcard = Card.SetcardFromAmfArray((AmfArrayData)om.Value);
						// nullを含むことがある
						if(!Card.Consistent(setcard, tmpSetcard)) {
							IsChanged = true;
						}
						UpdateSetcard(tmpSetcard);
						break;
					case "equip":
						Equipment[] tmpEquip = Equipment.EquipFromAmfObject((AmfObjectData)om.Value);
						if(!Equipment.Consistent(equip, tmpEquip)) {
							IsChanged = true;
							equip = tmpEquip;
						}
						break;
					case "action":
						AmfObjectData tmpAction = (AmfObjectData)om.Value;
						AmfObjectData act = (AmfObjectData)tmpAction.GetMember("energy");
						energy = ActionParam.FromAmfObject(act, updateTime);
						force = ActionParam.FromAmfObject(
							(AmfObjectData)tmpAction.GetMember("force"), updateTime);
						break;
					case "exp":
						AmfObjectData tmpExp = (AmfObjectData)om.Value;
						exp_now = tmpExp.GetMember("now").GetIntValue();
						exp_next = tmpExp.GetMember("next").GetIntValue();
						break;
					case "setcard_charisma":
						setcard_charisma = om.Value.GetIntValue();
						break;
					case "parameter":
						// A received parameter block replaces Param entirely and clears Doubt.
						Param = BParameter.FromAmfObject((AmfObjectData)om.Value);
						if(Param.atk >= Param.mag) {
							Param.type = 1;
						}
						else {
							Param.type = 2;
						}
						Doubt = false;
						break;
					case "battle":
						AmfObjectData tmpBattle = (AmfObjectData)om.Value;
						battle_rank = tmpBattle.GetMember("rank").GetIntValue();
						battle_winnum = tmpBattle.GetMember("winnum").GetIntValue();
						break;
					case "lboss":
						lboss = om.Value.GetBooleanValue();
						break;
					case "pstock":
						// pstock is read only when the value is an AMF boolean; otherwise the
						// previous value is kept.
						if(om.Value is AmfBooleanData) {
							pstock = om.Value.GetBooleanValue();
						}
						break;
				}
			}
			return IsChanged;
		}

		// 自分の情報確認用
		internal string MyData()
		{
			StringBuilder sb = new StringBuilder();
			// Returns a fixed message when no name has been received yet.
			if(chara_name == null || chara_name.Length == 0) {
				return "自己情報なし";
			}
			sb.Append(chara_name);
			sb.Append(Environment.NewLine);
			sb.Append(
				string.Format("energy = {0,3}/{1,3} | force = {2,3}/{3,3}",
				energy.now, energy.max, force.now, force.max));
			sb.Append(Environment.NewLine);
			sb.Append(string.Format("atk = {0,5}  | mag = {1,5}", Param.atk, Param.mag));
			sb.Append(Environment.NewLine);
			sb.Append(string.Format("def = {0,5}  | rst = {1,5}", Param.def, Param.rst));
			sb.Append(Environment.NewLine);
			sb.Append(string.Format("cri = {0,5}  | bal = {1,5}", Param.critical, Param.balance));
			sb.Append(Environment.NewLine);
			for(int i = 0; i < setcard.Length; i++) {
				sb.Append("Card [" + i.ToString() + "] : ");
				if(setcard[i] != null) {
					sb.Append(setcard[i].ToString());
				}
				else {
					sb.Append("null");
				}
				sb.Append(Environment.NewLine);
			}
			for(int i = 0; i < equip.Length; i++) {
				sb.Append("Equip[" + i.ToString() + "] : ");
				if(equip[i] != null) {
					sb.Append(equip[i].NameWithPlus);
				}
				else {
					sb.Append("null");
				}
				sb.Append(Environment.NewLine);
			}
			return sb.ToString();
		}
	}
}
