/*
 * Reduces an int by a divisor with the remainder operator: 7.ModeN(3) gives 1, and a zero divisor
 * throws DivideByZeroException.
 */
namespace Alpha
{
    public static class AlgorithmHelper
    {
        public static int ModeN(this int m,int x)
        {
            m = m % x;
            if (m > x)
            {
                return m.ModeN(x);
            }
            return m;
        }
    }
}
