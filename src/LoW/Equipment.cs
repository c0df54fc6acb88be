/*
 * Builds equipment records from AMF item objects and compares them. FromAmfObject splits a +N
 * upgrade suffix off the item name and reads the listed fields. If the record carries any of atk,
 * mag, def, rst or sell_cost, it keeps its own stats; otherwise it uses the static table entry for
 * the base name, grown for the upgrade level. Info records which path was taken, and Doubt marks
 * records whose stats could not be found. EquipFromAmfObject maps the three slot keys into a fixed
 * array, and Consistent compares records by name, upgrade level and, where Info matches,
 * parameters.
 */
using System;
using NetMonitor.AmfFormat;
using System.Windows.Forms;
using NetMonitor.LoW.StaticData;

namespace NetMonitor.LoW
{
    class Equipment
    {
        public EquipmentInfo Info;
        public bool Doubt;
        public BParameter Param;

        /// <summary>
        /// Used only by FromAmfObject; Param, Info and the remaining fields start at defaults for
        /// the parser to fill.
        /// </summary>
        private Equipment(string name, int plus)
        {
            this.item_name = name;
            this.plus = plus;
        }

        /// <summary>
        /// Builds a record from a static table entry: Param is the table's base value grown by plus
        /// steps, and area, rarity, plus_max, sell_cost and Doubt come from the table.
        /// </summary>
        public Equipment(EquipmentStatic data, int plus)
        {
            this.item_name = data.name;
            this.Param = data.Param;
            this.item_rarity = data.item_rarity;
            this.area = data.area;
            this.plus_max = data.plus_max;
            this.sell_cost = data.sell_cost;
            this.Doubt = data.Doubt;
            Info = EquipmentInfo.Calculated;
            this.plus = plus;
            if (plus > 0) Param = Param.Growth(data.GRate, plus);
        }

        /// <summary>
        /// Two arrays are consistent when they are the same reference, or of equal length with each
        /// pair of elements consistent; exactly one null gives false.
        /// </summary>
        public static bool Consistent(Equipment[] x, Equipment[] y)
        {
            if (x == y) return true;
            if (x == null || y == null) return false;
            if (x.Length != y.Length) return false;
            for (int i = 0; i < x.Length; i++)
                if (!Consistent(x[i], y[i])) return false;
            return true;
        }

        public static bool Consistent(Equipment x, Equipment y)
        {
            if (x == y) return true;
            if (x == null || y == null) return false;
            if (x.item_name != y.item_name) return false;
            if (x.plus != y.plus) return false;
            // Records whose Info differs, for example one Complete and one Calculated, count as
            // consistent once name and plus match, without comparing Param.
            if (x.Info != y.Info) return true;
            if (x.Param != y.Param) return false; // 実質の比較
            return true;
        }

        public static Equipment[] EquipFromAmfObject(AmfObjectData obj)
        {
            // The slot index is the integer value of the EquipmentArea member, so the three slots
            // must fall within 0 to 2; a slot absent from the object stays null.
            Equipment[] result_value = new Equipment[3];
            
            foreach (AmfObjectMember mem in obj.Members)
            {
                EquipmentArea tmp_area = EquipmentArea.None;
                int index = -1;

                switch (mem.Key)
                {
                    case "r_hand":
                        tmp_area = EquipmentArea.r_hand;
                        index = (int)tmp_area;
                        break;
                    case "l_hand":
                        tmp_area = EquipmentArea.l_hand;
                        index = (int)tmp_area;
                        break;
                    case "body":
                        tmp_area = EquipmentArea.body;
                        index = (int)tmp_area;
                        break;
                    default: break;
                }
                if (index >= 0)
                {
                    AmfObjectData local_obj=mem.Value as AmfObjectData;
                    // A slot value may also arrive as an array, in which case only its first
                    // element is used, and only if that element is an object.
                    if (local_obj == null && mem.Value is AmfArrayData && (mem.Value as AmfArrayData).Array.Length > 0)
                        local_obj = ((mem.Value as AmfArrayData).Array[0]
                            as AmfObjectData);
                    if (local_obj != null)
                        result_value[index] = FromAmfObject(local_obj, tmp_area);
                }
            }
            return result_value;
        }

