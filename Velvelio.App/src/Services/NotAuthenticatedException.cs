/*
 * Exception signalling that the caller is not authenticated, always carrying the fixed message
 * "Not authenticated".
 */
using System;

namespace Velvelio.App.Services
{
    public class NotAuthenticatedException : Exception
    {
        public NotAuthenticatedException() : base("Not authenticated")
        {
        }
    }
}
