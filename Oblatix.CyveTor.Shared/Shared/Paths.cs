using System;

namespace Oblatix.CyveTor.Shared
{
    public static class Paths
    {
        /// <summary>
        /// The folder of the running program.
        /// </summary>
        public static string ApplicationDir
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }
}
