/*
 * Describes the three known PatGuard database layouts and picks one by reading the schema of an
 * open OleDb connection. Each identity records whether the layout holds images and which field
 * names hold the asset id and test id. Identify looks for a Photo table first, then for an Asset
 * column in the "Asset Tests" table, and falls back to Old.
 */
using ZenlaLix.Connect.Core.Formats.Shared;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Dal;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace ZenlaLix.Connect.Core.Formats
{
    public sealed class PatGuardFormatIdentity
    {
        public readonly string Name;
        private readonly int _value;
        public readonly bool HasImages;

        public readonly string TestAssetIdFieldName;
        public readonly string TestIdFieldName;

        /// <summary>
        /// The constructor is private, so the three static instances below are the only identities.
        /// </summary>
        private PatGuardFormatIdentity(int value, string name, bool hasImages, string testAssetIdFieldName, string testIdFieldName)
        {
            _value = value;
            Name = name;
            HasImages = hasImages;

            TestAssetIdFieldName = testAssetIdFieldName;
            TestIdFieldName = testIdFieldName;
        }
        public override string ToString() => Name;


        public static readonly PatGuardFormatIdentity Old = new PatGuardFormatIdentity(1, "Old1", false, "Asset Id", "Test Id");
        public static readonly PatGuardFormatIdentity Intermediary = new PatGuardFormatIdentity(2, "Old2", false, "Asset", "Asset Test");
        public static readonly PatGuardFormatIdentity New = new PatGuardFormatIdentity(3, "New", true, "Asset", "Asset Test");


        /// <summary>
        /// The connection must already be open, because GetSchema reads metadata through it.
        /// </summary>
        public static PatGuardFormatIdentity Identify(OleDbConnection connection)
        {
            var tables = connection.GetSchema("Tables");
            // This check comes first, so a database that has a Photo table and also an Asset
            // column is reported as New rather than Intermediary.
            if (tables.AsEnumerable().Any(r => r.Field<string>("TABLE_NAME") == "Photo"))
                return New;

            // The restriction array is catalog, schema, table and column; null means no filter, so
            // only the columns of "Asset Tests" are returned.
            var columns = connection.GetSchema("Columns", new []{null, null, "Asset Tests", null });
            if (columns.AsEnumerable().Any(c => c.Field<string>("COLUMN_NAME") == "Asset"))
                return Intermediary;

            // Old is the fallback when neither marker is found, which includes a database with no
            // "Asset Tests" table at all.
            return Old;
        }
    }
}
