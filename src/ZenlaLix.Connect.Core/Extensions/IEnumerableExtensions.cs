/*
 * Builds CSV text with a humanized header row and one line per item. ToCsv takes its columns from
 * T's public properties by reflection, optionally filtered and renamed, while ToCsvFromDynamic
 * takes them from the given keys of each dictionary. Every cell passes through ToCsvValue.
 */
using Humanizer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ZenlaLix.Connect.Core.Extensions
{
    public static partial class IEnumerableExtensions
    {
        public static string ToCsv<T>(this IEnumerable<T> items, string[] includeFields = null, string[] ignoreFields = null,
            List<TextReplacement> headerTextReplacements = null)
                where T : class
        {
            var csvBuilder = new StringBuilder();
            PropertyInfo[] properties = typeof(T).GetProperties();
            
            // A non-empty include list wins, and the ignore list is then not applied; columns keep
            // the order GetProperties returns, not the order of the list.
            if (includeFields != null && includeFields.Length > 0)
            {
                properties = properties.Where(p => includeFields.Contains(p.Name)).ToArray();
            } else if (ignoreFields != null && ignoreFields.Length > 0)
            {
                properties = properties.Where(p => !ignoreFields.Contains(p.Name)).ToArray();
            }

            string headers = string.Join(",", properties.Select((p, index) =>
            {
                var header = p.Name;
                // The first replacement whose Value equals the property name supplies the header
                // text, which is still humanized afterwards.
                if (headerTextReplacements != null && headerTextReplacements.Any(m => m.Value == p.Name))
                {
                    header = headerTextReplacements.FirstOrDefault(m => m.Value == p.Name).ReplaceWith;
                }
                return header.Humanize();
            }).ToArray());
            csvBuilder.AppendLine(headers);

            foreach (T item in items)
            {
                string line = string.Join(",", properties
                    .Select(p => p.GetValue(item, null)
                    .ToCsvValue()).ToArray());
                csvBuilder.AppendLine(line);
            }

            return csvBuilder.ToString();
        }

        public static string ToCsvFromDynamic(this IEnumerable<Dictionary<string, object>> items, string[] fields)
        {
            var csvBuilder = new StringBuilder();

            string headers = string.Join(",", fields.Select(i => i.Humanize()).ToArray());
            csvBuilder.AppendLine(headers);

            foreach (Dictionary<string, object> item in items)
            {
                // Every field must be a key of every dictionary, or the indexer throws
                // KeyNotFoundException.
                string line = string.Join(",", fields.Select(i => item[i].ToCsvValue()).ToArray());
                csvBuilder.AppendLine(line);
            }

            return csvBuilder.ToString();
        }
    }

    /// <summary>
    /// Maps a property name (Value) to the header text ToCsv uses in its place.
    /// </summary>
    public class TextReplacement
    {
        public string Value { get; set; }
        public string ReplaceWith { get; set; }
    }
}