        /// <summary>
        /// AMFから、武器情報とパラメータの取得(静的データチェック付き)※名前がないものはnull
        /// </summary>
        public static Equipment FromAmfObject(AmfObjectData obj, EquipmentArea area)
        {
            AmfStringData item_name=obj.GetMember("item_name") as AmfStringData;
            if (item_name == null) return null;
            // +の位置
            string name=item_name.s;
            // Example: Sword +3 gives index 6, base name Sword after trimming, and plus 3. A name
            // with no '+' or starting with '+' keeps the whole name and plus 0, and non-numeric
            // text after '+' makes int.Parse throw.
            int index = name.IndexOf('+');

            string baseName = name;
            int plus = 0;
            if (0 < index)
            {
                baseName = name.Substring(0, index).Trim();
                plus = int.Parse(name.Substring(index + 1));
            }
            Equipment eqData = new Equipment(baseName, plus);
            eqData.area = area;

            // The lookup happens before the loop but its result is used only when the record
            // carries none of the stat fields.
            EquipmentStatic data = LoWDataStatic.GetEquipData(baseName);
            
            // Set by atk, mag, def, rst or sell_cost; balance, critical, sp and element alone do
            // not mark the record as complete.
            bool Param_flg=false;
            foreach (AmfObjectMember mem in obj.Members)
            {
                switch (mem.Key)
                {
                    case "item_id":
                        eqData.item_id = ((AmfStringData)mem.Value).s; break;
                    // A plus member overrides the value parsed from the name.
                    case "plus":
                        eqData.plus = mem.Value.GetIntValue(); break;
                    case "trade_flg":
                        eqData.trade_flg = mem.Value.GetIntValue(); break;
                    case "lock":
                        eqData.lock_flg = mem.Value.GetBooleanValue(); break;
                    case "equip":
                        eqData.equip = mem.Value.GetBooleanValue(); break;
                    case "item_rarity":
                        eqData.item_rarity = mem.Value.GetIntValue(); break;
                    case "item_type":
                        eqData.Param.type = mem.Value.GetIntValue(); break;
                    case "sp":
                        eqData.Param.sp = mem.Value.GetIntValue(); break;
                    case "atk":
                        eqData.Param.atk = mem.Value.GetIntValue(); Param_flg = true; break;
                    case "mag":
                        eqData.Param.mag = mem.Value.GetIntValue(); Param_flg = true; break;
                    case "def":
                        eqData.Param.def = mem.Value.GetIntValue(); Param_flg = true; break;
                    case "rst":
                        eqData.Param.rst = mem.Value.GetIntValue(); Param_flg = true; break;
                    case "plus_max":
                        eqData.plus_max = mem.Value.GetIntValue(); break;
                    case "sell_cost":
                        eqData.sell_cost = mem.Value.GetIntValue(); Param_flg = true; break;
                    case "balance":
                        eqData.Param.balance = mem.Value.GetIntValue(); break;
                    case "critical":
                        eqData.Param.critical = mem.Value.GetIntValue(); break;
                    case "water":
                        eqData.Param.element.type = Element.Water;
                        eqData.Param.element.num = mem.Value.GetIntValue(); break;
                    case "wind":
                        eqData.Param.element.type = Element.Wind;
                        eqData.Param.element.num = mem.Value.GetIntValue(); break;
                    case "earth":
                        eqData.Param.element.type = Element.Earth;
                        eqData.Param.element.num = mem.Value.GetIntValue(); break;
                    case "fire":
                        eqData.Param.element.type = Element.Fire;
                        eqData.Param.element.num = mem.Value.GetIntValue(); break;
                    default: break;
                }
            }
            if (Param_flg)
            {
                eqData.Info = EquipmentInfo.Complete;
                eqData.Doubt = false;
                return eqData;
            }
            else
            {
                // Without table data the record keeps only what it carried, with whichever stats
                // were read, and is flagged Doubt.
                if (data == null)
                {
                    eqData.Doubt = true;
                    eqData.Info = EquipmentInfo.Unknown;
                    return eqData;
                }
                // Stats come from the table; the record's own id, flags and plus are kept.
                Equipment record = eqData;
                // eqData is replaced here, so area comes from the table entry rather than the area
                // argument. Rarity, plus_max and any balance, critical, sp or element values read
                // from the record are dropped.
                eqData = new Equipment(data, record.plus);
                eqData.item_id = record.item_id;
                eqData.lock_flg = record.lock_flg;
                eqData.equip = record.equip;
                eqData.trade_flg = record.trade_flg;
                eqData.Info = EquipmentInfo.Calculated;
                return eqData;
            }
        }

        public int item_rarity { get; set; }
        public bool equip { get; set; }

        public NetMonitor.LoW.StaticData.EquipmentArea area { get; set; }
        public int plus_max { get; set; }
        public int sell_cost { get; set; }
        public string item_id { get; set; }

        public int plus { get; set; }

        public bool lock_flg { get; set; }

        public string item_name { get; set; }

        public int trade_flg { get; set; }

        /// <summary>
        /// Example: item_name Sword with plus 2 gives Sword +2; plus 0 gives the bare name.
        /// </summary>
        public string NameWithPlus
        {
            get
            {
                if (plus == 0) return item_name;
                return item_name + " +" + plus.ToString();
            }
        }
    }
}
