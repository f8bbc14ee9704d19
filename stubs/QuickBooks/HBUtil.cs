// Stand-in for QuickBooks' company-file state (HBUtility): QB_ADMIN=false makes the user a
// non-admin, QB_SAMPLE_COMPANY=true opens a sample company. A message asked for is printed.
using System;

namespace HBUtility
{
    public static class HBUtil
    {
        public static bool IsAdmin(bool showMessage, string title, string message)
        {
            bool isAdmin = Environment.GetEnvironmentVariable("QB_ADMIN") != "false";
            if (showMessage && !isAdmin)
            {
                Console.WriteLine("QuickBooks message: " + title + ": " + message);
            }
            return isAdmin;
        }

        public static bool IsSampleCoFile(bool showMessage, string title, string message)
        {
            bool isSample = Environment.GetEnvironmentVariable("QB_SAMPLE_COMPANY") == "true";
            if (showMessage && isSample)
            {
                Console.WriteLine("QuickBooks message: " + title + ": " + message);
            }
            return isSample;
        }
    }
}
