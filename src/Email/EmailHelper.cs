namespace BRIMEBEX.Email
{
    using System;
    using System.Collections;
    using System.Net.Mail;
    using System.Net.Mime;
    using System.Collections.Generic;
    using BRIMEBEX.Helpers;

    /// <summary> Class that represents an email to be sent </summary>
    public class EmailHelper
    {
        /// <summary> Constructor</summary>
        public EmailHelper()
        {
            mSMTPServer = ApplicationSettings.SMTPServer;
            mFrom = "";
            mTo = "";
            mCC = "";
            mBCC = "";
            mSubject = "";
            mBody = "";
            mPriority = MailPriority.Normal;
            mSendAsHtml = true;
            mAddLineBreaks = true;
            mThrowExcpetions = true;
            mAttachments = null;
            mResources = new List<LinkedResource>();
        }

        /// <summary> Constructor</summary>
        /// <param name="pSMTPServer">SMTP Server to send email thru.</param>
        public EmailHelper(string pSMTPServer)
        {
            mSMTPServer = pSMTPServer;
            mFrom = "";
            mTo = "";
            mCC = "";
            mBCC = "";
            mSubject = "";
            mBody = "";
            mPriority = MailPriority.Normal;
            mSendAsHtml = true;
            mAddLineBreaks = true;
            mThrowExcpetions = true;
            mAttachments = null;
            mResources = new List<LinkedResource>();
        }

        /// <summary>Email address of sender. Be sure that 
        /// this is a valid email address or your email 
        /// may not send properly.</summary>
        public string FromAddress
        {
            get
            {
                if (mFrom.Contains(","))
                {
                    return mFrom.Substring(0, mFrom.IndexOf(",")).Trim();
                }
                else
                {
                    return mFrom;
                }
            }
            set
            {
                if (BRIMEBEX.Helpers.StringHelper.CharCount(value, ",") > 1)
                {
                    throw new Exception("EmailHelper.FromAddress.set - specified email address contains to many commas. Usage : email or email,name eg. 'jane@mail.example,Jane Doe' to include a sending name");
                }

                mFrom = value;
            }
        }

        public string FromDisplayName
        {
            get
            {
                if (mFrom.Contains(","))
                {
                    return mFrom.Substring(mFrom.IndexOf(",") + 1).Trim();
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>Email address of recipient. 
        /// Multiple email addresses can be used
        /// if separated with a comma ',' or semicolon ';'.</summary>
        public string ToAddress
        {
            get
            {
                return mTo;
            }
            set
            {
                mTo = value.Replace(";", ",");
            }
        }

        /// <summary>Email address of carbon-copy recipient. 
        /// Multiple email addresses can be used if separated 
        /// with a comma ',' or semicolon ';'.</summary>
        public string CCAddress
        {
            get
            {
                return mCC;
            }
            set
            {
                mCC = value.Replace(";", ",");
            }
        }

        /// <summary>Email address of blind carbon-copy recipient. 
        /// Multiple email addresses can be used if separated 
        /// with a comma ',' or semicolon ';'.</summary>
        public string BCCAddress
        {
            get
            {
                return mBCC;
            }
            set
            {
                mBCC = value.Replace(";", ",");
            }
        }

        /// <summary>The subject line of your email</summary>
        public string Subject
        {
            get
            {
                return mSubject;
            }
            set
            {
                mSubject = value;
                switch (ApplicationSettings.Environment)
                {
                    case ApplicationEnvironment.Development:
                    case ApplicationEnvironment.UAT:
                    case ApplicationEnvironment.Staging:
                    case ApplicationEnvironment.DR:
                    case ApplicationEnvironment.Unknown:
                        mSubject = "[" + ApplicationSettings.Environment.ToString() + "]" + mSubject;
                        break;
                }
            }
        }

        /// <summary>The message body</summary>
        public string Body
        {
            get
            {
                return mBody;
            }
            set
            {
                mBody = value;
            }
        }

        /// <summary>SMTP Server to relay email thru</summary>
        public string SMTPServer
        {
            get
            {
                return mSMTPServer;
            }
            set
            {
                mSMTPServer = value;
            }
        }

        /// <summary>Flag indictating if message is HTML(true) 
        /// or plain text(false). Defaults true.</summary>
        public bool SendAsHtml
        {
            get
            {
                return mSendAsHtml;
            }
            set
            {
                mSendAsHtml = value;
            }
        }

        /// <summary>Throws exceptions instead of suppressing. Defaults
        /// true</summary>
        public bool ThrowExcpetions
        {
            get
            {
                return mThrowExcpetions;
            }
            set
            {
                mThrowExcpetions = value;
            }
        }

        /// <summary>Flag to convert word line breaks to 
        /// HTML line breaks. This only works when 
        /// sending email HTML style.</summary>
        public bool AddLineBreaks
        {
            get
            {
                return mAddLineBreaks;
            }
            set
            {
                mAddLineBreaks = value;
            }
        }

        /// <summary>High, Low, Normal</summary>
        public MailPriority MailPriority
        {
            get
            {
                return mPriority;
            }
            set
            {
                mPriority = value;
            }
        }

        /// <summary>Attachments to go with the email</summary>
        public ArrayList Attachments
        {
            get
            {
                if (mAttachments == null)
                {
                    mAttachments = new System.Collections.ArrayList();
                }
                return mAttachments;
            }
        }

        /// <summary> Drops any attachments already added.  This is used to re-use EmailHelper object.</summary>
        public void clearAttachments()
        {
            mAttachments = new System.Collections.ArrayList();
        }

        /// <summary> Add Attachment</summary>
        /// <param name="pFilePath">Full Path to File</param>
        /// <param name="pContentType">ContentType(Ex. MediaTypeNames.Image.Jpeg), default this to null.</param>
        /// <param name="pName">Human Readable name, will override the default physical name of the file</param>
        /// <remarks>The humanreadable name could be useful if you were sending a pdf file of Account.0034302.pdf so you can rename it to My_Account.pdf</remarks>
        public void addAttachment(string pFilePath, ContentType pContentType, string pName)
        {
            Attachment lNewAttachment;
            
            if (pContentType == null)
            {
                lNewAttachment = new Attachment(pFilePath);
            }
            else
            {
                lNewAttachment = new Attachment(pFilePath, pContentType);
            }
			if (pName.Trim() != "") 
			{
				lNewAttachment.Name = pName;
			}
            Attachments.Add(lNewAttachment);
        }

        /// <summary> Add Attachment</summary>
        /// <param name="pFilePath">Full Path to File</param>
        /// <param name="pContentType">ContentType(Ex. MediaTypeNames.Image.Jpeg), default this to null.</param>
        public void addAttachment(string pFilePath, ContentType pContentType)
        {
            this.addAttachment(pFilePath, pContentType, "");
        }

        /// <summary> Add Attachment</summary>
        /// <param name="pFilePath">Full Path to File</param>
        /// <param name="pName">Human Readable name, will override the default physical name of the file</param>
        /// <remarks>The humanreadable name could be useful if you were sending a pdf file of Account.0034302.pdf so you can rename it to My_Account.pdf</remarks>
        public void addAttachment(string pFilePath, string pName)
        {
            this.addAttachment(pFilePath, null, pName);
        }

        /// <summary> Add Attachment</summary>
        /// <param name="pFilePath">Full Path to File</param>
        public void addAttachment(string pFilePath)
        {
            this.addAttachment(pFilePath, null, "");
        }

        /// <summary> Clears any resources that you have added</summary>
        public void clearResources()
        {
            mResources = new List<LinkedResource>();
        }
        /// <summary> 
        /// Adds a resource (that will be just on the fly encoded in base64) - useful if you need to called resources in the email body
        /// easily put images in the email body.
        /// </summary>
        /// <param name="pFilePath">Complete file path</param>
        /// <param name="pResourceID">ID that is referenced in named items</param>
        public void addResource(string pFilePath, string pResourceID)
        {
            LinkedResource lLinkedResource = new LinkedResource(pFilePath);
            lLinkedResource.ContentId = pResourceID;
            mResources.Add(lLinkedResource);
        }

        /// <summary> 
        /// Adds a resource (that will be just on the fly encoded in base64) - useful if you need to called resources in the email body
        /// easily put images in the email body.
        /// </summary>
        /// <param name="pFilePath">Complete file path</param>
        /// <param name="pResourceID">ID that is referenced in named items</param>
        /// <param name="pContentType">The media type</param>
        public void addResource(string pFilePath, string pResourceID, ContentType pContentType)
        {
            LinkedResource lLinkedResource = new LinkedResource(pFilePath, pContentType);
            lLinkedResource.ContentId = pResourceID;
            mResources.Add(lLinkedResource);
        }

        /// <summary>Builds and sends email</summary>
        /// <returns>true if succesful, false, if failed</returns>
        public bool sendEmail()
        {
            MailMessage mailmessage = new MailMessage();
            MailAddress mailFrom;

            //preliminary validation of email fields
            bool valid = true;
            string errMsg = "";
            if (this.FromAddress == "") { valid = false; errMsg += "Missing From Address. "; }
            if (this.ToAddress == "") { valid = false; errMsg += "Missing To Address. "; }
            if (this.SMTPServer == "") { valid = false; errMsg += "SMTP Server Not specified."; }
            
            if (!valid)
            {
                if (ThrowExcpetions)
                {
                    throw new System.Exception("EmailHelper.sendEmail() - Email can not be sent. " + errMsg);
                }
                else
                    return false;
            }

            // a malformed address throws here: with ThrowExcpetions off, sendEmail returns false for it
            try
            {
                if (FromDisplayName != "")
                {
                    mailFrom = new MailAddress(this.FromAddress, this.FromDisplayName);
                }
                else
                {
                    mailFrom = new MailAddress(this.FromAddress);
                }
                mailmessage.Sender = mailFrom;
                mailmessage.From = mailFrom;

                foreach (string item in ToAddress.Split(','))
                {
                    if (item.Trim() != "")
                    {
                        MailAddress to = new MailAddress(item); //could have used New MailAddress with Name parameters for bdetter output
                        if (!mailmessage.To.Contains(to))
                            mailmessage.To.Add(to);
                    }
                }
                if (CCAddress.Length > 0)
                {
                    foreach (string item in CCAddress.Split(','))
                    {
                        if (item.Trim() != "")
                        {
                            MailAddress to = new MailAddress(item); //could have used New MailAddress with Name parameters for bdetter output
                            if (!mailmessage.CC.Contains(to) && !mailmessage.To.Contains(to))
                                mailmessage.CC.Add(to);
                        }
                    }
                }
                if (BCCAddress.Length > 0)
                {
                    foreach (string item in BCCAddress.Split(','))
                    {
                        if (item.Trim() != "")
                        {
                            MailAddress to = new MailAddress(item); //could have used New MailAddress with Name parameters for bdetter output
                            if (!mailmessage.Bcc.Contains(to) && !mailmessage.CC.Contains(to) && !mailmessage.To.Contains(to))
                                mailmessage.Bcc.Add(to);
                        }
                    }
                }
                // the body as sent; Body itself stays as it was set, for a helper that sends again
                string body = this.Body;
                if (this.SendAsHtml)
                {
                    // added <font face='Arial'>Body</font> to ensure some standardness in email font rendering.
                    if (AddLineBreaks)
                    {
                        body = "<font face=Arial>" + body + "</font>";
                        body = body.Replace("\n", "<br>");
                    }
                
                    AlternateView htmlView = AlternateView.CreateAlternateViewFromString(body, null, "text/html");
                    AlternateView textView = AlternateView.CreateAlternateViewFromString("You need a email client that supports HTML Email Messages.", null, "text/plain");


                    foreach (LinkedResource resource in mResources)
                    {
                        htmlView.LinkedResources.Add(resource); //embeded resource for body
                    }


                    mailmessage.AlternateViews.Add(textView);
                    mailmessage.AlternateViews.Add(htmlView);
                }
                else
                {    
                    AlternateView textView = AlternateView.CreateAlternateViewFromString(this.Body, null, "text/plain");
                    mailmessage.AlternateViews.Add(textView);
                }
                mailmessage.Priority = MailPriority;
                mailmessage.Subject = Subject;
                mailmessage.Body = body;
                mailmessage.IsBodyHtml = this.SendAsHtml;
                int intCount;
                if (mAttachments != null)
                {
                    for (intCount = 0; intCount < Attachments.Count; ++intCount)
                    {
                        mailmessage.Attachments.Add((Attachment)Attachments[intCount]);
                    }
                }
                SmtpClient smtpClient = new SmtpClient(this.SMTPServer);
                smtpClient.Send(mailmessage);
                return true;
            }
            catch (Exception e)
            {
                if (ThrowExcpetions)
                    throw e;
                else
                    return false;
            }

        }

        private string mFrom;
        private string mTo;
        private string mCC;
        private string mBCC;
        private string mSubject;
        private string mBody;
        private string mSMTPServer;
        private MailPriority mPriority;
        private bool mSendAsHtml;
        private bool mThrowExcpetions;
        private bool mAddLineBreaks;
        private ArrayList mAttachments;
        private List<LinkedResource> mResources;
        
    }
}
