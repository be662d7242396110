using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ZenlaLix.Connect.Core.Models;

namespace ZenlaLix.Connect.Core.Interfaces
{
	public interface IDevice
	{
		string Id { get; }
		string Manufacturer { get; }
		string Desc { get; }
		/// <summary>
		/// A flags value, so a device can list several interfaces. SERIAL is RS232 and USB
		/// together.
		/// </summary>
		CommunicationsInterface CommunicationsInterface { get; }
		IEnumerable<IFormat> Formats { get; }
		IWritableFormat UploadFormat { get; }
		/// <summary>
		/// Flags: one device can support several platforms.
		/// </summary>
		Platform Platform { get; }
		/// <summary>
		/// Tells whether the user must start the send on the tester before or after the port opens,
		/// or not at all.
		/// </summary>
		SendOnDeviceStep SendOnDeviceStep { get; }
		bool IsVariant { get; }
		string ForSpecificCompanyName { get; }

		IFormat GetFormat(Stream stream);
	}

	/// <summary>
	/// A tester that sends its records over a serial port.
	/// </summary>
	public interface ISerialDevice : IDevice
	{
		int BaudRate { get; }
		int Parity { get; }
		int ReadTimeout { get; }
		int WriteTimeout { get; }
		bool DtrEnable { get; }

		/// <summary>
		/// Reads the tester's download from <paramref name="inputStream" />, writing to <paramref name="outputStream" /> what the tester must be sent.
		/// </summary>
		MemoryStream ReadStream(Stream inputStream, Stream outputStream, CancellationToken cancellationToken = default, EventHandler<StreamReadProgressEventArgs> streamReadProgressEvent = null);
	}
}
