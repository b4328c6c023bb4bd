/*
 * Database exception with only a message, thrown by SQL value conversion.
 */
using System.Data.Common;

namespace RalleTra.Utils.DB
{
    public class KCDbException : DbException
    {
        public KCDbException(string msg) : base(msg) {}
    }
}
