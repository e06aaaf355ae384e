/*
 * An Exception subclass that only passes its message to the base.
 */
using System;

namespace Hyperspectral.Expections
{
    public class DataTypeExpection : Exception
    {
        public DataTypeExpection(string message) : base(message)
        {
        }
    }
}
