namespace UrlUtil
{
    using System;
    using System.Net;
    using System.Linq;



    /// <summary>
    /// The only change from the standard WebClient is the 10 second timeout,
    /// instead of the standard 100 seconds. This is done by overriding the 
    /// GetWebRequest().
    /// </summary>
    public class UrlWebClient : WebClient
    {
        private int timeout;
        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }
        public UrlWebClient()
        {
            this.timeout = 10 * 1000;
        }
        /// <summary>
        /// Timeout in milliseconds. It is applied to every request this client creates.
        /// </summary>
        public UrlWebClient(int timeout)
        {
            this.timeout = timeout;
        }


        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            // Applied after the base creates the request, so it overrides the default of 100
            // seconds.
            request.Timeout = timeout;

            IWebProxy myWebProxy = request.Proxy;
            // Same rule as in UrlService: an existing proxy is replaced by the system proxy, which
            // uses the current user's default credentials.
            if (myWebProxy != null)
            {
                string serverProxy = myWebProxy.GetProxy(request.RequestUri)?.ToString();
                myWebProxy = WebRequest.GetSystemWebProxy();
                myWebProxy.Credentials = CredentialCache.DefaultCredentials;
                request.UseDefaultCredentials = true;
                request.Proxy = myWebProxy;

            }

            return request;
        }

    }
}
