// Stand-in for QuickBooks' managed common libraries: tracing, the endpoint files (QBENV_<key>),
// the config engine (QBCONFIG_<section>_<key>) and OAuth 1.0 signing, handed on to RestSharp.
using System;
using System.Diagnostics;
using RestSharp;
using RestSharp.Authenticators;

namespace ManagedCommon.Utils.Tracing
{
    public static class TraceMessage
    {
        public static void Info(string message)
        {
            Trace.TraceInformation(message);
        }

        public static void Warning(string message)
        {
            Trace.TraceWarning(message);
        }

        public static void Error(string message)
        {
            Trace.TraceError(message);
        }
    }
}

namespace ManagedCommon.Utils
{
    public static class OAuthBase
    {
        public static string GetOAuthHeader(Uri uri, string method, string consumerKey, string consumerSecret,
                                            string accessKey, string accessSecret)
        {
            var client = new RestClient(uri.GetLeftPart(UriPartial.Authority));
            var request = new RestRequest(uri.PathAndQuery, (Method)Enum.Parse(typeof(Method), method));
            OAuth1Authenticator.ForProtectedResource(consumerKey, consumerSecret, accessKey, accessSecret)
                .Authenticate(client, request);
            return request.Parameters.Find(p => p.Name == "Authorization").Value.ToString();
        }
    }
}

namespace ManagedCommon.QBEnvironment
{
    public class QBEnvironment
    {
        public static QBEnvironment CreateQBEnvironment()
        {
            return new QBEnvironment();
        }

        public string ReadBaseURLForKey(string key)
        {
            return Environment.GetEnvironmentVariable("QBENV_" + key);
        }
    }
}

namespace ManagedConfigEngine
{
    public class ConfigEngine
    {
        public static readonly ConfigEngine Instance = new ConfigEngine();

        public string GetValue(string section, string key)
        {
            return Environment.GetEnvironmentVariable("QBCONFIG_" + section + "_" + key);
        }
    }
}
