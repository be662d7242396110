/*
 * Holds one test's date, an optional interval with its unit, the user, and the list of TestResult
 * entries from the ZenlaLix.Dal namespace.
 */
using System;
using System.Collections.Generic;
using ZenlaLix.Dal;

namespace ZenlaLix.Connect.Core.Formats.Megger
{
	class TestInfo
	{
		public DateTime Date { get; set; }
		public int? Interval { get; set; }
		public string IntervalUnit { get; set; }
		public string User { get; set; }

		public List<TestResult> TestResults { get; set; }
	}
}
