/*
 * Code-based Entity Framework configuration that registers SqlMonitorInterceptor, so commands run
 * by EF contexts are timed and error-logged.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure.Interception;
using ZenlaLix.Dal.Infrastructure;

namespace ZenlaLix.Dal
{
    public class MyConfiguration : DbConfiguration
    {
        public MyConfiguration()
        {
            this.AddInterceptor(new SqlMonitorInterceptor());
        }
    }
}
