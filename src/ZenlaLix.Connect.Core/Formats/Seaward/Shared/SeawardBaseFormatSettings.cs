using System.Linq;
using Newtonsoft.Json;

namespace ZenlaLix.Connect.Core.Formats.Seaward.Shared
{
	/// <summary>
	/// Options of the Seaward formats. <see cref="Descriptor" /> holds them all, so that a format's fingerprint can make it again.
	/// </summary>
	public class SeawardBaseFormatSettings
	{
		public bool MergeLeakageClassIAndIITests { get; private set; }

		public bool VisualCoverGuardsImpliesCordAndPlug { get; private set; }

		public SeawardCommentMappingSettings CommentMappingSettings { get; private set; }

		public SeawardBaseFormatSettings(bool mergeLeakageClassIAndIITests, bool visualCoverGuardsImpliesCordAndPlug, SeawardCommentMappingSettings commentMappingSettings = null)
		{
			MergeLeakageClassIAndIITests = mergeLeakageClassIAndIITests;
			VisualCoverGuardsImpliesCordAndPlug = visualCoverGuardsImpliesCordAndPlug;
			// Never null after construction, which ParseCommentFields depends on.
			CommentMappingSettings = commentMappingSettings ?? new SeawardCommentMappingSettings();
		}

		/// <summary>
		/// Positional JSON array of [merge, coverGuards, mapping]. ConfigureFromDescriptor reads it
		/// back by these indexes, so the order must not change.
		/// </summary>
		public string Descriptor => JsonConvert.SerializeObject(new object[] { MergeLeakageClassIAndIITests, VisualCoverGuardsImpliesCordAndPlug, CommentMappingSettings });

		public void ConfigureFromDescriptor(string descriptor)
		{
			// Input needs at least three elements, with the first two convertible to bool;
			// otherwise it throws.
			var values = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JArray>(descriptor);
			MergeLeakageClassIAndIITests = (bool)values[0];
			VisualCoverGuardsImpliesCordAndPlug = (bool)values[1];
			CommentMappingSettings = values[2].ToObject<SeawardCommentMappingSettings>();
		}
	}

	/// <summary>
	/// Which of a Seaward record's four comment fields hold which asset and test details.
	/// </summary>
	public class SeawardCommentMappingSettings
	{
		public int? DescriptionFromCommentFieldIndex { get; set; }
		public int? MakeFromCommentFieldIndex { get; set; }
		public int? ModelFromCommentFieldIndex { get; set; }
		public int? SerialFromCommentFieldIndex { get; set; }
		public int? PersonFromCommentFieldIndex { get; set; }
		public int? RepairFromCommentFieldIndex { get; set; }
		/// <summary>
		/// By default all four comment slots go into the notes, in slot order.
		/// </summary>
		public int[] NotesFromCommentFieldIndexes { get; set; } = { 0, 1, 2, 3 };

		public SeawardCommentMappingSettings()
		{
		}

		/// <summary>
		/// Maps the comment types of the tester to fields. The random and visual inspection comments go into the notes.
		/// </summary>
		public SeawardCommentMappingSettings(int? applianceMakeComment, int? applianceModelComment, int? applianceSerialNumberComment,
			int? applianceTypeComment, int? randomComment, int? randomFixedComment, int? visualInspectionComment)
		{
			MakeFromCommentFieldIndex = applianceMakeComment;
			ModelFromCommentFieldIndex = applianceModelComment;
			SerialFromCommentFieldIndex = applianceSerialNumberComment;
			DescriptionFromCommentFieldIndex = applianceTypeComment;
			// Missing slots are dropped and repeats removed, keeping first-seen order, e.g. (2, 2,
			// 3) gives {2, 3}. Person and Repair are not mapped by this constructor.
			NotesFromCommentFieldIndexes = new[] { randomComment, randomFixedComment, visualInspectionComment }
				.Where(i => i.HasValue).Select(i => i.Value).Distinct().ToArray();
		}
	}
}
