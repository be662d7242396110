/*
 * A named group with a description, a byte Class, an integer VoltageOutput and a MeggerGroupTests
 * collection that stays null until it is set.
 */
using System;
using System.Collections.Generic;

namespace ZenlaLix.Dal
{
    public class MeggerGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public byte Class { get; set; }
        public int VoltageOutput { get; set; }
        public ICollection<MeggerGroupTest> MeggerGroupTests { get; set; }
    }
}
