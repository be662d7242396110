/*
 * Base class for devices. Subclasses must supply Id, Manufacturer, Desc and Formats. Everything
 * else has a default that subclasses can override: no communications interface, Windows platform,
 * no on-device send step, no upload format, not a variant and no company restriction. GetFormat
 * returns null unless overridden.
 */
using ZenlaLix.Connect.Core.Models;
using System.Collections.Generic;

namespace ZenlaLix.Connect.Core.Interfaces
{
	public abstract class BaseDevice : IDevice
	{
		#region Properties
		public abstract string Id { get; }
		public abstract string Manufacturer { get; }
		public abstract string Desc { get; }
		public virtual CommunicationsInterface CommunicationsInterface
		{
			get { return CommunicationsInterface.NONE; }
		}
		public abstract IEnumerable<IFormat> Formats { get;  }
		public virtual IWritableFormat UploadFormat { get { return null; } }
		public virtual Platform Platform
		{
			get { return Platform.WINDOWS; }
		}
		public virtual SendOnDeviceStep SendOnDeviceStep
		{
			get { return SendOnDeviceStep.NotRequired; }
		}
		public virtual bool IsVariant { get => false; }
		/// <summary>
		/// With no override this stays null, so ShowForCustomer shows the device to every customer.
		/// </summary>
		public virtual string ForSpecificCompanyName { get; }
		#endregion

		#region Methods
		public virtual IFormat GetFormat(System.IO.Stream stream) => null;
		#endregion
	}
}
