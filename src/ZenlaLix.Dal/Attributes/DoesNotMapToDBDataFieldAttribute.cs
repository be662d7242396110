using System;

namespace ZenlaLix.Dal.Attributes
{
    /// <summary>
    /// Marks a property that holds no data of the entity's table (a computed or transient value).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DoesNotMapToDBDataFieldAttribute : Attribute
    {
    }
}
