/*
 * Mutable value type holding one double rate for each of five stats.
 */
namespace NetMonitor.LoW
{
    struct GrowthRate
    {
        public double atk;
        public double satk;
        public double def;
        public double mag;
        public double rst;
    }
}
