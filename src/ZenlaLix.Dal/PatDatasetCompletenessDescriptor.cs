/*
 * Describes how much of a PatDataset is present: which tests, whether test results and whether
 * images are included; Full builds a new all-included instance on every read.
 */
using System.Linq;

namespace ZenlaLix.Dal
{
    public class PatDatasetCompletenessDescriptor
    {
        public IncludesTestsEnum IncludesTests { get; set; }

        public bool IncludesImages { get; set; }

        public bool IncludesTestResults { get; set; }

        public static PatDatasetCompletenessDescriptor Full
        {
            get
            {
                return new PatDatasetCompletenessDescriptor { IncludesTests = IncludesTestsEnum.All, IncludesTestResults = true, IncludesImages = true };
            }
        }

        public override string ToString()
        {
            // IncludesImages is left out of this text.
            return $"Tests: {IncludesTests}, Includes test results: {IncludesTestResults}";
        }
    }
}
