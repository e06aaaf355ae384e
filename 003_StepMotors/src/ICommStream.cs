/*
 * Abstracts a disposable byte stream with a read timeout, a count of available bytes, and
 * offset-based reads and writes.
 */
using System;

namespace StepMotors
{
    public interface ICommStream : IDisposable
    {
        int Available { get; }

        int ReadTimeout { get; set; }

        void Write(byte[] buffer, int offset, int length);

        int Read(byte[] buffer, int offset, int length);
    }
}
