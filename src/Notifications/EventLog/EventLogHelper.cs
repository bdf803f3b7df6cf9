/*
 * Writes one entry to the Windows event log using values held on the instance: message, entry
 * type, event ID, category, source and machine. These values come from the constructors or are set
 * through the properties afterwards. Send writes them all in one call and attaches the message
 * again as raw data bytes. Source and MachineName are stored on the wrapped EventLog object rather
 * than in fields.
 */
using System;
using System.Text;
using System.Diagnostics;

namespace BRIMEBEX.Notifications.EventLog
{
    public class EventLogHelper : INotifier
    {
        /// <summary>
        /// Every constructor creates this object, so the Source and MachineName properties never
        /// reach a null.
        /// </summary>
        private System.Diagnostics.EventLog _eventLog;
        private string _message = String.Empty;
        /// <summary>
        /// Entries are written as errors unless EventType is changed; no constructor sets it.
        /// </summary>
        private EventLogEntryType _eventType = EventLogEntryType.Error;
        /// <summary>
        /// The event ID and category stay zero when the parameterless constructor is used and the
        /// properties are not set.
        /// </summary>
        private int _eventID;
        private short _category;

        /// <summary>
        /// Gets or sets the message to display in EventLog notification.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// Gets or sets the event type to display in EventLog notification.
        /// </summary>
        public EventLogEntryType EventType
        {
            get { return _eventType; }
            set { _eventType = value; }
        }

        /// <summary>
        /// Gets or sets the EventID to display in EventLog notification.
        /// </summary>
        public int EventID
        {
            get { return _eventID; }
            set { _eventID = value; }
        }

        /// <summary>
        /// Gets or sets the Category to display in EventLog notification.
        /// </summary>
        public short Category
        {
            get { return _category; }
            set { _category = value; }
        }

        /// <summary>
        /// Gets or sets the application source to display in EventLog notification.
        /// </summary>
        public string Source
        {
            get { return _eventLog.Source; }
            set { _eventLog.Source = value; }
        }

        /// <summary>
        /// Gets or sets the machineName to display in EventLog notification.
        /// </summary>
        public string MachineName
        {
            get { return _eventLog.MachineName; }
            set { _eventLog.MachineName = value; }
        }

        /// <summary>
        /// Default constructor for creating EventLogHelper.
        /// </summary>
        public EventLogHelper() 
        {
            // No source is set here, and EventLog.WriteEntry throws when Source is empty, so
            // Source must be assigned before Send.
            _eventLog = new System.Diagnostics.EventLog();
        }

        /// <summary>
        /// Constructor to set up the message, source, eventID, and category for the EventLog.
        /// At the present time, the default Machine is set to the current machine on which
        /// this constructor is called.  It is something to take note of before calling it.
        /// </summary>
        /// <param name="message"></param> Message to be displayed
        /// <param name="source"></param> Application Source
        /// <param name="eventID"></param> Event ID of the Application
        /// <param name="category"></param> Category of the EventLog Message
        public EventLogHelper(string message, string source, int eventID, short category)
        {
            _message = message;
            _eventID = eventID;
            _category = category;
            _eventLog = new System.Diagnostics.EventLog();
            // Without a machine name, the EventLog targets the local machine.
            _eventLog.Source = source;
        }

        /// <summary>
        /// Constructor to set up the message, source, eventID, and category for the EventLog.
        /// An additional parameter to set the machine to be referenced for the EventLog notification.
        /// As of this id (10/16/2006), there is no method to return validity of the machine.
        /// </summary>
        /// <param name="message"></param> Message to be displayed
        /// <param name="source"></param> Application Source
        /// <param name="machineName"></param> Machine in which the application resides
        /// <param name="eventID"></param> Event ID of the Application
        /// <param name="category"></param> Category of the EventLog Message
        public EventLogHelper(string message, string source, string machineName, int eventID, short category)
        {
            _message = message;
            _eventID = eventID;
            _category = category;
            _eventLog = new System.Diagnostics.EventLog();
            _eventLog.Source = source;
            // A remote machine name makes Send write to that machine's log instead of the local
            // one.
            _eventLog.MachineName = machineName;
        }
        
        /// <summary>
        /// This method sends the message, eventID, category, and event type
        /// to the specified EventLog to be saved.
        /// </summary>
        public void Send()
        {
           // The message is passed twice: as the entry text and, through ConvertStringToByteArray,
           // as the entry's binary data, so a 5-character message adds 10 bytes. WriteEntry
           // rejects event IDs outside 0 to 65535.
           _eventLog.WriteEntry(_message, _eventType, _eventID, _category, ConvertStringToByteArray(_message));
        }

        /// <summary>
        /// Converts the string message to a byte array.  The byte array
        /// is then used in the WriteEntry method.
        /// </summary>
        private static byte[] ConvertStringToByteArray(string stringToConvert)
        {
            // UnicodeEncoding.GetBytes writes UTF-16 little-endian with no byte-order mark, two
            // bytes per ordinary character; a null message throws here.
            return (new UnicodeEncoding()).GetBytes(stringToConvert);
        }
    } 
}
