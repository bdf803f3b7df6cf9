/*
 * A user that a notification is sent to; the e-mail senders read its Email address.
 */
namespace BRIMEBEX.BusinessEntity
{
    public class BRIMEBEXUser
    {
        private string _email;

        /// <value>The user's e-mail address, or a comma-separated list of them</value>
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }
    }
}
