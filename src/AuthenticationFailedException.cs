/*
 * Exception thrown when no login route exists for the reported platform.
 */
using System;

namespace Fidelity.Authentication
{
    public class AuthenticationFailedException : Exception
    {
        public AuthenticationFailedException(string message) : base(message) { }
    }
}
