// Stand-in for QuickBooks' HomeBase engine (HBServiceEngine): the service contract and the
// proxy through which a service asks QuickBooks to act. QuickBooks is not here: what it is
// asked to do is printed on standard output.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace HBServiceEngine
{
    public enum APP_PRIORITY
    {
        APP_UNKNOWN,
        APP_PRIORITY_3,
        APP_PRIORITY_9,
        APP_PRIORITY_DEFAULT
    }

    public enum SERVICE_STATUS
    {
        SERVICE_STATUS_SUCCESS,
        SERVICE_STATUS_FAILURE,
        SERVICE_STATUS_CANCELLED
    }

    /// <summary>
    /// One tile of HomeBase's "My Apps"
    /// </summary>
    public class srvMetaData
    {
        public string serviceID;
        public string subTypeID;
        public APP_PRIORITY priority;
        public bool isSubscribed;
        public bool isBtnDisabled;
        public string srvText4Image;
        public string srvTextunderImage;
        public string srvIcon;
    }

    public delegate void WorkCompletedCallBack(List<srvMetaData> srvMetaDataList);

    public interface IQBService
    {
        void Init(WorkCompletedCallBack callback);
        void UnInit();
        SERVICE_STATUS Execute(string subTypeId);
        bool AppCardProceed(string subtypeid, string itemRefNum, string xmldata);
        System.Windows.Controls.UserControl GetBuyUserControl(string subtypeid);
    }

    public interface IQBServiceCreator
    {
        IQBService CreateService();
    }

    public abstract class BasicServiceImpl : IQBService
    {
        protected readonly object CallbackLock = new object();
        protected WorkCompletedCallBack m_callback;
        protected List<srvMetaData> srvmetadatalist = new List<srvMetaData>();
        protected string SERVICEID;

        /// <summary>
        /// The app card that HomeBase shows for a tile, when it shows one
        /// </summary>
        public Form srvAppCard { get; set; }

        public abstract void UpdateServiceData();
        public abstract SERVICE_STATUS Execute(string subTypeId);
        public abstract bool AppCardProceed(string subtypeid, string itemRefNum, string xmldata);
        public abstract System.Windows.Controls.UserControl GetBuyUserControl(string subtypeid);

        public virtual void Init(WorkCompletedCallBack callback)
        {
            lock (CallbackLock)
            {
                m_callback = callback;
            }
        }

        public virtual void UnInit()
        {
            lock (CallbackLock)
            {
                m_callback = null;
            }
        }
    }

    public class ProxyToQb
    {
        /// <summary>
        /// ACE expressions that a test has made true. Subscriptions are paid features:
        /// nothing else marks one true.
        /// </summary>
        public static readonly HashSet<string> TrueAceExpressions = new HashSet<string>();

        public bool EvaluateAceExpression(string expression)
        {
            return expression == "true" || TrueAceExpressions.Contains(expression);
        }

        public void ProcessQBCommand(string command, bool wait)
        {
            Console.WriteLine("QuickBooks command: " + command);
        }

        public void LaunchQBInternalBrowser(string url, string title)
        {
            Console.WriteLine("QuickBooks internal browser: " + url);
        }
    }
}
