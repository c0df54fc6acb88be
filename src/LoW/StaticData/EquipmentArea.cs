namespace NetMonitor.LoW.StaticData
{
    /// <summary>
    /// None is -1, leaving 0 to 2 for the three real slots.
    /// </summary>
    enum EquipmentArea
    {
        None = -1,
        r_hand = 0,
        l_hand = 1,
        body = 2
    }
}
