/*
 * Declares a serializable Exception subclass with no state of its own, whose constructors hand any
 * message and inner exception straight to the base Exception.
 */
using System;
using System.Runtime.Serialization;

namespace ClientPlugins.Timelines.CyveTorSqLiteDatabase
{
    [Serializable]
    public class InvalidDatabaseVersionException : Exception
    {
        public InvalidDatabaseVersionException()
        {
        }

        public InvalidDatabaseVersionException(string message) : base(message)
        {
        }

        public InvalidDatabaseVersionException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Lets formatters rebuild an instance from serialized data, with the base class restoring
        /// its message and inner exception.
        /// </summary>
        protected InvalidDatabaseVersionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
