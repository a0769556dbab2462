namespace Oblatix.CyveTor.Common.Messaging
{
    /// <summary>
    /// What the other side tells of an exception that ended a request.
    /// </summary>
    public class ExceptionInfo
    {
        public string Message { get; set; }
    }
}
