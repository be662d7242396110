/*
 * A bare data class with one settable integer, Id.
 */
using System;

namespace ZenlaLix.Dal
{
    public class Folder
    {
        public int Id { get; set; }
    }
}
