/*
 * Code tables that turn the numeric fields of a memory record into names and descriptions.
 * FieldStructure holds a value, a name and a description. UcTestType and UcMeasureType map
 * whole-byte codes, while FlagFieldStructure and UlResult treat the value as a bit index into a
 * result mask. Each table type hides the base GetValues with its own static method that builds a
 * new list on every call. Callers pick entries with Single, so each Value and each name prefix
 * used for lookup must stay unique within its table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenlaLix.Connect.Core.Formats.Sonel.Structures
{
    class FieldStructure
    {
        /// <summary>
        /// Means a whole code in UcTestType and UcMeasureType, and a bit position in the flag
        /// types.
        /// </summary>
        public int Value;
        public string Name;
        public string Description;

        /// <summary>
        /// Static methods are not virtual, so this body runs only when called through
        /// FieldStructure itself; each subclass declares its own GetValues with new, and the call
        /// site's type decides which one runs.
        /// </summary>
        public static List<FlagFieldStructure> GetValues()
        {
            throw new NotImplementedException("Do not call implementation in base class.");
        }

        public override string ToString()
        {
            // For example, the entry for value 1 prints as 1 VISUAL "Visual inspection".
            return $"{Value} {Name} \"{Description}\"";
        }
    }

    class FlagFieldStructure : FieldStructure
    {
        /// <summary>
        /// Value is the bit position: Value 0 gives 1, Value 3 gives 8, and Value 31 gives
        /// 2147483648, the top bit of a UInt32.
        /// </summary>
        public UInt32 Flag { get { return (UInt32)Math.Pow(2, Value); } }

        public static IEnumerable<T> MaskToList<T>(UInt64 mask, IList<T> values) where T : FlagFieldStructure
        {
            // Returns every entry whose bit is set, in table order. The 32-bit flag is widened to
            // 64 bits for the test, so mask bits 32 to 63 never match. For example, a mask of
            // 0x10000001 gives EYE_PASS and PASS.
            return values.Where(f => (f.Flag & mask) != 0).ToList();
        }
    }

    class UcTestType : FieldStructure
    {
        /// <summary>
        /// Values are matched against byte 9 of a record, and the description becomes the test
        /// name.
        /// </summary>
        public static new List<UcTestType> GetValues()
        {
            return new List<UcTestType>()
            {
                new UcTestType() { Value = 1, Name = "MANUAL", Description ="Manual"},
                new UcTestType() { Value = 2, Name = "CLI", Description ="Class I"},
                new UcTestType() { Value = 3, Name = "CLII", Description ="Class II"},
                new UcTestType() { Value = 4, Name = "IEC", Description ="IEC"},
                new UcTestType() { Value = 5, Name = "PRCD_10MA", Description ="PRCD 10mA"},
                new UcTestType() { Value = 6, Name = "PRCD_30MA", Description ="PRCD 30mA"},
            };
        }

    }

    class UcMeasureType : FieldStructure
    {
        /// <summary>
        /// Values are matched against byte 0 of each 20-byte measurement slot, where 0 marks an
        /// empty slot; the Name values are the case labels in ReadTestRecord.
        /// </summary>
        public static new List<UcMeasureType> GetValues()
        {
            return new List<UcMeasureType>()
            {
                new UcMeasureType() { Value = 0, Name = "NONE", Description = "None"},
                new UcMeasureType() { Value = 1, Name = "VISUAL", Description = "Visual inspection"},
                new UcMeasureType() { Value = 2, Name = "RPE_200MA", Description = "RPE 200mA"},
                new UcMeasureType() { Value = 3, Name = "RPE_10A", Description = "RPE 10A"},
                new UcMeasureType() { Value = 4, Name = "RISO_250V", Description = "RISO 250V"},
                new UcMeasureType() { Value = 5, Name = "RISO_500V", Description = "RISO 500V"},
                new UcMeasureType() { Value = 6, Name = "ISUB", Description = "ISUB"},
                new UcMeasureType() { Value = 7, Name = "IDELTA", Description = "IDelta"},
                new UcMeasureType() { Value = 8, Name = "IT", Description = "IT"},
                new UcMeasureType() { Value = 9, Name = "IPE", Description = "I PE - not implemented"},
                new UcMeasureType() { Value = 10, Name = "IEC", Description = "IEC - polarization test"},
                new UcMeasureType() { Value = 11, Name = "PRCD_10MA", Description = "PRCD 10mA"},
                new UcMeasureType() { Value = 12, Name = "PRCD_30MA", Description = "PRCD 30mA"},
                new UcMeasureType() { Value = 13, Name = "RLN_VISUAL", Description = "Visual inspection with R L-N. Not implemented."},
                new UcMeasureType() { Value = 14, Name = "POWER", Description = "Power - not implemented."}
            };
        }

    }

    class UlResult : FlagFieldStructure
    {
        /// <summary>
        /// "P" or "F" on pass and fail flags, "I" on the IEC wiring faults, and unset on flags that
        /// carry no verdict.
        /// </summary>
        public string ResultStatusId;
        /// <summary>
        /// Set only on the four IEC wiring fault entries.
        /// </summary>
        public string ResultDescription;

        /// <summary>
        /// Value is the bit index in the record's result mask, from 0 to 31. Each pass and fail
        /// pair sits on adjacent bits, and GetResult finds a pair by the name text before the
        /// underscore.
        /// </summary>
        public static new List<UlResult> GetValues()
        {
            return new List<UlResult>() {
            new UlResult() { Value = 0, Name = "EYE_PASS", Description = "Visual", ResultStatusId = "P"},
            new UlResult() { Value = 1, Name = "EYE_FAIL", Description = "Visual", ResultStatusId = "F"},
            new UlResult() { Value = 2, Name = "RPE_200MA_PASS", Description = "Rpe 200mA", ResultStatusId = "P"},
            new UlResult() { Value = 3, Name = "RPE_200MA_FAIL", Description = "Rpe 200mA", ResultStatusId = "F"},
            new UlResult() { Value = 4, Name = "RPE_10A_PASS", Description = "Rpe 10A", ResultStatusId = "P"},
            new UlResult() { Value = 5, Name = "RPE_10A_FAIL", Description = "Rpe 10A", ResultStatusId = "F"},
            new UlResult() { Value = 6, Name = "RISO_250V_PASS", Description = "RISO 250V", ResultStatusId = "P"},
            new UlResult() { Value = 7, Name = "RISO_250V_FAIL", Description = "RISO 250V", ResultStatusId = "F"},
            new UlResult() { Value = 8, Name = "RISO_500V_PASS", Description = "RISO 500V", ResultStatusId = "P"},
            new UlResult() { Value = 9, Name = "RISO_500V_FAIL", Description = "RISO 500V", ResultStatusId = "F"},
            new UlResult() { Value = 10, Name = "ISUB_PASS", Description = "I SUB", ResultStatusId = "P"},
            new UlResult() { Value = 11, Name = "ISUB_FAIL", Description = "I SUB", ResultStatusId = "F"},
            new UlResult() { Value = 12, Name = "IPE_PASS", Description = "IPE", ResultStatusId = "P"},
            new UlResult() { Value = 13, Name = "IPE_FAIL", Description = "IPE", ResultStatusId = "F"},
            new UlResult() { Value = 14, Name = "IT_PASS", Description = "IT", ResultStatusId = "P"},
            new UlResult() { Value = 15, Name = "IT_FAIL", Description = "IT", ResultStatusId = "F"},
            new UlResult() { Value = 16, Name = "IDELTA_PASS", Description = "IDelta", ResultStatusId = "P"},
            new UlResult() { Value = 17, Name = "IDELTA_FAIL", Description = "IDelta", ResultStatusId = "F"},
            new UlResult() { Value = 18, Name = "IEC_PASS", Description = "IEC(Polarization test)", ResultStatusId = "P"},
            new UlResult() { Value = 19, Name = "IEC_FAIL", Description = "IEC(Polarization test)", ResultStatusId = "F"},
            new UlResult() { Value = 20, Name = "IEC_LN_INV", Description = "IEC(Polarization test)", ResultStatusId = "I", ResultDescription="Swapped L and N"},
            new UlResult() { Value = 21, Name = "IEC_CONT_N", Description = "IEC(Polarization test)", ResultStatusId = "I", ResultDescription="Lack of N continuity"},
            new UlResult() { Value = 22, Name = "IEC_CONT_L", Description = "IEC(Polarization test)", ResultStatusId = "I", ResultDescription="Lack of L continuity"},
            new UlResult() { Value = 23, Name = "IEC_CONT_LTON", Description = "IEC(Polarization test)", ResultStatusId = "I", ResultDescription="Shorted L and N"},
            new UlResult() { Value = 24, Name = "INPROGRESS", Description = "Measure in progress. Add to counter 1 to see actual measure."},
            new UlResult() { Value = 25, Name = "AUTOTEST", Description = "This was an autotest."},
            new UlResult() { Value = 26, Name = "PRCD_PASS", Description = "PRCD", ResultStatusId = "P"},
            new UlResult() { Value = 27, Name = "PRCD_FAIL", Description = "PRCD", ResultStatusId = "F"},
            new UlResult() { Value = 28, Name = "PASS", Description = "Test", ResultStatusId = "P"},
            new UlResult() { Value = 29, Name = "FAIL", Description = "Test", ResultStatusId = "F"},
            new UlResult() { Value = 30, Name = "LIMIT", Description = "Test result - limit"},
            new UlResult() { Value = 31, Name = "EMPTY", Description = "If value cell is free, if not cell busy"} };
        }


    }
}
