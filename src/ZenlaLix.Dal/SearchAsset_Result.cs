/*
 * An empty class that declares no members and holds no data.
 */
using System;

namespace ZenlaLix.Dal
{
    public class SearchAsset_Result
    {
    }
}
