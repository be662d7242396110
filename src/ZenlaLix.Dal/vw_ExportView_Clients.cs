/*
 * An empty class that declares no properties.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_ExportView_Clients
    {
    }
}
