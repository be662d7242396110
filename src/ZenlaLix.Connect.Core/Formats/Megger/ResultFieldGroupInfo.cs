/*
 * Describes a named group of result fields, optionally numbered by a counter and flagged as either
 * a group or a single field.
 */
using System;
using System.Collections.Generic;

namespace ZenlaLix.Connect.Core.Formats.Megger
{
	class ResultFieldGroupInfo
	{
		public string Name;
		public string Description;
		public int? Counter;
		public bool IsResultGroup;

		public IList<ResultFieldInfo> Fields;

		/// <summary>
		/// Gives "A[2]: Group of 3." or "A: Single."; Fields must be non-null whenever
		/// IsResultGroup is true, since its Count is read.
		/// </summary>
		public override string ToString() => Name + (Counter == null ? "" : $"[{Counter}]") + ": " + (IsResultGroup ? $"Group of {Fields.Count}." : "Single.");
	}
}
