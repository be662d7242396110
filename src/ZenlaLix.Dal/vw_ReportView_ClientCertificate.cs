/*
 * Declares a class that has no members at all.
 */
using System;

namespace ZenlaLix.Dal
{
    public class vw_ReportView_ClientCertificate
    {
    }
}
