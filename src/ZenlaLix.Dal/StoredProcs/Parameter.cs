/*
 * Name-value pair from which stored procedure calls build their SqlParameter arrays.
 */
using System.Data.SqlClient;
using System.Linq;

namespace ZenlaLix.Dal.StoredProcs
{
	public class Parameter
	{
		public Parameter(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; set; }
		public object Value { get; set; }


		public override string ToString()
		{
			return string.Format("Param {0}: {1}", Name, Value);
		}

		public static SqlParameter[] GetSqlParams(params Parameter[] parameters)
		{
			// Null values become DBNull.Value, since ADO.NET treats a parameter whose Value is
			// null as not supplied.
			return parameters.Select(i => new SqlParameter(i.Name, i.Value ?? System.DBNull.Value)).ToArray();
		}
	}
}
