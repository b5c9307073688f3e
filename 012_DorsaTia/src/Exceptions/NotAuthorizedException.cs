/*
 * Parameterless exception; the thrown type alone carries the failure.
 */
using System;

namespace DorsaTia.Exceptions
{
    public class NotAuthorizedException : Exception
    {
        public NotAuthorizedException()
        {
        }
    }
}
