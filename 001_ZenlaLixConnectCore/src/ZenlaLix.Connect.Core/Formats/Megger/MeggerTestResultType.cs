namespace ZenlaLix.Connect.Core.Formats.Megger
{
    /// <summary>
    /// The test types of the PAT4xx database's IndividualTestIndex column; a result's description is the humanized name.
    /// </summary>
    public enum MeggerTestResultType
    {
        Visual = 1,
        EarthBond = 2,
        Insulation = 3,
        SubstituteLeakage = 4,
        TouchCurrent = 5,
        Polarity = 6,
        DifferentialLeakage = 7,
        RcdTripTime = 8,
        IecLeadTest = 9,
        Fuse = 10
    }
}
