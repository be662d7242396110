/*
 * Converts between a retest setting (a full retest period and unit, plus an optional visual check
 * period and unit) and one integer code. Codes up to 200 are a plain full-retest period in months,
 * and codes above 200 are looked up in a fixed table that pairs a full period with a visual
 * period. ToCode turns weeks into months and returns the plain month count when there is no
 * separate visual check. Otherwise it searches the table, and it throws when no code fits.
 */
using ZenlaLix.Dal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenlaLix.Connect.Core.Formats.Megger
{
    /// <summary>
    /// We need to be able to encode all our PAT retest period configurations in a Megger arbitrary <see cref="Megger.Period"/> + <see cref="Megger.PeriodUnits"/> property pair.
    /// 
    /// </summary>
    struct RetestInfo
    {
        /// <summary>
        /// Full retest period, read in the unit PeriodUnit reports, which is fixed at months.
        /// </summary>
        internal int? Period { get; private set; }
        internal readonly RetestPeriodUnitEnum PeriodUnit => RetestPeriodUnitEnum.MONTHS;
        internal int? VisualPeriod { get; private set; }
        internal RetestPeriodUnitEnum VisualPeriodUnit { get; private set; }

        public static RetestInfo FromCode(int code)
        {
            // Codes of 200 or less become the full period directly, with no visual period and
            // VisualPeriodUnit left at its default; code 0 gives a period of 0.
            var info = new RetestInfo { Period = code };
            if (code > 200)
            {
                // Above 200, only table keys 201 to 228 decode; for example, 216 gives 12 months
                // full and 3 months visual, while 229 throws.
                if (!RetestInfoByCode.TryGetValue(code, out info))
                    throw new NotImplementedException("Megger test frequency code out of range.");
            }
            return info;
        }

        public static int ToCode(int? period, RetestPeriodUnitEnum? periodUnit, int? visualPeriod, RetestPeriodUnitEnum? visualPeriodUnit)
        {
            // Compared on the raw inputs, before the weeks conversion: a visual check with the
            // same value and unit as the full retest needs no separate code, and two nulls also
            // count as equal.
            var visualIsFull = visualPeriod == period && visualPeriodUnit == periodUnit;
            if (!period.HasValue) period = 0;
            else switch (periodUnit)
                {
                    case null:
                    case RetestPeriodUnitEnum.NONE:
                        period = 0;
                        break;
                    case RetestPeriodUnitEnum.MONTHS:
                        break;
                    case RetestPeriodUnitEnum.WEEKS:
                        // Weeks become whole months through days: 13 weeks is 91 / 30.4375 = 2.99,
                        // which rounds to 3; 52 weeks gives 11.96, which rounds to 12; 2 weeks
                        // gives 0.46, which rounds to 0.
                        period = (int)Math.Round(period.Value * 7.0 / 30.4375);
                        break;
                    default:
                        throw new NotImplementedException();
                }

            // A missing, zero or unitless visual period, or one equal to the full retest, means
            // the plain month count is the code.
            if (
                (!visualPeriod.HasValue || visualPeriod == 0 ||
                  (visualPeriodUnit == null || visualPeriodUnit == RetestPeriodUnitEnum.NONE) ||
                  visualIsFull)
            )
            {
                // Plain codes written here are limited to 0 to 199.
                if (period > 199) throw new ArgumentOutOfRangeException("Cannot encode a retest period of greater than 199 months in a Megger .db file.");
                return period.Value;
            }

            // Matches the converted full period against the unconverted visual period and unit;
            // for example, 12 months with a 1-week visual check gives 205. Each triple in the
            // table is distinct, so at most one entry can match.
            var code = RetestInfoByCode.Where(i =>
                i.Value.Period == period &&
                i.Value.VisualPeriod == visualPeriod &&
                i.Value.VisualPeriodUnit == visualPeriodUnit
            ).SingleOrDefault().Key;
            // When nothing matches, the default pair is left, whose Key is 0, and no table entry
            // uses 0.
            if (code == 0)
                throw new UnencodableRetestPeriodException(
                    $"Cannot encode this retest frequency in a Megger .db file. Full retest: {period} {periodUnit}, visual retest: {visualPeriod} {visualPeriodUnit}"
                );
            return code;
        }

        public override string ToString()
            => $"Full: {Period} {PeriodUnit}, Visual: {VisualPeriod} {VisualPeriodUnit}";

        /// <summary>
        /// Fixed code table with full periods in months and visual periods in weeks or months; only
        /// these combinations can be encoded.
        /// </summary>
        private static readonly IReadOnlyDictionary<int, RetestInfo> RetestInfoByCode = new Dictionary<int, RetestInfo>
        {
            { 201, new RetestInfo { Period = 1, VisualPeriod = 1, VisualPeriodUnit = RetestPeriodUnitEnum.WEEKS } },
            { 202, new RetestInfo { Period = 3, VisualPeriod = 1, VisualPeriodUnit = RetestPeriodUnitEnum.WEEKS  } },
            { 203, new RetestInfo { Period = 4, VisualPeriod = 1, VisualPeriodUnit = RetestPeriodUnitEnum.WEEKS  } },
            { 204, new RetestInfo { Period = 6, VisualPeriod = 1, VisualPeriodUnit = RetestPeriodUnitEnum.WEEKS  } },
            { 205, new RetestInfo { Period = 12, VisualPeriod = 1, VisualPeriodUnit = RetestPeriodUnitEnum.WEEKS } },
            { 206, new RetestInfo { Period = 24, VisualPeriod = 1, VisualPeriodUnit = RetestPeriodUnitEnum.WEEKS } },
            { 207, new RetestInfo { Period = 48, VisualPeriod = 1, VisualPeriodUnit = RetestPeriodUnitEnum.WEEKS } },
            { 208, new RetestInfo { Period = 3, VisualPeriod = 1, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS  } },
            { 209, new RetestInfo { Period = 4, VisualPeriod = 1, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS  } },
            { 210, new RetestInfo { Period = 6, VisualPeriod = 1, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS  } },
            { 211, new RetestInfo { Period = 12, VisualPeriod = 1, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS } },
            { 212, new RetestInfo { Period = 24, VisualPeriod = 1, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS } },
            { 213, new RetestInfo { Period = 48, VisualPeriod = 1, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS } },
            { 214, new RetestInfo { Period = 4, VisualPeriod = 3, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS } },
            { 215, new RetestInfo { Period = 6, VisualPeriod = 3, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS } },
            { 216, new RetestInfo { Period = 12, VisualPeriod = 3, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS } },
            { 217, new RetestInfo { Period = 24, VisualPeriod = 3, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS } },
            { 218, new RetestInfo { Period = 48, VisualPeriod = 3, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS } },
            { 219, new RetestInfo { Period = 6, VisualPeriod = 4, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS } },
            { 220, new RetestInfo { Period = 12, VisualPeriod = 4, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS } },
            { 221, new RetestInfo { Period = 24, VisualPeriod = 4, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS } },
            { 222, new RetestInfo { Period = 48, VisualPeriod = 4, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS } },
            { 223, new RetestInfo { Period = 12, VisualPeriod = 6, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS } },
            { 224, new RetestInfo { Period = 24, VisualPeriod = 6, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS } },
            { 225, new RetestInfo { Period = 48, VisualPeriod = 6, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS } },
            { 226, new RetestInfo { Period = 24, VisualPeriod = 12, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS } },
            { 227, new RetestInfo { Period = 48, VisualPeriod = 12, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS } },
            { 228, new RetestInfo { Period = 48, VisualPeriod = 24, VisualPeriodUnit = RetestPeriodUnitEnum.MONTHS } }
        };
    }

    /// <summary>
    /// Thrown by ToCode when a separate visual check period has no matching table code.
    /// </summary>
    public class UnencodableRetestPeriodException : Exception
    {
        public UnencodableRetestPeriodException(string message, Exception innerException = null)
            :base(message, innerException) { }
    }
}
