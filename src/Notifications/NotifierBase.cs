/*
 * Abstract notifier that holds the sender, reply-to address, recipient user, subject and message
 * text for a concrete Send to use. All properties are plain stored values, except ReplyTo, which
 * falls back to the sender.
 */
using System;
using BRIMEBEX.BusinessEntity;

namespace BRIMEBEX.Notifications
{
    public abstract class NotifierBase : INotifier
    {
        #region fields

        string _fromAddress;
        string _replyTo;
        /// <summary>
        /// The recipient is a BRIMEBEXUser, not an address string; the e-mail sender reads its
        /// Email value.
        /// </summary>
        BRIMEBEXUser _to;
        string _subject;
        string _message;

        #endregion

        #region properties
 
        /// <summary>
        /// Get or Set the address of the message sender.
        /// </summary>
        public string From
        {
            get { return _fromAddress; }
            set { _fromAddress = value; }
        }

        /// <summary>
        /// When not set, the default is _from.
        /// </summary>
        public string ReplyTo
        {
            get 
            { 
                // A null or empty reply-to returns From: with From set to ops and ReplyTo unset,
                // the result is ops. Setting ReplyTo to an empty string brings the fallback back.
                if (!String.IsNullOrEmpty( _replyTo)) { return _replyTo;}
                return _fromAddress; 
            }
            set { _replyTo = value; }
        }

        /// <summary>
        /// Get or Set the recipient of the message.
        /// </summary>
        public BRIMEBEXUser To
        {
            get { return _to; }
            set { _to = value; }
        }

        /// <summary>
        /// Get or Set the subject line of the message being sent.
        /// </summary>
        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        /// <summary>
        /// Get or Set the message component of this message.
        /// </summary>
        public string Message
        {
            get { return _message;}
            set { _message = value; }
        }

        #endregion

        /// <summary>
        /// Send a configured notification.
        /// </summary>
        public abstract void Send();
    }
}
