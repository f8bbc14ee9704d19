/*
 * Static HTTP helpers. DoHttpSend does the work: it can sign the request with an OAuth header
 * built from the current token, appends the payload to the URL for GET or writes it as a
 * form-urlencoded body for POST, and reads the whole response into a string. It returns an empty
 * string after web or IUS errors. DoBackgroundPost runs the same POST on a BackgroundWorker and
 * discards the result. IsPathUrlLike is a plain string test for web-style paths.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using ManagedCommon.Utils.Tracing;
using IUSWrapper;
using LeftNavigationPane.MyApplications.Model;
using ManagedCommon.Utils;
using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes;

namespace GenericServices
{
    /// <summary>
    /// This class is a helper class for http operations
    /// </summary>
    public class HttpUtil
    {
        /// <summary>
        /// Private constructor, so the class cannot be instantiated and every member is static.
        /// </summary>
        private HttpUtil() { }

        /// <summary>
        /// Default DoBackgroundPost timeout in milliseconds.
        /// </summary>
        private const int TIMEOUT = 5000;

        public enum HttpSendMethod
        {
            GET,
            POST
        };

        /// <summary>
        /// This method checks whether a given string path is url like or not.
        /// It uses simple checks based on str manipulation and doesnt use reg-ex.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsPathUrlLike(String path)
        {
            path = path.ToLower();

            // If string starts with http,https, ftp or www - we'll take this as its weblink
            if (path.StartsWith("http:") ||
                path.StartsWith("https:") ||
                path.Contains("ftp:") ||
                path.Contains("www."))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Bundles the arguments because RunWorkerAsync passes a single object to DoWork.
        /// </summary>
        private class PostParams
        {
            public string url;
            public string body;
            public int timeout;
        }

        /// <summary>
        /// Returns as soon as the worker starts; the caller never sees the response or any failure
        /// from the send.
        /// </summary>
        public static void DoBackgroundPost(string postUrl, string postBody, int timeout = TIMEOUT)
        {
            Trace.TraceInformation("Entering HttpUtil.DoBackgroundPost");
            try
            {
                BackgroundWorker bkWorker = new BackgroundWorker();
                PostParams postParams = new PostParams();
                postParams.body = postBody;
                postParams.timeout = timeout;
                postParams.url = postUrl;
                bkWorker.DoWork +=
                    delegate(object sender, DoWorkEventArgs args)
                    {
                        // The "as" cast yields null for any other argument type, and then no
                        // request is made.
                        PostParams pparams = args.Argument as PostParams;
                        if (pparams != null)
                            DoHttpSend(pparams.url, pparams.body, pparams.timeout, HttpSendMethod.POST, true);
                    };
                // DoWork runs on a thread-pool thread, so the post happens after this method
                // returns.
                bkWorker.RunWorkerAsync(postParams);
            }
            catch (Exception ex)
            {
                // Catches only failures while setting up the worker; exceptions thrown inside
                // DoWork do not reach here.
                Trace.TraceError("Exception: " + ex.Message);
            }
            finally
            {
                Trace.TraceInformation("Exiting HttpUtil.DoBackgroundPost");
            }
        }

        public static string DoHttpSend(string svrUrl, string payload, int timeout,
                                                  HttpSendMethod verb, bool sendAuthHeader = false)
        {
            string response = string.Empty;
            TraceMessage.Info("Entering FingerprintsProcessor.DoHttpSend");
            try
            {
                // Only an enum value cast from outside GET and POST reaches this branch.
                if (verb != HttpSendMethod.GET && verb != HttpSendMethod.POST)
                {
                    Trace.TraceError("FingerprintsProcessor.DoHttpSend - Only GET/ POST supported!");
                    return response;
                }

                string authHeader = string.Empty;
                if (sendAuthHeader)
                {
                    // When no token is available, the request is still sent, just without an
                    // Authorization header.
                    OAuthCredentials oauth = QIMWrapper.GetOauthToken();
                    if (oauth != null)
                    {
                        // The verb name, "GET" or "POST", is the method the signature is computed
                        // for.
                        authHeader = OAuthBase.GetOAuthHeader(new Uri(svrUrl), verb.ToString(),
                                    oauth.ConsumerKey, oauth.ConsumerKeySecret, oauth.AccessKey, oauth.AccessKeySecret);
                    }
                }
                // IF its GET, concat the params WITHOUT TRAILING & !
                if (verb == HttpSendMethod.GET)
                {
                    // Added with no separator, so for GET the payload must carry its own "?".
                    svrUrl += payload;
                }

                // create and populate the host
                WebRequest svrRequest = WebRequest.Create(svrUrl);
                svrRequest.Method = verb.ToString();
                // In milliseconds.
                svrRequest.Timeout = timeout;
                //If the string is empty or null, we skip adding AuthHeader (for beta rollout and first run cases)
                if (!string.IsNullOrEmpty(authHeader))
                {
                    svrRequest.Headers.Add(HttpRequestHeader.Authorization, authHeader);
                }

                // add the query params for post
                if (verb == HttpSendMethod.POST)
                {
                    byte[] requestBytes = Encoding.UTF8.GetBytes(payload);
                    svrRequest.ContentType = @"application/x-www-form-urlencoded";
                    // Set from the UTF-8 byte count rather than the character count, so "é" counts
                    // as 2.
                    svrRequest.ContentLength = requestBytes.Length;
                    Stream svrStream = svrRequest.GetRequestStream();
                    svrStream.Write(requestBytes, 0, requestBytes.Length);
                    svrStream.Close();
                }

                // Non-success status codes make GetResponse throw a WebException, which is caught
                // below and leaves the response empty.
                using (WebResponse svrResponse = svrRequest.GetResponse())
                {
                    Stream responseStream = svrResponse.GetResponseStream();
                    if (responseStream != null)
                    {
                        using (var reader = new StreamReader(responseStream))
                        {
                            response = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (IUSWrapperException ex)
            {
                // Other exception types are not caught here and propagate to the caller.
                TraceMessage.Error("IUS exception: " + ex.Message );
            }
            catch (WebException ex)
            {
                TraceMessage.Error("Web exception: " + ex.Message);
            }
            finally
            {
                TraceMessage.Info("Exiting FingerprintsProcessor.DoHttpSend");
            }
            return response;
        }
    }
}
