using ZenlaLix.Connect.Core.Formats.Shared;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Dal;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
namespace ZenlaLix.Connect.Core.Formats
{
    /// <summary>
    /// Specifies a once-off format used to import Safety1stXpress spreadsheet exports.
    /// </summary>

    [Obsolete("This is a once off importer. Please read comments in class.")]
    public class Safety1stXpressFormat : IFileFormat
    {
        /// <summary>
        /// Returns fingerprint used to identify the format in the tasks
        /// </summary>
        public string Fingerprint => "Safety1stXpressFormat";

        /// <summary>
        /// Returns the file extension of supported import files.
        /// </summary>
        public string FileExtension => "special";

        public void ConfigureFromFingerprint(string fingerprint)
        {
            if (fingerprint != Fingerprint)
                throw new ArgumentOutOfRangeException(nameof(fingerprint));
        }

        public PatDataset ParseStream(System.IO.Stream stream, EventHandler<Interfaces.StreamParseProgressEventArgs> streamParseProgressEvent = null)
        {
            // Always throws, so the helpers below are never reached through this method.
            throw new NotImplementedException("This is a once off importer. Please read comments at throwing location.");

            /* This is a once-off importer. 
             * It is intended to import data from their latest version of Guardian.
             * The method for constructing the stream will be as follows: 
             * 
             * 1) decompress the zip file to a specified directory.
             * 2) decompress dbtables.dbz within to a folder in the specified directory.
             * 3) pass in a stream of filename.xlsx - this will work so long as it has extension xlsx. 
             * 
             * We need it to work with a .special extension so it can be flagged as a task for completion. Special is an odd/unused file extension.
             */
        }

        /// <summary>
        /// Copies only the rest of the current zip entry into memory, 4096 bytes at a time.
        /// </summary>
        private static MemoryStream ReadStreamFromEntry(ZipInputStream zipInputStream)
        {
            var ms = new MemoryStream();
            StreamUtils.Copy(zipInputStream, ms, new byte[4096]);
            ms.Position = 0;// needs to be at start for reading
            return ms;
        }

        /// <summary>
        /// Reads the rows of an xlsx sheet, keyed by their parent ids, to allow parent > child structure to be imported.
        /// </summary>
        private ILookup<object, KeyValuePair<object, T>> ReadTable<T>(string directoryName, string fileName, string idFieldName, IEnumerable<string> parentIdFieldNames, Func<Func<string, object>, T> mapper) where T: IHierarchyNode
        {
            var returnList = new List<KeyValuePair<object, KeyValuePair<object, T>>>();

            var cells = SharedExcel.GetCellsFromXlsxSheet(new FileInfo(Path.Combine(directoryName, fileName)));


            var headerDictionary = new Dictionary<string, int>();
            // Row 0 is the header row; each key is the header text before the first comma. Two
            // headers with the same prefix make Add throw.
            for (var c = 0; c < cells.GetLength(1); c++)
                headerDictionary.Add(((string)cells[0, c]).Split(',').First(), c);

            for (var i = 1; i < cells.GetLength(0); i++)
            {
                // An unknown field name passed to the mapper throws KeyNotFoundException.
                var newItem = mapper(field => cells[i, headerDictionary[field]]);

                // A single parent name keys on the raw cell value; two or three names key on a
                // tuple. Tuples compare by value, so rows with ("A","1") end up in one group.
                object parentId;
                if (parentIdFieldNames == null)
                    parentId = null;
                else
                    switch (parentIdFieldNames.Count())
                    {
                        case 1: parentId = cells[i, headerDictionary[parentIdFieldNames.Single()]]; break; 
                        case 2: parentId = new Tuple<string, string>((string)cells[i, headerDictionary[parentIdFieldNames.First()]], (string)cells[i, headerDictionary[parentIdFieldNames.Last()]]); break;
                        case 3: parentId = new Tuple<string, string, string>((string)cells[i, headerDictionary[parentIdFieldNames.First()]], (string)cells[i, headerDictionary[parentIdFieldNames.Skip(1).First()]], (string)cells[i, headerDictionary[parentIdFieldNames.Last()]]); break;
                        // An empty name list also lands here, so zero or more than three parent
                        // names throw.
                        default: throw new NotImplementedException();
                    }
                
                // The id is null when no id field is given.
                returnList.Add(new KeyValuePair<object, KeyValuePair<object, T>>(parentId, new KeyValuePair<object, T>(idFieldName == null ? null : cells[i, headerDictionary[idFieldName]], newItem)));
            }
            // ToLookup accepts null keys, so rows without a parent id share one group.
            return returnList.ToLookup(i => i.Key, i => i.Value);
        }


    }
}
