/*
 * Produces non-negative random integers from a cryptographic provider, filling a four-byte buffer
 * of its own on every call.
 */
using System;
using System.Security.Cryptography;

namespace BRIMEBEX.Security.Cryptography
{
  /// <summary>
  /// The random number generator, 100% cyrptographically secure. Great for
  /// keys, seeds and the like.
  /// </summary>
  public static class RNG
  {
    private static RNGCryptoServiceProvider rand = new RNGCryptoServiceProvider();
    public static int Next()
    {
      byte[] randb = new byte[4];
      rand.GetBytes(randb);
      int value = BitConverter.ToInt32(randb, 0);
      // -(value + 1) takes -1 to 0 and int.MinValue to int.MaxValue, which -value cannot negate
      if (value < 0) value = -(value + 1);
      return value;
    }

    public static int Next(int max)
    {
      byte[] randb = new byte[4];
      rand.GetBytes(randb);
      int value = BitConverter.ToInt32(randb, 0);
      // Taking the value modulo max+1 gives a range of -max..max, and the sign flip folds it into
      // 0..max inclusive: with max 9, a raw value of -27 gives -7 and then 7.
      value = value % (max + 1);
      if (value < 0) value = -value;
      return value;
    }

    public static int Next(int min, int max)
    {
      // Both ends are included: min 5 and max 10 give a value from 5 to 10.
      return Next(max - min) + min;

    }

  }
}
