/*
 * Factory for ZenlaLixEntities that stamps each new context with the current user id and
 * description held on the factory, so callers can share one IDb and get contexts tagged with the
 * same user.
 */
using System.Diagnostics;
using System.Reflection;

namespace ZenlaLix.Dal.Infrastructure
{
	public interface IDb
	{
		int? CurrentUserId { get; set; }
		string CurrentUserDescription { get; set; }
		ZenlaLixEntities Get();
	}

	public class Db : IDb
	{

		public Db(string CurrentUserDescription = null, int? CurrentUserId = null)
		{
			this.CurrentUserDescription = CurrentUserDescription;
			this.CurrentUserId = CurrentUserId;
		}

		public ZenlaLixEntities Get()
		{
			#region Test Code

			string MethodName(MethodBase mb)
			{
				return mb?.DeclaringType?.FullName + "." + mb.Name;
			}

			// Frame 1 is the method that called Get; its full name goes to the trace listeners on
			// every call.
			var stackTrace = new StackTrace();
			var caller = stackTrace.GetFrame(1)?.GetMethod();
			Trace.WriteLine("Db.Get() - " + MethodName(caller));

			#endregion

			// A new context is returned on every call; the caller owns it and must dispose it.
			return new ZenlaLixEntities
			{
				CurrentUserId = CurrentUserId,
				CurrentUserDescription = CurrentUserDescription
			};
		}

		public int? CurrentUserId { get; set; }
		public string CurrentUserDescription { get; set; }

	}
}
