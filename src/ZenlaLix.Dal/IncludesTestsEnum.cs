namespace ZenlaLix.Dal
{
    /// <summary>
    /// Which of an asset's tests a <see cref="PatDataset" /> holds.
    /// </summary>
    public enum IncludesTestsEnum
    {
        All,
        Full,
        OneOrMore,
        None
    }
}
