/*
 * Holds a minimum, expected and maximum damage. The `+` operator adds them field by field so
 * per-unit values can be totalled, and `ToString` lays them out in 7-wide columns in `Title`'s
 * order.
 */
using System;

namespace NetMonitor.LoW.BattleData
{
    struct ExpectedDamage
    {
        public int Min;
        public int Max;
        public int Expected;

        public static ExpectedDamage operator +(ExpectedDamage x, ExpectedDamage y)
        {
            return new ExpectedDamage() { Min = x.Min + y.Min, Max = x.Max + y.Max, Expected = x.Expected + y.Expected };
        }

        public const string Title = "  最小 - 期待値-  最大 ";

        public override string ToString()
        {
            return String.Format("{0,7}-{1,7}-{2,7}", this.Min, this.Expected, this.Max);
        }
    }
}
