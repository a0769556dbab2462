using System;
using System.Diagnostics;

namespace Oblatix.CyveTor.Shared.Profiling
{
    /// <summary>
    /// Times a task from Task until the result is disposed and traces its name and duration.
    /// </summary>
    public static class Profiler
    {
        public static IDisposable Task(string name, string connectionString = null)
        {
            return new ProfilerTask(name);
        }

        private sealed class ProfilerTask : IDisposable
        {
            private readonly string _name;
            private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

            public ProfilerTask(string name)
            {
                _name = name;
            }

            public void Dispose()
            {
                Trace.WriteLine(string.Format("{0}: {1} ms", _name, _stopwatch.ElapsedMilliseconds));
            }
        }
    }
}
