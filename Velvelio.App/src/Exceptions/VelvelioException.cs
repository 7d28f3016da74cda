/*
 * An exception type with an optional inner cause, whose text for users defaults to its message.
 */
using System;

namespace Velvelio.App.Exceptions
{
    public class VelvelioException : Exception
    {
        public VelvelioException(string message) : base(message) { }
        public VelvelioException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Virtual so that subclasses can replace the text shown to users.
        /// </summary>
        public virtual string GetUserFriendlyMessage()
        {
            return this.Message;
        }
    }
}
