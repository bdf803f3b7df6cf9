/*
 * Builds a string of random capital letters of the given length, lower-cased on request; zero or
 * negative length gives an empty string.
 */
using System;
using System.Text;

namespace BRIMEBEX.Text
{
    public static class RandomStringGenerator
    {
        public static string Generate(int length, bool lowerCase)
        {
            StringBuilder builder = new StringBuilder();
            Random random = new Random(BRIMEBEX.Security.Cryptography.RNG.Next());
            for (int i = 0; i < length; i++)
            {
                // 26 * [0,1) + 65 floors to 65–90, A–Z; 0.5 gives 78, N.
                char character = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                builder.Append(character);
            }
            if (lowerCase)
                return builder.ToString().ToLower();
            return builder.ToString();
        }
    }
}
