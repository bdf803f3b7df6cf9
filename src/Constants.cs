/*
 * Holds a library-wide secret key as a compile-time string constant.
 */
namespace BRIMEBEX
{
    public class Constants
    {
        public const string SecretKey = @"REPLACE_WITH_SECRET_KEY";
               
    }
}
