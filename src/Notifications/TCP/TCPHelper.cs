namespace BRIMEBEX.Notifications.TCP
{
    public class TCPHelper : NotifierBase
    {
        #region Constructors
        public TCPHelper()
        {
        }

        #endregion Constructors

        #region Public Methods
        public override void Send()
        {
        }
        #endregion Public Methods
    }
}
