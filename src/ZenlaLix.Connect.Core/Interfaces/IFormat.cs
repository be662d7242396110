using System;
using System.IO;
using ZenlaLix.Dal;

namespace ZenlaLix.Connect.Core.Interfaces
{
	/// <summary>
	/// Parses a tester's data into a <see cref="PatDataset" />. The fingerprint names the format and its settings,
	/// so that <see cref="DevicesAndFormatsManager.GetFormatFromFingerprint" /> can make the same format again.
	/// </summary>
	public interface IFormat
	{
		string Fingerprint { get; }

		/// <summary>
		/// Must accept any string that Fingerprint returns and restore the same settings, so the
		/// two must change together.
		/// </summary>
		void ConfigureFromFingerprint(string fingerprint);

		PatDataset ParseStream(Stream stream, EventHandler<StreamParseProgressEventArgs> streamParseProgressEvent = null);
	}

	/// <summary>
	/// A format that a tester writes to a file.
	/// </summary>
	public interface IFileFormat : IFormat
	{
		string FileExtension { get; }
	}

	/// <summary>
	/// A format that can be written back, to be loaded into the tester.
	/// </summary>
	public interface IWritableFormat
	{
		/// <summary>
		/// How complete a dataset must be before Write is called.
		/// </summary>
		PatDatasetCompletenessDescriptor DatasetCompletenessRequiredForWrite { get; }

		/// <returns>The path of the file written.</returns>
		string Write(PatDataset dataSet, string directory, string fileNameBase);
	}
}
