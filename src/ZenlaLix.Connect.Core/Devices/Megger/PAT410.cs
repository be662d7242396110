/*
 * A device entry that can parse two export kinds, a CSV format and a SQLite database format, and
 * uploads through the SQLite one. GetFormat sniffs the stream with IsSqlite to pick between them.
 * PAT420 and PAT450 inherit all of this unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ZenlaLix.Connect.Core.Extensions;
using ZenlaLix.Connect.Core.Formats.Megger;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Connect.Core.Models;

namespace ZenlaLix.Connect.Core.Devices.Megger
{
    public class PAT410 : BaseDevice
    {
        public override string Id => "MEGGER_PAT410";
        public override string Manufacturer => "Megger";
        public override string Desc => "PAT410";
        public override IEnumerable<IFormat> Formats => new List<IFormat>() { new MeggerCsvFormat(), new MeggerSqliteDbFormat() };
        /// <summary>
        /// Single throws unless exactly one SQLite format is in the list. Formats is rebuilt on
        /// each access, so every call returns a new instance.
        /// </summary>
        public override IWritableFormat UploadFormat => Formats.OfType<MeggerSqliteDbFormat>().Single();
        public override Platform Platform => Platform.WINDOWS | Platform.ANDROID | Platform.IOS;

        public PAT410(CustomerDeviceSettings settings = null) : base()
        {
            
        }

        public override IFormat GetFormat(Stream stream)
        {
            // Any stream not recognised as SQLite falls through to the CSV format, whatever its
            // actual content.
            return stream.IsSqlite() ? Formats.Single(f => (f is MeggerSqliteDbFormat)) : Formats.Single(f => (f is MeggerCsvFormat));            
        }
    }
}
