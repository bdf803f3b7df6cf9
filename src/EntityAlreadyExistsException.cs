namespace BRIMEBEX
{
    using System;

    /// <summary> Thrown when the operation being attempted on the entity where it already exists</summary>
    /// <remarks>
    /// 
    /// This inherits from the base .NET InvalidOperationException class. There has been no change in behaviour,
    /// its just been wrapped in an exception so we can distinguish between the base .NET exceptions and a application entity
    /// already exists exception.
    /// </remarks>
    public class EntityAlreadyExistsException : System.InvalidOperationException
    {
        public EntityAlreadyExistsException() : base () {}

        /// <param name="message">The exception message</param>
		public EntityAlreadyExistsException(string message) : base(message) {}
		public EntityAlreadyExistsException(string message, Exception innerException) : base(message, innerException) {}

        private int _entityID;
        private string _entityName;

        /// <value>The ID of the entity</value>
        public int EntityID
        {
            get {return _entityID;}
            set {_entityID = value;}
        }

        /// <value>The name of the entity</value>
        public string EntityName
        {
            get {return _entityName;}
            set {_entityName = value;}
        }
    }
}
