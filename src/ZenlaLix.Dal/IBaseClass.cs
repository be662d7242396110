using System;

namespace ZenlaLix.Dal
{
    /// <summary>
    /// An entity whose audit fields are set by <see cref="ZenlaLixEntities" /> when it is saved.
    /// </summary>
    public interface IBaseClass
    {
        DateTime CreatedDate { get; set; }

        string CreatedBy { get; set; }

        DateTime ModifiedDate { get; set; }

        string ModifiedBy { get; set; }
    }
}
