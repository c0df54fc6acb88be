/*
 * Reads one boss row of the master-data CSV into the fields below and into Param, after the base
 * class has read its own part of the row. The ability column is a string of single characters, and
 * each known character maps to one immunity flag that is ORed into a combined value.
 */
using System;

namespace NetMonitor.LoW.StaticData
{
    // LoWマスターデータ
    // 幻獣種族
    class LBossStatic : AbstractLoWDataStatic
    {
        #region Properties

        public int lboss_rank
        {
            get;
            set;
        }
        public string lboss_group
        {
            get;
            set;
        }
        public int req_force
        {
            get;
            set;
        }
        // 必要与ダメージ
        public int max_hp;
        public int req_damage;
        public int limit
        {
            get;
            set;
        }

        #endregion

        public override void ReadCsvLine(string[] tokens)
        {
            base.ReadCsvLine(tokens);

            // This class's columns start at index 6 and run through index 13 in the order read
            // below, so a row needs at least 14 tokens; Int32.Parse throws on a non-numeric field.
            Int32 p = 6;

            this.lboss_rank = Int32.Parse(tokens[p++]);

            string abilityToken = tokens[p++];
            // Each character ORs in one flag, so "火風" gives ImmuneToFire | ImmuneToWind; an empty
            // token never enters the loop and leaves the ability None.
            if (abilityToken == "なし")
                this.Param.ability = BattleAbility.None;
            else
            {
                BattleAbility temp = BattleAbility.None;
                for (int i = 0; i < abilityToken.Length; i++)
                {
                    switch (abilityToken[i])
                    {
                        case '無':
                            temp |= BattleAbility.ImmuneToNoElement;
                            break;
                        case '地':
                            temp |= BattleAbility.ImmuneToEarth;
                            break;
                        case '水':
                            temp |= BattleAbility.ImmuneToWater;
                            break;
                        case '火':
                            temp |= BattleAbility.ImmuneToFire;
                            break;
                        case '風':
                            temp |= BattleAbility.ImmuneToWind;
                            break;
                        case '魔':
                            temp |= BattleAbility.ImmuneToMagic;
                            break;
                        case '物':
                            temp |= BattleAbility.ImmuneToPhysical;
                            break;
                        // An unknown character marks the record Doubt but does not stop parsing,
                        // so the known characters around it still count.
                        default:
                            this.Doubt = true;
                            break;
                    }
                }
                this.Param.ability = temp;
            }
            this.lboss_group = tokens[p++];
            this.req_force = Int32.Parse(tokens[p++]);

            this.max_hp = Int32.Parse(tokens[p++]);
            this.req_damage = Int32.Parse(tokens[p++]);
            this.Param.def = Int32.Parse(tokens[p++]);
            // Resistance has no column of its own and always equals defence.
            this.Param.rst = this.Param.def;
            // Only an element already set in Param gets a strength of 50; Element.None is left as
            // it is.
            if(Param.element.type != Element.None)
                this.Param.element.num = 50;
            this.limit = Int32.Parse(tokens[p++]);
        }

        /// <summary>
        /// Boss records are keyed by their name.
        /// </summary>
        public override string GetDictionaryKey()
        {
            return this.name;
        }
    }
}
