using System;

namespace ZenlaLix.Connect.Core.Models
{
	[Flags]
	public enum CommunicationsInterface
	{
		NONE = 0,
		RS232 = 1,
		USB = 2,
		/// <summary>
		/// SERIAL is 3, so HasFlag(SERIAL) is true only when both RS232 and USB are set.
		/// </summary>
		SERIAL = RS232 | USB,
		BLUETOOTH = 4
	}

	[Flags]
	public enum Platform
	{
		/// <summary>
		/// No member is zero, so default(Platform) has no name.
		/// </summary>
		WINDOWS = 1,
		ANDROID = 2,
		IOS = 4
	}

	/// <summary>
	/// When the user must tell the tester to send its data: before the port is opened, after, or never.
	/// </summary>
	public enum SendOnDeviceStep
	{
		NotRequired,
		BeforeConnect,
		AfterConnect
	}

	public enum FullOrVisual
	{
		/// <summary>
		/// Zero, so it is the default value.
		/// </summary>
		Undefined,
		Full,
		Visual
	}
}

namespace ZenlaLix.Connect.Core.Models.Seaward
{
	/// <summary>
	/// The tester named in a Seaward header record.
	/// </summary>
	public class TesterInfo
	{
		public string InstrumentType { get; set; }
		public string InstrumentSerialNumber { get; set; }
	}
}
