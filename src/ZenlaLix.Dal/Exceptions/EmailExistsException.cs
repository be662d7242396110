/*
 * Carries no message, inner exception or data, so code that catches it can only tell it apart by
 * its type.
 */
using System;

namespace ZenlaLix.Dal.Exceptions
{
    public class EmailExistsException: Exception
    {
        public EmailExistsException() : base() { }
    }
}
