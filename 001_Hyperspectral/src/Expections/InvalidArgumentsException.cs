/*
 * Another message-only Exception subclass, so callers can catch these failures apart from a plain
 * Exception.
 */
using System;

namespace Hyperspectral.Expections
{
    public class InvalidArgumentsException : Exception
    {
        public InvalidArgumentsException(string message) : base(message)
        {
        }
    }
}
