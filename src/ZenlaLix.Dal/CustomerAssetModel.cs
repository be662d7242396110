/*
 * A bare data class whose only member is a settable integer Id.
 */
using System;

namespace ZenlaLix.Dal
{
    public class CustomerAssetModel
    {
        public int Id { get; set; }
    }
}
