namespace BRIMEBEX.BusinessEntity {
	using System;
	using System.Collections.Generic;
	
	using System.IO;
	using System.Runtime.Serialization;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Xml.Serialization;
	
	/// <summary>
	/// Generic base class for a business entity with an identifier of type T.
	/// </summary>
    [Serializable()]
	[DataContract()]
	public abstract class GenericBusinessEntityBase<T>
        : IEventedBusinessEntity
        , IDisposable
    {
        private T _id = default(T);

        #region IEventedBusinessEntity implementation

        public GenericBusinessEntityBase() 
        {

        }

        /// <summary>
        /// Clone this instance
        /// </summary>
        public GenericBusinessEntityBase<T> Clone() 
        {
            IFormatter bf = new BinaryFormatter();
            Stream stream = new MemoryStream();
            bf.Serialize(stream, this);
            stream.Seek(0, SeekOrigin.Begin);
            GenericBusinessEntityBase<T> newObj = (GenericBusinessEntityBase<T>)bf.Deserialize(stream);
            return newObj;   
        }

        /// <value>The identifier of this business entity</value>
        [DataMember()]
        public virtual T ID
        {   
            get {return _id;}
            set 
            {
                OldPropertyValue = _id;
                _id = value;
                this.InvokePropertyChange("ID", value);
            }
        }

        private DateTime _lastUpdate;

        /// <value>The last update on this business entity</value>
        [DataMember()]
        public DateTime LastUpdate
        {   
            get {return _lastUpdate;}
            set 
            {
                OldPropertyValue = _lastUpdate;
                _lastUpdate = value;
                this.InvokePropertyChange("LastUpdate", value);
            }
        }

        #region Property Changes

        private object _oldPropertyValue;

        /// <summary>Returns the old property value for the last property changed, this returns a eronomous results if more than one
        /// property has been changed since since the last event has been fired</summary>
        protected object OldPropertyValue
        {
            get {return _oldPropertyValue;}
            set {_oldPropertyValue = value;}
        }

        /// <summary>The event that can be linked to, to create event
        /// driven business logic</summary>
        [field: NonSerialized]
        public event PropertyChangedDelegate OnPropertyChanged; //return property, oldvalue, newvalue

        /// <summary>Protected method to invoke the OnPropertyChange event</summary>
        /// <param name="propertyName">The name of the property thats been changed</param>
        /// <param name="newValue">The property's new value</param>
        protected void InvokePropertyChange(string propertyName, object newValue)
        {
            this.InvokePropertyChange(propertyName, OldPropertyValue, newValue);
        }

        /// <summary>Protected method to invoke the OnPropertyChange event</summary>
        /// <param name="propertyName">The name of the property thats been changed</param>
        /// <param name="oldValue">The property old value</param>
        /// <param name="newValue">The property's new value</param>
        protected void InvokePropertyChange(string propertyName, object oldValue, object newValue)
        {
            //check to see if a method assigned to the arrayEventHandler
            if (OnPropertyChanged != null)
                OnPropertyChanged(propertyName, oldValue, newValue);
         
        }
        #endregion

        #endregion

        #region IDisposable implementation

        public virtual void Dispose() 
        {
        }

        #endregion

    }

    /// <summary> Abstract class for a business entity. </summary>
	/// <remarks>
    /// Effectively this class is inherited by basically every
    /// business entity class to encapsulate the functionality that
    /// every business entity class must have.
	/// </remarks>
    [Serializable()]
	[DataContract()]
	public abstract class BusinessEntityBase : GenericBusinessEntityBase<int>
    {
        /// <summary>Constructor, initialises this class</summary>
        public BusinessEntityBase() : base() {}

        /// <summary>Constructor, initialises this class</summary>
        public BusinessEntityBase(int id) : this()
        {
            this.ID = id;
        }

        /// <value>Whether the data has been loaded from a database</value>
        [Obsolete()]
        public bool IsPopulated
        {
            get {return this.ID > 0;}
        }

    }

    /// <summary>Business Entity that encapsulates details about an attachment
    /// that is to be sent by the email helper.</summary>
    [Serializable()]
    public class AttachmentBE : BusinessEntityBase
    {
        private Stream _stream;
        private string _attachmentName = "Attachment.pdf";
        private string _mediaType = "application/pdf";
        private byte[] _byteArray = new byte[0];
        private string _filepath = string.Empty;

        public AttachmentBE()
        {
        }

        /// <summary>
        /// Add an attachment by passing the path of a file
        /// </summary>
        /// <param name="filePath">Full Path to the attchment for us to attach</param>
        public void AddAttachment(string filePath)
        {
            _filepath = filePath;
        }


        /// <summary>
        /// Add an attachment by passing a stream and the name to give to the attached file
        /// </summary>
        /// <param name="stream">The stream to attach</param>
        /// <param name="attachmentName">file name of file to attach</param>
        public void AddAttachment(Stream stream, string attachmentName)
        {
            _attachmentName = attachmentName;
            _stream = stream;
        }

        /// <summary>
        /// Add an attachment by passing a File ContentType (appication/pdf etc)
        /// and a name to give to the attached file
        /// </summary>
        /// <param name="byteArray">A file byte array</param>
        /// <param name="attachmentName">Name we will sent the attachment as.</param>
        /// <param name="mediaType">The media type eg. application/pdf</param>
        public void AddAttachment(byte[] byteArray, string attachmentName, string mediaType)
        {
            _byteArray = byteArray;
            _attachmentName = attachmentName;
            _mediaType = mediaType;
        }


        /// <summary>The stream we want to attach</summary>
        public Stream Stream
        {
            get
            {
                return _stream;
            }
        }

        /// <summary>The file path to the file we want to attach</summary>
        public string FilePath
        {
            get
            {
                return _filepath;
            }
            set
            {
                _filepath = value;
            }
        }



        /// <summary>The name we will send the file as</summary>
        public string AttachmentName
        {
            get
            {
                return _attachmentName;
            }
            set
            {
                _attachmentName = value;
            }
        }


        /// <summary>The mime media type, default is application/pdf</summary>
        public string MediaType
        {
            get
            {
                return _mediaType;
            }
            set
            {
                _mediaType = value;
            }
        }

        /// <summary>The binary</summary>
        public byte[] ByteArray
        {
            get
            {
                return _byteArray;
            }
            set
            {
                _byteArray = value;
            }
        }
    }

    /// <summary>Collection of AttachmentBE's to pass to the email helper</summary>
    [Serializable()]
    public class AttachmentBECollection : List<AttachmentBE>
    {
        public AttachmentBECollection()
        {
        }
    }
}
