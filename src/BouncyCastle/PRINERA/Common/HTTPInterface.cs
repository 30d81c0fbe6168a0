/*
 * Downloads a URL's body as bytes through WebClient, using the process's default credentials.
 */
using System;
using System.Text;
using System.Net;

namespace BouncyCastle.PRINERA.Common
{
    public class HTTPInterface
    {

        // function to download the url
        public static byte[] Download(string Url)
        {
            try
            {
                using (WebClient objWebClient = new WebClient())
                {
                    objWebClient.Credentials = CredentialCache.DefaultCredentials;
                    objWebClient.Encoding = System.Text.Encoding.UTF8;

                    // read the response in the form of byte array
                    return objWebClient.DownloadData(Url);
                }
            }
            catch (Exception)
            {
                // Any failure, such as a bad URL or a network error, yields null instead of an
                // exception, so callers must check for null.
                return null;
            }
        }
    }

}
