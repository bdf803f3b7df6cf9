/*
 * Captures a snapshot of a failed ASP.NET request for error reporting: the exception, selected
 * server variables, the URL, and text dumps of form fields, cookies and all server variables.
 * Populate does the reading, either through the HttpContext constructor or when called directly.
 * Form values, the ALL_HTTP header block and the server-variable dump pass through Recorded, which
 * masks password, cookie and authorization data, and cookie values are always replaced by the
 * mask. ExtraInfo is an open dictionary the caller can fill afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;

namespace BRIMEBEX.BusinessEntity
{
    [Serializable]
    public class BRIMEBEXExceptionBE : BusinessEntityBase
    {

        private Exception _lastException; public Exception LastException { get { return _lastException; } set { _lastException = value; } }
        private string _httpHeaders; public string HTTPHeaders { get { return _httpHeaders; } set { _httpHeaders = value; } }
        private string _requesMethod; public string RequestMethod { get { return _requesMethod; } set { _requesMethod = value; } }
        private string _serverPort; public string ServerPort { get { return _serverPort; } set { _serverPort = value; } }
        private string _https; public string HTTPS { get { return _https; } set { _https = value; } }
        private string _localAddress; public string LocalAddress { get { return _localAddress; } set { _localAddress = value; } }
        private string _remoteAddress; public string RemoteAddress { get { return _remoteAddress; } set { _remoteAddress = value; } }
        private string _httpUserAgent;  public string HTTPUserAgent { get { return _httpUserAgent; } set { _httpUserAgent = value; } }
        private string _url; public string URL { get { return _url; } set { _url = value; } }
        /// <summary>
        /// These three dump fields start empty because Populate appends to them with +=, so calling
        /// Populate a second time on the same object adds a second copy instead of replacing the
        /// first.
        /// </summary>
        private string _cookies = ""; public string Cookies { get { return _cookies; } set { _cookies = value; } }
        private string _formVariables = ""; public string FormVariables { get { return _formVariables; } set { _formVariables = value; } }
        private string _serverVariables = "";  public string ServerVariables { get { return _serverVariables; } set { _serverVariables = value; } }
        public Dictionary<string, string> ExtraInfo { get; set; }

        public BRIMEBEXExceptionBE()
        {
            // Both constructors create the dictionary, so callers can add entries without a null
            // check.
            ExtraInfo = new Dictionary<string, string>();
        }

        public BRIMEBEXExceptionBE(HttpContext httpContext)
        {
            ExtraInfo = new Dictionary<string, string>();
            Populate(httpContext);
        }

        /// <summary>
        /// The error is unwrapped one level: an HttpUnhandledException gives way to its
        /// InnerException, any other error is kept as it is, and with no error LastException stays
        /// null.
        /// </summary>
        public void Populate(HttpContext httpContext)
        {
            //Get the Last Error and the real inner exception
            // This is because ASP.NET application method will only has the HttpUnhandledException exception.  We want the Inner exception so use this method
            this.LastException = httpContext.Error is HttpUnhandledException ? httpContext.Error.InnerException : httpContext.Error;

            // ALL_HTTP is a whole block of header lines, so Recorded masks only its cookie and
            // authorization lines, e.g. HTTP_COOKIE:a=1 becomes HTTP_COOKIE:********.
            this.HTTPHeaders = Recorded("ALL_HTTP", httpContext.Request.ServerVariables["ALL_HTTP"]);
            this.RequestMethod = httpContext.Request.ServerVariables["REQUEST_METHOD"];
            this.ServerPort = httpContext.Request.ServerVariables["SERVER_PORT"];
            this.HTTPS = httpContext.Request.ServerVariables["HTTPS"];
            this.LocalAddress = httpContext.Request.ServerVariables["LOCAL_ADDR"];
            this.RemoteAddress = httpContext.Request.ServerVariables["REMOTE_ADDR"];
            this.HTTPUserAgent = httpContext.Request.ServerVariables["HTTP_USER_AGENT"];
            this.URL = httpContext.Request.Url.ToString();



            //Form Variables
            for (int I = 0; I < httpContext.Request.Form.Count; I++)
            {
                String KeyName = httpContext.Request.Form.AllKeys[I];

                // Keys that are empty strings are skipped, and each kept field is written as
                // Name:key;Value:value followed by a carriage return, with password-like names
                // masked.
                if (KeyName != "")
                {
                    String KeyValue = Recorded(KeyName, httpContext.Request.Form[KeyName]);
                    this.FormVariables += "Name:" + KeyName + ";Value:" + KeyValue + "\r";
                }
            }

            //Cookies
            for (int I = 0; I < httpContext.Request.Cookies.Count; I++)
            {
                HttpCookie Cookie = httpContext.Request.Cookies[I];
                // A cookie's value is never written, only the mask; its other attributes are kept,
                // with Expires in dd MMM yyyy HH:mm:ss form.
                this.Cookies += "Name:" + Cookie.Name +
                            ";Value:" + Masked +
                            ";Domain:" + Cookie.Domain +
                            ";Expires:" + Cookie.Expires.ToString("dd MMM yyyy HH:mm:ss") +
                            ";Secure:" + (Cookie.Secure ? "yes" : "no") +
                            ";HttpOnly:" + (Cookie.HttpOnly ? "yes" : "no") +
                            ";secure:" + (Cookie.Secure ? "yes" : "no") + "\r";
            }

            //Server Variables
            for (int I = 0; I < httpContext.Request.ServerVariables.Count; I++)
            {
                // Keys and values are read by the same index, so each line pairs a variable with
                // its own value; variables such as HTTP_COOKIE or HTTP_AUTHORIZATION are masked
                // whole.
                this.ServerVariables += httpContext.Request.ServerVariables.AllKeys[I] + ":" + Recorded(httpContext.Request.ServerVariables.AllKeys[I], httpContext.Request.ServerVariables[I]) + "\r";
            }

        }

        /// <summary>Stands in the record for a password or a cookie's value.</summary>
        private const string Masked = "********";

        /// <summary>
        /// The value as the record keeps it: masked for a password, cookie or authorization field,
        /// and for a block of headers with the values of those header lines masked.
        /// </summary>
        private static string Recorded(string name, string value)
        {
            // The name test is a case-insensitive substring match, so txtPassword or HTTP_COOKIE
            // is masked entirely; a null name skips this test.
            if (name != null && Regex.IsMatch(name, "password|cookie|authorization", RegexOptions.IgnoreCase))
                return Masked;
            // Otherwise the value is scanned line by line, since Multiline makes ^ match after
            // each newline: a line starting COOKIE:, AUTHORIZATION: or their HTTP_ forms keeps
            // that prefix, and the rest up to the line break becomes the mask; a null value stays
            // null.
            return value == null ? null : Regex.Replace(value, "^((HTTP_)?(COOKIE|AUTHORIZATION):)[^\r\n]*", "$1" + Masked, RegexOptions.IgnoreCase | RegexOptions.Multiline);
        }


    }
}
