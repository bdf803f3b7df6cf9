namespace BRIMEBEX
{
    using System;

    /// <summary> Thrown when an entity has been updated by someone else since it was last read</summary>
    /// <remarks>
    /// 
    /// This inherits from the base .NET InvalidOperationException class. It is wrapped so that a
    /// concurrency conflict can be told apart from the base .NET exceptions.
    /// </remarks>
    public class ConcurrencyException : System.InvalidOperationException
    {
        /// <param name="message">The exception message</param>
        public ConcurrencyException(string message) : base(message) {}
    }
}
