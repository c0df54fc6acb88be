/*
 * Models an amount that regenerates over time, from the server value now, its cap max and the time
 * update. Current projects it to the present.
 */
using System;
using System.Windows.Forms;
using NetMonitor.AmfFormat;

namespace NetMonitor.LoW
{
    struct ActionParam
    {
        public int now;
        public int max;
        public int next_up;
        public DateTime update;

        /// <summary>
        /// Adds one per whole elapsed minute, plus one more when the seconds part exceeds next_up,
        /// then caps at max. Example: now 3, max 5, next_up 30 and 2 min 40 s elapsed give cnt 2,
        /// then 40 &gt; 30 makes 3, so 6 is capped to 5.
        /// </summary>
        public int Current
        {
            get
            {
                int result = now;
                TimeSpan span = DateTime.Now - update;
                int cnt = (int)span.TotalMinutes;
                if (span.Seconds > next_up) cnt++;
                if (cnt > 0)
                {
                    result += cnt;
                    if (result > max) return max;
                }
                return result;
            }
        }

        /// <summary>
        /// Unknown keys are skipped, and update is set to updateTime, which Current counts from.
        /// </summary>
        public static ActionParam FromAmfObject(AmfObjectData obj, DateTime updateTime)
        {
            ActionParam ap = new ActionParam();
            ap.update = updateTime;
            foreach (AmfObjectMember om in obj.Members)
            {
                switch(om.Key)
                {
                    case "now" :
                        ap.now = om.Value.GetIntValue(); continue;
                    case "max":
                        ap.max = om.Value.GetIntValue(); continue;
                    case "next_up":
                        ap.next_up = om.Value.GetIntValue(); continue;
                    default:
                        continue;
                }
            }
            return ap;
        }
    }

}
