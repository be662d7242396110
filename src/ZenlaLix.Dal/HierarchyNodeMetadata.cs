/*
 * Carries one SortOrder string, tagged with the DoesNotMapToDBDataField attribute.
 */
using ZenlaLix.Dal.Attributes;

namespace ZenlaLix.Dal
{
    public class HierarchyNodeMetadata
    {
        [DoesNotMapToDBDataField]
        public string SortOrder { get; set; }

    }

}
