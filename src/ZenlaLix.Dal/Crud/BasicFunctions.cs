/*
 * Generic read helpers: each call opens its own ZenlaLixEntities, loads every row of T or the one
 * row matching a key, then disposes it.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace ZenlaLix.Dal.Crud
{
	public class BasicFunctions
	{
		public IList<T> GetAll<T>() where T : class
		{
			using (var db = new ZenlaLixEntities())
			{
				return db.Set<T>().ToList();
			}
		}

		public T Get<T>(object id) where T : class
		{
			using (var db = new ZenlaLixEntities())
			{
				return db.Set<T>().Find(id);
			}
		}

	}
}
