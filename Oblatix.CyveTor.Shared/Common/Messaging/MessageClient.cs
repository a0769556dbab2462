using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Common.Messaging
{
    /// <summary>
    /// Sends requests to the instance's running tracker over its named pipe, one JSON line each
    /// way (see MessageLine).
    /// </summary>
    public class MessageClient
    {
        private readonly string _pipeName;
        private NamedPipeClientStream _pipe;
        private StreamReader _reader;
        private StreamWriter _writer;

        public MessageClient(ApplicationSettings applicationSettings)
        {
            _pipeName = MessageLine.GetPipeName(applicationSettings.InstanceName);
        }

        public bool IsConnected
        {
            get { return _pipe != null && _pipe.IsConnected; }
        }

        /// <summary>
        /// Throws TimeoutException when no tracker answers in time.
        /// </summary>
        public async Task ConnectAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                await pipe.ConnectAsync((int)timeout.TotalMilliseconds, cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                pipe.Dispose();
                throw;
            }
            _pipe = pipe;
            _reader = new StreamReader(pipe);
            _writer = new StreamWriter(pipe) { AutoFlush = true };
        }

        public Task DisconnectAsync(CancellationToken cancellationToken)
        {
            _pipe?.Dispose();
            _pipe = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends the request and hands each response to <paramref name="handleResponse"/> until the
        /// end line, or until the handler returns false. An error line throws
        /// MessageHandlerException.
        /// </summary>
        public async Task EnumerateAsync<TResponse>(object request, Func<TResponse, CancellationToken, Task<bool>> handleResponse, CancellationToken cancellationToken)
        {
            var requestLine = new MessageLine { Request = request.GetType().Name, Body = JToken.FromObject(request) };
            await _writer.WriteLineAsync(JsonConvert.SerializeObject(requestLine)).ConfigureAwait(false);

            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var text = await _reader.ReadLineAsync().ConfigureAwait(false);
                if (text == null)
                    throw new IOException("The connection was closed before the request ended.");

                var line = JsonConvert.DeserializeObject<MessageLine>(text);
                if (line.Error != null)
                    throw new MessageHandlerException(line.Error);
                if (line.End)
                    return;
                if (!await handleResponse(line.Body.ToObject<TResponse>(), cancellationToken).ConfigureAwait(false))
                    return;
            }
        }
    }
}
