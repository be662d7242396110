using ZenlaLix.Dal;

namespace ZenlaLix.Connect.Core.Formats
{
    /// <summary>
    /// Reads one test result from a group of cells that starts at the given row and column.
    /// </summary>
    internal delegate TestResult TestResultGroupParser(object[,] cells, int rowNum, int colNum);
}
