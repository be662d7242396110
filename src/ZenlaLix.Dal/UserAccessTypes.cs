namespace ZenlaLix.Dal
{
    /// <summary>
    /// The kind of access a <see cref="UserAccessHistory" /> records, stored by name.
    /// </summary>
    public enum UserAccessTypes
    {
    }
}
