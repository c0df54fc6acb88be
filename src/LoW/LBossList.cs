/*
 * Keeps the known large bosses keyed by ld_id and renders their status as text. UpdateData
 * replaces the whole dictionary from a server array, reusing existing LBoss instances updated in
 * place. GetLBoss updates or adds a single boss without dropping others. GetConsoleText gives one
 * status line per boss and GetTextBoxText a one-line count summary. Both classify bosses the same
 * way from myself, Info, readRecentDamage, req_damage, my_damage and hp.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NetMonitor.AmfFormat;

namespace NetMonitor.LoW
{
    class LBossList
    {
        public Dictionary<int, LBoss> List = new Dictionary<int, LBoss>();
        public LBoss LastLBoss = null;

        /// <summary>
        /// Labels are checked in order: own boss, no information, damage not yet read, required
        /// damage reached, remaining requirement larger than hp - 1, otherwise not yet reached.
        /// Example: req 500, my 200 and hp 250 give 300 &gt; 249, so the impossible label.
        /// </summary>
        public string GetConsoleText()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<int, LBoss> pair in List)
            {
                LBoss lb = pair.Value;
                if (lb.myself) sb.Append("[自引き]");
                else if (lb.Info == LBossInfo.None || lb.Info == LBossInfo.Unknown) 
                    sb.Append("[情報無]");
                else if (!lb.readRecentDamage) sb.Append("[ 未読 ]");
                else if (lb.req_damage <= lb.my_damage) sb.Append("[達成済]");
                else if ((lb.req_damage - lb.my_damage) > (lb.hp - 1)) 
                    sb.Append("[不可能]");
                else sb.Append("[未達成]");
                sb.Append(" ");
                sb.Append(lb.NameWithAbl);
                // Percent uses integer division: hp 250 of max_hp 1000 prints 25%. The max_hp > 0
                // test avoids division by zero, and hp 1 is shown as a plain value instead.
                if (lb.max_hp > 0 && lb.hp > 1)
                    sb.Append(string.Format(" ({0,3}%)", lb.hp * 100 / lb.max_hp));
                else if (lb.hp == 1)
                    sb.Append("(HP 1)");
                sb.Append(Environment.NewLine);
            }
            return sb.ToString();
        }

        public string GetTextBoxText()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[大ボスリスト]");
            if (List.Count == 0)
            {
                sb.Append(" なし");
                return sb.ToString();
            }
            sb.Append("全");
            sb.Append(List.Count);
            sb.Append("件 ");
            int finalCnt = 0;
            int unreadCnt = 0;
            foreach (KeyValuePair<int, LBoss> pair in List)
            {
                LBoss lb = pair.Value;
                // Own bosses and those without information are left out of both counts; finalCnt
                // counts the not-yet-reached but still reachable case.
                if (lb.myself || lb.Info == LBossInfo.None || lb.Info == LBossInfo.Unknown) continue;
                if (!lb.readRecentDamage) unreadCnt++;
                else if (lb.req_damage > lb.my_damage
                    && (lb.req_damage - lb.my_damage) <= (lb.hp - 1)) finalCnt++;
            }
            if (unreadCnt > 0)
            {
                sb.Append("未読");
                sb.Append(unreadCnt);
                sb.Append("件 ");
            }
            if (finalCnt > 0)
            {
                sb.Append("未報酬");
                sb.Append(finalCnt);
                sb.Append("件 ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Entries that are not objects are skipped, and bosses missing from the new array are
        /// dropped. A repeated ld_id makes Dictionary.Add throw ArgumentException. The new
        /// dictionary is built first and swapped in at the end.
        /// </summary>
        public void UpdateData(AmfData[] lbossObjArray, DateTime time)
        {
            Dictionary<int, LBoss> newlist = new Dictionary<int, LBoss>();
            foreach (AmfData data in lbossObjArray)
            {
                LBoss lb = null;
                AmfObjectData o_data = data as AmfObjectData;
                if (o_data != null)
                {
                    int ld_id = o_data.GetMember("ld_id").GetIntValue();
                    if (List.ContainsKey(ld_id))
                    {
                        lb = List[ld_id];
                        lb.UpdateData(o_data, time);
                    }
                    else
                    {
                        lb=LBoss.FromAmfObject(o_data, time);
                    }
                    newlist.Add(lb.ld_id, lb);
                }
            }
            List.Clear();
            List = newlist;
        }

        /// <summary>
        /// Also clears LastLBoss when it has the same ld_id, so it does not keep pointing at the
        /// removed boss.
        /// </summary>
        public void Remove(LBoss lboss)
        {
            if (List.ContainsKey(lboss.ld_id))
                List.Remove(lboss.ld_id);
            
            if (LastLBoss!=null
                && LastLBoss.ld_id == lboss.ld_id) 
                LastLBoss = null;
        }

        /// <summary>
        /// Unlike UpdateData, other bosses in the list are left untouched.
        /// </summary>
        public LBoss GetLBoss(AmfObjectData lboss_data, DateTime time)
        {
            // 新しく作った場合のみ、内容を読んでリストに載せる。
            LBoss lb = null;
            int ld_id = lboss_data.GetMember("ld_id").GetIntValue();
            // リストに既に存在するかどうか確認する。
            if (List.ContainsKey(ld_id))
            {
                lb = List[ld_id];
                lb.UpdateData(lboss_data,time);
                return lb;
            }
            // ない場合は新しく作ってリストに載せる
            lb = LBoss.FromAmfObject(lboss_data, time);
            List.Add(lb.ld_id, lb);
            return lb;
        }
    }
}
