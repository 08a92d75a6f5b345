/*
 * Signals a firmware file that fails a size, length, checksum or signature check; the three
 * constructors follow the usual Exception pattern.
 */
using System;

namespace Firmware
{
    public class InvalidFlashFileException : Exception
    {
        public InvalidFlashFileException()
            : base()
        {
        }
        public InvalidFlashFileException(String message)
            : base(message)
        {
        }
        public InvalidFlashFileException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
