// Stand-in for SQL Server Compact's SqlCeException, carrying its native error number.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeException : DbException
    {
        public SqlCeException(string message, int nativeError, Exception innerException = null)
            : base(message, innerException)
        {
            NativeError = nativeError;
        }

        public int NativeError { get; private set; }
    }
}
