/*
 * Reads .pat data by handing the stream to SimplyPatsFormat4 along with the optional
 * ShiftUpFromField setting. That setting is stored in a fingerprint string and can be restored
 * from one. Two static helpers translate the file's test status and class codes into internal
 * values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZenlaLix.Connect.Core.Interfaces;
using ZenlaLix.Dal;
using System.Text.RegularExpressions;

namespace ZenlaLix.Connect.Core.Formats {
    internal struct TestResultFieldsGroup {
        public string[] Headers { get; set; }
        public TestResultGroupParser Parser { get; set; }
    }

    public class SimplyPatsFormat : IFileFormat {

        protected const string KeyDelimiter = "$$";
        protected Dictionary<string, Client> clients;
        protected Dictionary<string, Site> sites;
        protected Dictionary<string, Location> locations;
        protected Dictionary<string, Asset> assets;
        protected ShiftUpFromField? _shiftUp;

        public string FileExtension { get => "pat"; }

        /// <summary>
        /// A null _shiftUp interpolates as empty text, giving "SimplyPatsFormat:ShiftUpFromField:".
        /// A set value appears as its enum text.
        /// </summary>
        public string Fingerprint => $"{nameof(SimplyPatsFormat)}:{nameof(ShiftUpFromField)}:{_shiftUp}";

        [Obsolete("Do not use the parameterless constructor - this is here for reflection only.")]
        public SimplyPatsFormat() {}

        public SimplyPatsFormat(ShiftUpFromField? shiftUp = null) {
            _shiftUp = shiftUp;
        }

        public void ConfigureFromFingerprint(string fingerprint) {
          // The pattern isn't anchored, so extra text around the match is caught only by the final
          // comparison.
          var match = Regex.Match(fingerprint, @"SimplyPatsFormat:ShiftUpFromField:(?<ShiftUpFromField>[\w]*)");
          if (!match.Success) throw new ArgumentOutOfRangeException(nameof(fingerprint));
          // An empty capture maps back to null, which mirrors how Fingerprint writes a null
          // setting.
          if (match.Groups["ShiftUpFromField"].Value == "") _shiftUp = null;
          else {
            if (Enum.TryParse(match.Groups["ShiftUpFromField"].Value, out ShiftUpFromField sh)) _shiftUp = sh;
            else throw new ArgumentOutOfRangeException(nameof(fingerprint));
          }
          // The fingerprint is rebuilt and compared, so only the exact canonical form is accepted.
          // A numeric capture that TryParse accepts, but that Fingerprint renders as a name, fails
          // here.
          if (fingerprint != Fingerprint) throw new ArgumentOutOfRangeException(nameof(fingerprint));
        }

        /// <summary>
        /// Replaces all four lookup tables with empty ones.
        /// </summary>
        protected void Init() {
            clients = new Dictionary<string, Client>();
            sites = new Dictionary<string, Site>();
            locations = new Dictionary<string, Location>();
            assets = new Dictionary<string, Asset>();
        }

        public virtual PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null) {
            return new SimplyPatsFormat4(_shiftUp).ParseStream(stream, streamParseProgressEvent);
        }

        /// <summary>
        /// Input is trimmed and lowercased, so " Y " gives "P" and "n" gives "F". Any other code
        /// throws.
        /// </summary>
        protected static string TestResultStatusFromSimplyPats(string code) {
            switch(code.Trim().ToLower()) {
                case "p":
                case "y":
                    return "P";
                case "f":
                case "n":
                    return "F";
                case "s":
                    return "S";
                case "i":
                    return "I";
                default:
                    throw new ApplicationException("Unrecognised code.");
            }
        }

        /// <summary>
        /// Matching is case-sensitive after trimming, so "i" throws, while whitespace-only input
        /// gives null.
        /// </summary>
        protected static int? ClassIdFromSimplyPats(string code) {
            switch(code.Trim()) {
                case "I":
                    return 1;
                case "II":
                    return 2;
                case "":
                    return null;
                default:
                    throw new ApplicationException("Unrecognised code.");
            }
        }
    }
}
