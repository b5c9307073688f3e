/*
 * Exception that carries only a message and the exception that caused it.
 */
using System;

namespace DorsaTia.Exceptions
{
    public class LocalDbUnavailableException : Exception
    {
        public LocalDbUnavailableException(String message, Exception inner) : base(message, inner)
        {
        }
    }
}
