/*
 * Computes a 32-bit hash of a string's characters and supplies bit masks. The hash feeds the
 * string twelve characters per round into three unsigned words a, b and c, four characters per
 * word, and scrambles them with mix after each round. The 0 to 11 characters left over and the
 * total length are then added and mixed once more, and c is returned. Null and empty strings both
 * return 0 without any mixing. GetMask is separate and returns an int with its lowest n bits set.
 */
namespace Alpha
{
    public static class HashHelper
    {
        /// <summary>
        /// Changes a, b and c in place through nine steps; each step subtracts two words from the
        /// third and XORs in a shifted copy of the last one subtracted. The callers read only c
        /// afterwards.
        /// </summary>
        private static void mix(ref uint a, ref uint b, ref uint c)
        {
            a = a - b; a = a - c; a = a ^ (c >> 13);
            b = b - c; b = b - a; b = b ^ (a << 8);
            c = c - a; c = c - b; c = c ^ (b >> 13);
            a = a - b; a = a - c; a = a ^ (c >> 12);
            b = b - c; b = b - a; b = b ^ (a << 16);
            c = c - a; c = c - b; c = c ^ (b >> 5);
            a = a - b; a = a - c; a = a ^ (c >> 3);
            b = b - c; b = b - a; b = b ^ (a << 10);
            c = c - a; c = c - b; c = c ^ (b >> 15);
        }

        public static int GetMask(int length)
        {
            // Lengths 1 to 32 are valid; any other length returns -1 before the table is read.
            if (length > 32 || length < 1)
                return -1;
            int[] mask_array = { 0x00000001, 0x00000003, 0x00000007, 0x0000000f,
                                 0x0000001f, 0x0000003f, 0x0000007f, 0x000000ff,
                                 0x000001ff, 0x000003ff, 0x000007ff, 0x00000fff,
                                 0x00001fff, 0x00003fff, 0x00007fff, 0x0000ffff,
                                 0x0001ffff, 0x0003ffff, 0x0007ffff, 0x000fffff,
                                 0x001fffff, 0x003fffff, 0x007fffff, 0x00ffffff,
                                 0x01ffffff, 0x03ffffff, 0x07ffffff, 0x0fffffff,
                                 0x1fffffff, 0x3fffffff, 0x7fffffff, unchecked((int)0xffffffff) };
            // Entry length-1 has the low length bits set, so 4 gives 0x0000000f; the 32-bit entry
            // needs unchecked because 0xffffffff exceeds int.MaxValue.
            return mask_array[length - 1];
        }

