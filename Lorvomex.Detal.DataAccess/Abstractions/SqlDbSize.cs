/*
 * Size with an optional precision for a SQL type; the one-argument constructor leaves Precision
 * null, and default(SqlDbSize) gives Size 0 with Precision null.
 */
namespace Lorvomex.Detal.DataAccess.Abstractions
{
    public struct SqlDbSize
    {
        readonly int size;
        readonly int? precision;

        public SqlDbSize(int size, int precision)
        {
            this.size = size;
            this.precision = precision;
        }

        public SqlDbSize(int size)
        {
            this.size = size;
            this.precision = null;
        }

        public readonly int Size => size;
        public readonly int? Precision => precision;
    }
}
