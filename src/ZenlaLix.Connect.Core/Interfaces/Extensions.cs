/*
 * Shows a device when it names no company, or when its company name matches the given name,
 * ignoring case.
 */
namespace ZenlaLix.Connect.Core.Interfaces
{
	public static class Extensions
	{
		public static bool ShowForCustomer(this IDevice device, string name) =>
			device.ForSpecificCompanyName == null ||
			string.Compare(device.ForSpecificCompanyName, name, true) == 0;
	}
}
