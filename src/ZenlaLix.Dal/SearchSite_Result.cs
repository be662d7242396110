/*
 * Declares a class with no members at all.
 */
using System;

namespace ZenlaLix.Dal
{
    public class SearchSite_Result
    {
    }
}
