/*
 * Fetches recommendations from a remote service and returns the raw response text, or an empty
 * string when there is nothing to send or the call fails. The constructor starts from built-in
 * host and resource defaults, replaces each with the environment's "FingerprintServerHost" and
 * "FingerprintServerResource" values when they are non-empty, and caches query parameters from the
 * native bridge. GetRecommendations joins host and resource into a URL and posts the cached or
 * caller-supplied parameters through HttpUtil.DoHttpSend with an OAuth header.
 */
using System;
using ManagedCommon.QBEnvironment;
using System.Runtime.InteropServices;
using ManagedCommon.Utils.Tracing;

namespace GenericServices
{
    /// <summary>
    /// This is a wrapper class for various Fingerprints repository operations
    /// </summary>
    public class FingerprintsProcessor
    {
        /// <summary>
        /// Both native functions are called with the Cdecl convention, and their strings are
        /// marshalled back as managed strings.
        /// </summary>
        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern String GetACEVariableValue(String aceVariable);

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern String GetQueryParamsForFP();

        private string _svrHost = @"https://recommendations.example/";
        private string _resource = @"v1/recommendations/contexts/QB2014/HomeBase";
        private string _queryParams = string.Empty;
        /// <summary>
        /// Milliseconds, passed through to WebRequest.Timeout.
        /// </summary>
        private const int FP_REQUEST_TIMEOUT = 5000;

        /// <summary>
        /// Supported response formats
        /// </summary>
        public enum RESPONSE_FORMAT
        {
            RESPONSE_AS_XML,
            RESPONSE_AS_JSON
        };

        /// <summary>
        /// Populate endpoint information from qbenvironment files
        /// </summary>
        public FingerprintsProcessor()
        {
            QBEnvironment qbEnvironment = QBEnvironment.CreateQBEnvironment();
            if (qbEnvironment != null)
            {
                string endpoint = qbEnvironment.ReadBaseURLForKey("FingerprintServerHost");
                if (!string.IsNullOrEmpty(endpoint))
                {
                    _svrHost = endpoint;
                }

                string resource = qbEnvironment.ReadBaseURLForKey("FingerprintServerResource");
                if (!string.IsNullOrEmpty(resource))
                {
                    _resource = resource;
                }
            }

            // Runs even when no environment object was created, so the cached parameters do not
            // depend on the endpoint lookup.
            _queryParams = FingerprintsProcessor.GetQueryParamsForFP();
        }

        /// <summary>
        /// Helper to return default query parameters
        /// </summary>
        /// <returns></returns>
        public string GetDefaultQueryParams()
        {
            return _queryParams;
        }        

        public string GetRecommendations( string authHeader = null, string queryParams = null, 
                                        RESPONSE_FORMAT fmt = RESPONSE_FORMAT.RESPONSE_AS_XML)
        {
            string response = string.Empty;
            TraceMessage.Info("Entering FingerprintsProcessor.GetRecommendations");
            try
            {
                // Only null falls back to the cached parameters; an explicit empty string is not
                // replaced and is posted as an empty body.
                if (queryParams == null)
                {
                    queryParams = _queryParams;
                    if (string.IsNullOrEmpty(queryParams))
                    {
                        TraceMessage.Warning("FingerprintsProcessor.GetRecommendations returned no recommendations!");
                        TraceMessage.Info("Exiting FingerprintsProcessor.GetRecommendations");
                        return string.Empty;
                    }
                }

                // Plain concatenation with no separator added, so the host must end with "/" or
                // the resource must start with one; the built-in host ends with "/".
                string recommendationsUrl = _svrHost + _resource;
                // XML is requested by appending "?as=xml"; JSON adds nothing to the URL.
                if (fmt == RESPONSE_FORMAT.RESPONSE_AS_XML)
                    recommendationsUrl += "?as=xml";

                // POST is the verb supported by fps and ics svrs!
                if (queryParams.EndsWith("&"))
                    queryParams = queryParams.TrimEnd(new char[]{'&'});

                // TrimEnd drops every trailing ampersand, so "a=1&b=2&&" is sent as "a=1&b=2".
                response = HttpUtil.DoHttpSend(recommendationsUrl, queryParams, FP_REQUEST_TIMEOUT, HttpUtil.HttpSendMethod.POST, true );
            }
            catch ( Exception ex )
            {
                // Also catches exceptions that DoHttpSend does not handle itself, and returns the
                // empty response.
                TraceMessage.Error("Exception: " + ex.Message);
            }
            finally
            {
                TraceMessage.Info("Exiting FingerprintsProcessor.GetRecommendations");
            }
            return response;
        }

    }
}
