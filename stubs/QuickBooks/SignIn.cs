// Stand-in for QuickBooks' sign-in (QIM, IUS and IAM): QB_OFFLINE=true takes QuickBooks offline,
// QB_OAUTH_TOKEN=consumerKey:consumerSecret:accessKey:accessSecret signs the user in.
using System;
using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes;

namespace LeftNavigationPane.MyApplications.Model
{
    public static class QIMWrapper
    {
        public static bool IsInternetConnectionAvailable()
        {
            return Environment.GetEnvironmentVariable("QB_OFFLINE") != "true";
        }

        public static OAuthCredentials GetOauthToken()
        {
            var token = Environment.GetEnvironmentVariable("QB_OAUTH_TOKEN");
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }
            var parts = token.Split(':');
            return new OAuthCredentials
            {
                ConsumerKey = parts[0],
                ConsumerKeySecret = parts[1],
                AccessKey = parts[2],
                AccessKeySecret = parts[3]
            };
        }
    }
}

namespace Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes
{
    public class OAuthCredentials
    {
        public string ConsumerKey { get; set; }
        public string ConsumerKeySecret { get; set; }
        public string AccessKey { get; set; }
        public string AccessKeySecret { get; set; }
    }
}

namespace IUSWrapper
{
    public class IUSWrapperException : Exception
    {
    }
}

namespace IPPLogin.Utils.Hydration
{
    public static class Hydration
    {
        /// <summary>
        /// Signed in: the url, which IAM would sign the user into; else empty
        /// </summary>
        public static string GetHydrationURLFromIAM(string url)
        {
            return LeftNavigationPane.MyApplications.Model.QIMWrapper.GetOauthToken() != null ? url : string.Empty;
        }
    }
}
