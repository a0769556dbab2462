using System;

namespace Oblatix.CyveTor.Common.Messaging
{
    /// <summary>
    /// The tracker failed to handle a request; ExceptionInfo tells why.
    /// </summary>
    public class MessageHandlerException : Exception
    {
        public MessageHandlerException(ExceptionInfo exceptionInfo) : base(exceptionInfo.Message)
        {
            ExceptionInfo = exceptionInfo;
        }

        public ExceptionInfo ExceptionInfo { get; }
    }
}
