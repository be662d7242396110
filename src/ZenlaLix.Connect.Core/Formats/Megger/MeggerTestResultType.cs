namespace ZenlaLix.Connect.Core.Formats.Megger
{
    /// <summary>
    /// The test types of the PAT4xx database's IndividualTestIndex column (the ids of its IndividualTest table, 1 to 9,
    /// in the order of the tester's CSV export); a result's description is the humanized name, as the CSV format names it.
    /// </summary>
    public enum MeggerTestResultType
    {
        /// <summary>
        /// Values must equal the IndividualTest ids 1 to 9; renumbering a member mismatches every
        /// stored result row.
        /// </summary>
        Visual = 1,
        Bond = 2,
        Continuity = 3,
        Insulation = 4,
        Leakage = 5,
        Load = 6,
        Flash = 7,
        Polarity = 8,
        RCD = 9
    }
}
