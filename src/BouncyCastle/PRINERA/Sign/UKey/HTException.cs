/*
 * The exception that the USB key drivers throw when a key call fails; the message says why.
 */
using System;

namespace BouncyCastle.PRINERA.Sign.UKey
{
    public class HTException : Exception
    {
        public HTException(string message) : base(message)
        {
        }
    }
}