        /// <summary>
        /// A call written str.GetHashCode() binds to string's own instance method, which returns
        /// int, so this hash is reached as HashHelper.GetHashCode(str).
        /// </summary>
        public static uint GetHashCode(this string str)
        {
            if (str==null)
                return 0;
            if (str.Length == 0)
                return 0;
            // unchecked lets the uint additions and casts wrap modulo 2^32 instead of throwing
            // when the build turns on overflow checking.
            unchecked
            {
                int len, loop;
                uint a, b, c;

                len = str.Length;
                a = b = 0x9e3779b9;
                c = 0;
                loop = 0;

                while (len >= 12)
                {
                    // Chars are shifted by 0, 8, 16 and 24 bits, with the lowest index in the
                    // lowest position; a char is 16 bits wide, so neighbouring chars overlap and
                    // their bits are summed with carries.
                    a += (uint)(str[loop + 0] + (str[loop + 1] << 8) + (str[loop + 2] << 16) + (str[loop + 3] << 24));
                    b += (uint)(str[loop + 4] + (str[loop + 5] << 8) + (str[loop + 6] << 16) + (str[loop + 7] << 24));
                    c += (uint)(str[loop + 8] + (str[loop + 9] << 8) + (str[loop + 10] << 16) + (str[loop + 11] << 24));
                    mix(ref a, ref b, ref c);
                    loop += 12;
                    len -= 12;
                }
                
                // The total length goes into c's low bits, which is why leftover chars enter c
                // only from shift 8 upward; a 14-char string adds 14 here.
                c += (uint)str.Length;

                // len is now 0 to 11, and each case adds exactly the leftover chars from loop
                // onward. For example, 14 chars leave len 2, which adds chars 12 and 13 to a;
                // lengths 12, 24 and so on match no case.
                switch (len)
                {
                    case 11:
                        c += (uint)str[loop+10] << 24;
                        c += (uint)str[loop+9] << 16;
                        c += (uint)str[loop+8] << 8;
                        b += (uint)str[loop+7] << 24;
                        b += (uint)str[loop+6] << 16;
                        b += (uint)str[loop+5] << 8;
                        b += str[loop+4];
                        a += (uint)str[loop+3] << 24;
                        a += (uint)str[loop+2] << 16;
                        a += (uint)str[loop+1] << 8;
                        a += str[loop+0];
                        break;
                    case 10:
                        c += (uint)str[loop+9] << 16;
                        c += (uint)str[loop+8] << 8;
                        b += (uint)str[loop+7] << 24;
                        b += (uint)str[loop+6] << 16;
                        b += (uint)str[loop+5] << 8;
                        b += str[loop+4];
                        a += (uint)str[loop+3] << 24;
                        a += (uint)str[loop+2] << 16;
                        a += (uint)str[loop+1] << 8;
                        a += str[loop+0];
                        break;
                    case 9:
                        c += (uint)str[loop+8] << 8;
                        b += (uint)str[loop+7] << 24;
                        b += (uint)str[loop+6] << 16;
                        b += (uint)str[loop+5] << 8;
                        b += str[loop+4];
                        a += (uint)str[loop+3] << 24;
                        a += (uint)str[loop+2] << 16;
                        a += (uint)str[loop+1] << 8;
                        a += str[loop+0];
                        break;
                    case 8:
                        b += (uint)str[loop+7] << 24;
                        b += (uint)str[loop+6] << 16;
                        b += (uint)str[loop+5] << 8;
                        b += str[loop+4];
                        a += (uint)str[loop+3] << 24;
                        a += (uint)str[loop+2] << 16;
                        a += (uint)str[loop+1] << 8;
                        a += str[loop+0];
                        break;
                    case 7:
                        b += (uint)str[loop+6] << 16;
                        b += (uint)str[loop+5] << 8;
                        b += str[loop+4];
                        a += (uint)str[loop+3] << 24;
                        a += (uint)str[loop+2] << 16;
                        a += (uint)str[loop+1] << 8;
                        a += str[loop+0];
                        break;
                    case 6:
                        b += (uint)str[loop+5] << 8;
                        b += str[loop+4];
                        a += (uint)str[loop+3] << 24;
                        a += (uint)str[loop+2] << 16;
                        a += (uint)str[loop+1] << 8;
                        a += str[loop+0];
                        break;
                    case 5:
                        b += str[loop+4];
                        a += (uint)str[loop+3] << 24;
                        a += (uint)str[loop+2] << 16;
                        a += (uint)str[loop+1] << 8;
                        a += str[loop+0];
                        break;
                    case 4:
                        a += (uint)str[loop+3] << 24;
                        a += (uint)str[loop+2] << 16;
                        a += (uint)str[loop+1] << 8;
                        a += str[loop+0];
                        break;
                    case 3:
                        a += (uint)str[loop+2] << 16;
                        a += (uint)str[loop+1] << 8;
                        a += str[loop+0];
                        break;
                    case 2:
                        a += (uint)str[loop+1] << 8;
                        a += str[loop+0];
                        break;
                    case 1:
                        a += str[loop+0];
                        break;
                }

                // Runs even when nothing is left over, so a 12-char string is mixed twice, once in
                // the loop and once here.
                mix(ref a, ref b, ref c);

                return c;
            }
        }
    }
}
