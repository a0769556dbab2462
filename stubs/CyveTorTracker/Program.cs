// Stand-in for the CyveTor Tracker, the host program that mtc's export talks to. It is not the
// tracker: it only listens where MessageClient connects and answers ExportActivityRequest from
// CyveTorCore.db. Start: mono CyveTorTracker.exe [/datadir:<folder>] [/instance:<name>]
using System;
using System.IO;
using System.IO.Pipes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.Export.Messaging;
using Oblatix.CyveTor.Common.Messaging;

namespace CyveTorTracker
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var applicationSettings = new ApplicationSettings(new StartupArguments(args, null), new CyveTorSettings(), SettingsFileRepositoryFactory.Create);
            var exporter = new ActivityExporter(applicationSettings);
            var pipeName = MessageLine.GetPipeName(applicationSettings.InstanceName);

            while (true)
            {
                using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1))
                {
                    Console.WriteLine("Listening on pipe {0}", pipeName);
                    pipe.WaitForConnection();
                    var reader = new StreamReader(pipe);
                    var writer = new StreamWriter(pipe) { AutoFlush = true };
                    string text;
                    while ((text = reader.ReadLine()) != null)
                    {
                        Serve(JsonConvert.DeserializeObject<MessageLine>(text), exporter, line => writer.WriteLine(JsonConvert.SerializeObject(line)));
                    }
                }
            }
        }

        private static void Serve(MessageLine request, ActivityExporter exporter, Action<MessageLine> send)
        {
            try
            {
                if (request.Request != nameof(ExportActivityRequest))
                    throw new NotSupportedException(string.Format("Request '{0}' is not supported.", request.Request));

                exporter.Export(request.Body.ToObject<ExportActivityRequest>(),
                    (current, maximum) => send(new MessageLine { Body = JToken.FromObject(new ExportActivityProgressResponse(current, maximum)) }));
                send(new MessageLine { End = true });
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                send(new MessageLine { Error = new ExceptionInfo { Message = e.Message } });
            }
        }
    }
}
