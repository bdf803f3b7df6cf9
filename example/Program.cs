// A caller of the library: reads its settings, encrypts, hashes and serialises.
using System;
using BRIMEBEX;
using BRIMEBEX.BusinessEntity;
using BRIMEBEX.Helpers;
using BRIMEBEX.Security;
using BRIMEBEX.Security.Cryptography;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            Console.WriteLine("Environment: " + ApplicationSettings.Environment);
            Console.WriteLine("Default connection string: " + ApplicationSettings.ConnectionString);

            // Decrypt gets the same first argument that Encrypt used, so the text after the arrow
            // shows whether the round trip gives back the input.
            StringEncryption encryption = new StringEncryption();
            string cipher = encryption.Encrypt("example", "a secret");
            Console.WriteLine("Encrypted: " + cipher + " -> " + encryption.Decrypt("example", cipher));
            Console.WriteLine("MD5 of 'abc': " + CryptographyHelper.ToMD5Hash("abc"));
            Console.WriteLine("Title case: " + StringHelper.ToTitleCase("the quick brown fox"));

            // The collection starts empty, so after the single Add below, index 0 returns the
            // added item, and its serialised XML is printed through OuterXml.
            LookUpBECollection<int> lookups = new LookUpBECollection<int>();
            lookups.Add(1, "One");
            Console.WriteLine("Serialised: " + BRIMEBEX.Serialization.XmlSerializer.Serialise(lookups[0]).OuterXml);
        }
    }
}
