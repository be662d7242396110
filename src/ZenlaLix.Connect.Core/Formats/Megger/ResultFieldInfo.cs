/*
 * Describes one result field; ToString joins ordinal, name, subtype in parentheses and description
 * in brackets.
 */
namespace ZenlaLix.Connect.Core.Formats.Megger
{
	class ResultFieldInfo
	{
		public int Ordinal;
		public string Name;
		public string SubType;
		public string Description;

		public override string ToString() => $"{Ordinal} {Name} ({SubType}) [{Description}]";
	}
}
