namespace NetMonitor.LoW.StaticData
{
    /// <summary>
    /// C to SSR are 1 to 5, so a rarer card has the larger value; 0 means none.
    /// </summary>
    enum Rarity
    {
        None = 0,
        C = 1,
        UC = 2,
        R = 3,
        SR = 4,
        SSR = 5
    }
}
