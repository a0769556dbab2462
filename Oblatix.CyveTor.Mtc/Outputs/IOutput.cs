namespace Oblatix.CyveTor.Mtc.Outputs
{
    /// <summary>
    /// Output sink for commands; WriteLine takes a composite format with arguments, or plain text
    /// without them.
    /// </summary>
    public interface IOutput
    {
        void WriteLine(string format, params object[] args);

        /// <summary>
        /// Output between StartBuffer and FlushBuffer is held and written together.
        /// </summary>
        void StartBuffer();

        void FlushBuffer();

        void SetConsoleMode(bool consoleMode);
    }
}
