/*
 * A bare holder of one integer Id, with no methods.
 */
using System;

namespace ZenlaLix.Dal
{
    public class DefaultTestOutput
    {
        public int Id { get; set; }
    }
}
