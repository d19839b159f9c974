/*
 * Checks whether a URL answers over HTTP, and downloads a URL to a local file. Both use the shared
 * timeout. UrlIsValid maps the response status to true or false and turns every exception into
 * false. downloadFile delegates to UrlWebClient built with the same timeout, and rethrows each
 * failure as a UrlException, so it either returns true or throws.
 */
namespace UrlUtil{
    using System;
    using System.IO;
    using System.Net;
   
    public static class UrlService
    {
        /// <summary>
        /// Timeout in milliseconds (5000 is 5 seconds), read at each call by both methods, so
        /// changing it affects every later request.
        /// </summary>
        public static Int32 timeOut = 5000;

  

        /// <summary>
        /// Comprueba si el URL es válido.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool UrlIsValid(String url)
        {
            Uri myUri;
            try
            {
                myUri = new Uri(url);
                HttpWebRequest myHttp = (HttpWebRequest)WebRequest.Create(myUri);
                myHttp.Timeout = timeOut;
                IWebProxy myWebProxy = myHttp.Proxy;
                // When a default proxy exists, it is replaced by the system proxy, authenticating
                // with the current user's credentials.
                if (myWebProxy != null)
                {
                    myWebProxy = WebRequest.GetSystemWebProxy();
                    myWebProxy.Credentials = CredentialCache.DefaultCredentials;
                    myHttp.UseDefaultCredentials = true;
                    myHttp.Proxy = myWebProxy;
                }
                // GetResponse throws a WebException for error statuses such as 404, so those reach
                // the catch block rather than the checks below.
                HttpWebResponse myResp = (HttpWebResponse)myHttp.GetResponse();
                // For example, 200 returns true, and 503 returns false.
                int myHttpCode = (int)myResp.StatusCode;
                //Connection classique
                if ((myHttpCode >= 100) && (myHttpCode < 400))
                {
                    myResp.Close();
                    return true;
                }
                //Connection au serveur mais elle a echoué.
                if ((myHttpCode >= 500) && (myHttpCode <= 510))
                {
                    myResp.Close();
                    return false;
                }
                // Codes outside both ranges, such as 511, fall through to the final false.
                myResp.Close();

            }
            catch (WebException wge)
            {
                // Closing the error response releases its connection.
                if (wge.Response != null)
                    wge.Response.Close();
                if (wge.Status == WebExceptionStatus.ProtocolError)
                {
                    return false;
                }
            }
            catch (Exception)
            {
            }
            // Reached by every path that did not return true.
            return false;
        }




        /// <summary>
        /// Descargar un URL a un fichero
        /// </summary>
        /// <param name="url"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool downloadFile(string url, string file)
        {
            bool ret = false;

            using (UrlWebClient urlWebClient = new UrlWebClient(timeOut))
            {
                try
                {
                    urlWebClient.DownloadFile(url, file);
                    ret = true;
                }
                catch (WebException webEx)
                {
                    // Each handler keeps only the message text, prefixed to show which kind of
                    // failure occurred.
                    throw new UrlException("Error en acceso a Red :" + webEx.Message);
                }
                catch (ProtocolViolationException pve)
                {
                    throw new UrlException("Error Protocolo de Red :" + pve.Message);
                }
                catch (UriFormatException eUri)
                {
                    throw new UrlException("Error en Ruta de la URL:" + eUri.Message);
                }
                catch (NotSupportedException eProt)
                {
                    throw new UrlException("Protocolo desconocido:" + eProt.Message);
                }
                catch (IOException e)
                {
                    throw new UrlException("Error al guardar Cache:" + e.Message);
                }
                catch (Exception e)
                {
                    throw new UrlException("Error en acceder a :" + e.Message);
                }
            }

            // Only reached as true, because every failure throws.
            return ret;


        }

    }
}
