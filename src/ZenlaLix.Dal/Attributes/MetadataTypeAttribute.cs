using System;

namespace ZenlaLix.Dal.Attributes
{
    /// <summary>
    /// Names the class that holds the metadata attributes of an entity's properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class MetadataTypeAttribute : Attribute
    {
        /// <summary>
        /// One metadata class per entity, since AllowMultiple is false.
        /// </summary>
        public MetadataTypeAttribute(Type metadataClassType)
        {
            MetadataClassType = metadataClassType;
        }

        public Type MetadataClassType { get; }
    }
}
