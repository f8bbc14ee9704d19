/*
 * Builds the list of service tiles for a home-screen panel and launches the matching action when a
 * tile is chosen. Init or UpdateServiceData clears earlier state and starts a short one-shot timer
 * whose tick runs Load. Load first takes optional fingerprints recommendations, then adds items
 * from GenericServicesConfig.xml whose eligibility expression passes, and records a
 * GenericServiceAppItemActions entry per subtype ID in the shared itemActions dictionary. It then
 * hands the combined list to the registered callback. Execute later looks up that dictionary by
 * subtype ID, applies admin and sample-file gates, and opens either a hydrated URL, a browser
 * command or the configured action.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using HBServiceEngine;
using ManagedCommon.Utils;
using ManagedCommon.Utils.Tracing;
using ManagedCommon.QBEnvironment;
using System.Xml;
using System.Runtime.InteropServices;
using ManagedConfigEngine;

namespace GenericServices
{
    /// <summary>
    /// ServiceImpl class which will be called by each service to launch XYZ app
    /// Behavior of this class decided by SubtypeID
    /// ItemActions config file should have the contents like myApp URL and recommended app url
    /// </summary>
    public class GenericServicesServiceImpl : BasicServiceImpl
    {
        #region Private variables

        private const string APP_MAJOR_VER = "Application.MajorVersion";
        private const string APP_REL_NUM = "Application.ReleaseNumber";

        /// <summary>
        /// Maps subtype ID to its launch data. It is null until Load runs and after Cleanup, and
        /// Load replaces it outright with the fingerprints dictionary when translation succeeds.
        /// </summary>
        private Dictionary<string, GenericServiceAppItemActions> itemActions;
        /// <summary>
        /// One-shot timer that defers Load by 500 ms; Load stops and disposes it on its first tick.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Items built from GenericServicesConfig.xml during Load; they are appended to
        /// srvmetadatalist after any fingerprints items.
        /// </summary>
        private List<srvMetaData> _myAppList;
        private List<srvMetaData> _fpAppList;
        /// <summary>
        /// Matched as a substring of a tile title in IconPath.
        /// </summary>
        private static string WORD_QUICKBOOKS_TSHEETS_ELITE = "QuickBooks Time Elite";

        #endregion

        #region DLLImports

        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void TrackHomeBaseGenSvcsUsage(string eventData);
        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern void TrackHomeBaseFingerprintsUsage(string eventData);
        [DllImport("FeaturesBridge.DLL")]
        public static extern int GetQBDataPrivateProfileInt(string KeySection, string KeyName);
        [DllImport("FeaturesBridge.DLL", CallingConvention = CallingConvention.Cdecl)]
        public static extern string GetACEVariableValue(string aceVariable);

        #endregion

        /// <summary>
        /// Query parameters from the fingerprints processor, posted as the body to an item's
        /// FP_FeedbackUrl when that item is executed; reset to empty by Cleanup.
        /// </summary>
        private string strFPFeedback = string.Empty;

        public GenericServicesServiceImpl()
        {
            try
            {
                _myAppList = new List<srvMetaData>();
                _fpAppList = new List<srvMetaData>();
            }
            catch (Exception ex)
            {
                TraceMessage.Error("Error loading Generic Service Module(s): " + ex.Message);
            }
        }

        /// <summary>
        /// Clears all loaded state, then schedules Load through a 500 ms timer rather than loading
        /// inline, so the callback is invoked later from the timer tick.
        /// </summary>
        public override void UpdateServiceData()
        {
            try
            {
                Cleanup();
                _timer = new Timer();
                _timer.Interval = 500;
                _timer.Tick += Load;
                _timer.Start();
            }
            catch (Exception exceptionInfo)
            {
                TraceMessage.Error("Error in updating ServiceData - Generic Service Module(s): " + exceptionInfo.Message);
            }
        }

        /// <summary>
        /// Called when the service is initialized. Expected to do a one-time initialization of its data.
        /// These could be called multiple times when UpdateServiceData() is called.
        /// </summary>
        /// <param name="callback">WorkCompletedCallBack.  To be called after the init is done.</param>
        public override void Init(WorkCompletedCallBack callback)
        {
            // base.Init runs first so the callback it receives is in place before Load later reads
            // m_callback under CallbackLock.
            base.Init(callback);
            UpdateServiceData();
        }

        public override void UnInit()
        {
            // Drops the tile list, both item lists, the action map and the feedback string after
            // the base class uninitialises.
            base.UnInit();
            Cleanup();
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        private void Cleanup()
        {
            srvmetadatalist.Clear();
            _myAppList.Clear();
            _fpAppList.Clear();

            // Null-conditional because itemActions is null until Load has run once.
            itemActions?.Clear();
            itemActions = null;

            strFPFeedback = string.Empty;
        }

        /// <summary>
        /// Timer tick handler that builds all tile data and delivers it to the callback. Any
        /// exception outside the fingerprints block, such as a missing config file, a message
        /// without a Name attribute or a missing required child node, ends the whole load in the
        /// outer catch, and the callback is then not invoked.
        /// </summary>
        private void Load(object sender, EventArgs e)
        {
            try
            {
                // Stop and dispose first so the handler runs only once per UpdateServiceData.
                _timer.Stop();
                _timer.Dispose();
                // Starts empty, so if fingerprints processing is off or fails, every XML item goes
                // through the full eligibility checks below.
                itemActions = new Dictionary<string, GenericServiceAppItemActions>();
                SERVICEID = "GenericServices";
                var strFpXML = string.Empty;
                var executingAssemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var fpSwitchPath = executingAssemblyDirectory + "\\" + "FP_Switch.xml";

                if (!IsFPProcessingEnabled(fpSwitchPath))
                {
                    TraceMessage.Info("Fingerprints recommendation NOT consumed");
                }
                else
                {
                    // The fingerprints path is skipped when the Platform/ExcludeFingerprints
                    // profile value is exactly 1; any other value, including 0, lets it run.
                    if (GetQBDataPrivateProfileInt("Platform", "ExcludeFingerprints") != 1)
                    {
                        try
                        {
                            FingerprintsProcessor objFPP = new FingerprintsProcessor();
                            strFpXML = objFPP.GetRecommendations(null, null, FingerprintsProcessor.RESPONSE_FORMAT.RESPONSE_AS_XML);
                            strFPFeedback = objFPP.GetDefaultQueryParams();
                            // Logs the raw recommendation XML only when
                            // Platform/DumpFingerprintsRecommendations is 1.
                            if (GetQBDataPrivateProfileInt("Platform", "DumpFingerprintsRecommendations") == 1)
                            {
                                TraceMessage.Info(strFpXML);
                            }

                            List<srvMetaData> listSrvMetaData = new List<srvMetaData>();
                            var fpItemActions = new Dictionary<string, GenericServiceAppItemActions>();

                            // Only when the XML is non-empty and translation returns true are the
                            // translated items added and their actions adopted; otherwise both
                            // temporary collections are thrown away.
                            if (!string.IsNullOrEmpty(strFpXML) &&
                                new FingerprintsXMLRecoProcessor().TranslateFPRecommendations(strFpXML, ref listSrvMetaData, ref fpItemActions))
                            {
                                srvmetadatalist.AddRange(listSrvMetaData);
                                itemActions = fpItemActions;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A fingerprints failure is logged and loading continues with the XML
                            // configuration only.
                            TraceMessage.Error("Exception in fetching Fingerprints recommendations, proceeding with XML. Details: " + ex.Message);
                        }
                    }
                }

                var xmlPath = executingAssemblyDirectory + "\\" + "GenericServicesConfig.xml";

                var configXml = new XmlDocument();
                configXml.Load(xmlPath);

                var proxy = new ProxyToQb();
                proxy.EvaluateAceExpression("PaymentServices.UserHasPaaf == true");

                // Each Message node under ItemConfiguration/ItemList becomes one tile. Names
                // already present from fingerprints are skipped, so a fingerprints item takes
                // precedence over an XML item with the same Name.
                foreach (XmlNode itemNode in configXml.SelectNodes("ItemConfiguration/ItemList/Message"))
                {
                    if (itemActions.ContainsKey(itemNode.Attributes["Name"].Value))
                    {
                        continue;
                    }

                    // AppEligibilityCheck decides whether the item appears at all;
                    // AppEnablementCheck below decides whether it shows as subscribed or
                    // recommended.
                    var appEligibilityCheck = itemNode.SelectSingleNode("AppEligibilityCheck").InnerText;
                    bool itemHasAce = proxy.EvaluateAceExpression(appEligibilityCheck);
                    if (!itemHasAce)
                    {
                        continue;
                    }

                    string appEnablementCheck = itemNode.SelectSingleNode("AppEnablementCheck").InnerText;
                    string msgText = string.Empty;
                    string msgDescripton = string.Empty;
                    var recommendedAppAction = itemNode.SelectSingleNode("RecommendedAppAction").InnerText;
                    var myAppAction = itemNode.SelectSingleNode("MyAppAction").InnerText;
                    var icon = itemNode.SelectSingleNode("Icon").InnerText;
                    var appPriority = itemNode.SelectSingleNode("AppPriority").InnerText;

                    srvMetaData serviceItem = new srvMetaData();
                    serviceItem.serviceID = SERVICEID;
                    serviceItem.subTypeID = itemNode.Attributes["Name"].Value;
                    GenericServiceAppItemActions itemAction;
                    try
                    {
                        // Case-insensitive parse, so for example "app_unknown" yields APP_UNKNOWN;
                        // an empty or unknown value throws and falls back to APP_UNKNOWN.
                        serviceItem.priority = (APP_PRIORITY)Enum.Parse(typeof(APP_PRIORITY), appPriority, true);
                    }
                    catch (Exception ex)
                    {
                        TraceMessage.Error("Error initializing priority for APP in Generic Service Module: " + ex.Message);
                        serviceItem.priority = APP_PRIORITY.APP_UNKNOWN;
                    }

                    serviceItem.isSubscribed = proxy.EvaluateAceExpression(appEnablementCheck);

                    msgText = itemNode.SelectSingleNode("MessageText").InnerText;
                    msgDescripton = itemNode.SelectSingleNode("Description").InnerText;

                    // For a recommended (not subscribed) item, the optional MessageTextRecommended
                    // and DescriptionRecommended nodes replace the default text when present.
                    if (serviceItem.isSubscribed == false)
                    {
                        var recommendedNode = itemNode.SelectSingleNode("MessageTextRecommended");
                        if (recommendedNode != null)
                        {
                            msgText = itemNode.SelectSingleNode("MessageTextRecommended").InnerText;
                        }

                        recommendedNode = itemNode.SelectSingleNode("DescriptionRecommended");

                        if (recommendedNode != null)
                        {
                            msgDescripton = itemNode.SelectSingleNode("DescriptionRecommended").InnerText;
                        }
                    }

                    serviceItem.isBtnDisabled = false;
                    serviceItem.srvText4Image = msgText;
                    serviceItem.srvTextunderImage = msgDescripton;
                    // If none are defined, fall back to defaults
                    if (string.IsNullOrEmpty(icon))
                    {
                        // The default icon is looked up from the message text with isActive true,
                        // so the active image variant is always chosen here.
                        serviceItem.srvIcon = IconPath(msgText, true);
                    }
                    else
                    {
                        serviceItem.srvIcon = icon;
                    }
                    _myAppList.Add(serviceItem);
                    itemAction = new GenericServiceAppItemActions();
                    itemAction.myAppAction = myAppAction;
                    itemAction.recommendedAppAction = recommendedAppAction;
                    // Subscribed state is stored on the action so Execute can pick myAppAction or
                    // recommendedAppAction without re-evaluating the expression.
                    itemAction.subscribed = serviceItem.isSubscribed;
                    // MyAppHydratedUrl is optional; when absent hydratedUrl stays null and
                    // getAppUrl can still supply an endpoint override.
                    var hydratedMyAppUrlNode = itemNode.SelectSingleNode("MyAppHydratedUrl");
                    if (hydratedMyAppUrlNode != null)
                    {
                        itemAction.hydratedUrl = itemNode.SelectSingleNode("MyAppHydratedUrl").InnerText;
                    }
                    // Indexer assignment rather than Add; the ContainsKey check above already kept
                    // duplicates of fingerprints items out.
                    itemActions[serviceItem.subTypeID] = itemAction;
                }

                // Fingerprints items come first in the delivered list, followed by the XML items
                // in document order.
                srvmetadatalist.AddRange(_myAppList);

                WorkCompletedCallBack cb = null;
                // The callback is read under the lock and invoked outside it, so the callback runs
                // without holding CallbackLock.
                lock (CallbackLock)
                {
                    cb = m_callback;
                }
                cb?.Invoke(srvmetadatalist);
            }
            catch (Exception ex)
            {
                TraceMessage.Error("Error initializing Generic Service Module(s): " + ex.Message);
            }
            finally
            {
                TraceMessage.Info("END GenericServicesServiceImpl.GenericServicesServiceImpl");
            }
        }

        /// <summary>
        /// Returns true only when the root element's text, after trimming, is exactly "true"
        /// (case-sensitive): " true " passes, "True" does not. A missing or malformed file is
        /// logged and treated as off.
        /// </summary>
        private bool IsFPProcessingEnabled(string xml)
        {
            try
            {
                var switchXml = new XmlDocument();
                switchXml.Load(xml);
                return switchXml.DocumentElement.InnerText.Trim() == "true";
            }
            catch (Exception ex)
            {
                TraceMessage.Info("Fingerprints switch not read, recommendations off: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Method to return the service/product Icon
        /// </summary>
        public static string IconPath(string tileTitle, bool isActive)
        {
            var imagePath = string.Empty;
            if (tileTitle.Contains("Credit Cards"))
            {
                imagePath = "/GenericServices;component/res/ac_accept_cc.png";
            }
            else if (tileTitle.Contains("Intuit Payment Network"))
            {
                imagePath = "/GenericServices;component/res/ac_payment_network.png";
            }
            else if (tileTitle.Contains("eChecks"))
            {
                imagePath = "/GenericServices;component/res/ac_echecks.png";
            }
            else if (tileTitle.Contains("Unlock from Pro to Premier"))
            {
                imagePath = "/GenericServices;component/res/ac_unlock_premier.png";
            }
            else if (tileTitle.Contains("Add a Seat"))
            {
                imagePath = "/GenericServices;component/res/add_seat.png";
            }
            else if (tileTitle.Contains("QuickBooks Enterprise Solutions"))
            {
                imagePath = "/GenericServices;component/res/ac_QBES.png";
            }
            else if (tileTitle.Contains("Advanced Inventory"))
            {
                if (isActive)
                {
                    imagePath = "/GenericServices;component/res/ac_advanced_inventory.png";
                }
                else
                {
                    imagePath = "/GenericServices;component/res/ac_advanced_inventory_pending.png";
                }
            }
            else if (tileTitle.Contains("QuickBooks Email"))
            {
                if (isActive)
                {
                    imagePath = "/GenericServices;component/res/ac_qb_email.png";
                }
                else
                {
                    imagePath = "/GenericServices;component/res/ac_qb_email_pending.png";
                }
            }
            else if (tileTitle.Contains("Full Service Plan"))
            {
                if (isActive)
                {
                    imagePath = "/GenericServices;component/res/ac_full_service_plan.png";
                }
                else
                {
                    imagePath = "/GenericServices;component/res/ac_full_service_plan_pending.png";
                }
            }
            else if (tileTitle.Contains("Copy File Transfer"))
            {
                if (isActive)
                {
                    imagePath = "/GenericServices;component/res/ac_accopy_file_transfer.png";
                }
                else
                {
                    imagePath = "/GenericServices;component/res/ac_accopy_file_transfer_pending.png";
                }
            }
            else if (tileTitle.Contains("ProAdvisor Program"))
            {
                if (isActive)
                {
                    imagePath = "/GenericServices;component/res/ac_pro_advisor.png";
                }
                else
                {
                    imagePath = "/GenericServices;component/res/ac_pro_advisor_pending.png";
                }
            }
            else if (tileTitle.Contains("Resellers Program"))
            {
                if (isActive)
                {
                    imagePath = "/GenericServices;component/res/ac_ISP.png";
                }
                else
                {
                    imagePath = "/GenericServices;component/res/ac_ISP_pending.png";
                }
            }
            else if (tileTitle.Contains("My Account"))
            {
                imagePath = "/GenericServices;component/res/ac_my_account.png";
            }
            else if (tileTitle.Contains("Custom Advanced Report"))
            {
                imagePath = "/GenericServices;component/res/ac_COR.png";
            }
            else if (tileTitle.Contains("Advanced Pricing"))
            {
                imagePath = "/GenericServices;component/res/ac_advanced_pricing.png";
            }
            else if (tileTitle.Contains("Advanced Reporting"))
            {
                imagePath = "/GenericServices;component/res/ac_advanced_reporting.png";
            }
            else if (tileTitle.Contains(WORD_QUICKBOOKS_TSHEETS_ELITE))
            {
                imagePath = "/GenericServices;component/res/QBTime_Activated.png";
            }
            else if (tileTitle.Contains("CRM"))
            {
                imagePath = "/GenericServices;component/res/crm_active.png";
            }
            else if (tileTitle.Contains("ECOM"))
            {
                imagePath = "/GenericServices;component/res/ecommerce_active.png";
            }

            return imagePath;
        }

        /// <summary>
        /// Execute the command
        /// </summary>
        /// <param name="subTypeId">subTypeId derived from XML configuration</param>
        /// <returns>Success or Failed</returns>
        public override SERVICE_STATUS Execute(string subTypeId)
        {
            try
            {
                TraceMessage.Info("BEGIN GenericServicesServiceImpl.Execute");
                ProxyToQb proxy = new ProxyToQb();
                string command = string.Empty;
                var isHydrated = false;
                GenericServiceAppItemActions action = itemActions[subTypeId];
                // The admin gate for these three subtype IDs applies only when the item is
                // subscribed; recommended items skip it.
                if (action.subscribed)
                {
                    if (subTypeId == "PURCHASE_ACFT_GS" || subTypeId == "PURCHASE_PAP_GS"
                        || subTypeId == "PURCHASE_ISP_BEL_GS")
                    {
                        if (HBUtility.HBUtil.IsAdmin(true, "My Account",
                            "Sorry, only the QuickBooks Administrator can see this information.\n" +
                            "Please ask your Admin to sign in for you.") == false)
                        {
                            return SERVICE_STATUS.SERVICE_STATUS_CANCELLED;
                        }
                    }
                }
                // Any subtype containing "CRM" in any letter case is gated: the sample-file check
                // comes first, then the admin check, each showing a CRM-specific message through
                // the helper before cancelling.
                if (subTypeId.ToUpper().Contains("CRM"))
                {
                    if (HBUtility.HBUtil.IsSampleCoFile(false, "Feature Activation",
                        "This feature is not available in a sample company file"))
                    {
                        validateIsSampleCFAndMessage("CRM");
                        return SERVICE_STATUS.SERVICE_STATUS_CANCELLED;
                    }
                    if (HBUtility.HBUtil.IsAdmin(false, "My Account",
                           "Sorry, only the QuickBooks Administrator can see this information.\n" +
                           "Please ask your Admin to sign in for you.") == false)
                    {
                        validateIsAdminAndMessage("CRM");
                        return SERVICE_STATUS.SERVICE_STATUS_CANCELLED;
                    }
                }
                // Unlike CRM, the ECOM gate matches this one subtype ID exactly.
                if (subTypeId.Equals("DIAMOND_ECOMAddOn_INTEGRATE_NOTENTITLED_GS"))
                {
                    if (HBUtility.HBUtil.IsAdmin(false, "My Account",
                           "Sorry, only the QuickBooks Administrator can see this information.\n" +
                           "Please ask your Admin to sign in for you.") == false)
                    {
                        validateIsAdminAndMessage("ECOM");
                        return SERVICE_STATUS.SERVICE_STATUS_CANCELLED;
                    }
                }
                if (LeftNavigationPane.MyApplications.Model.QIMWrapper.IsInternetConnectionAvailable() == true)
                {

                    // isHydrated is set by getAppUrl only when the identity service returned a
                    // hydrated URL; it decides between the internal browser and the qbbrowser
                    // command below.
                    string appUrl = getAppUrl(subTypeId, action, ref isHydrated);

                    // For a subscribed subtype "X" this yields "HomeBase UI: MainApp = Generic
                    // Services, AppName = X, State = Subscribed".
                    string eventDataForFeaturesBridge = string.Format(
                        "HomeBase UI: MainApp = Generic Services, AppName = {0}, State = {1}", subTypeId,
                        (action.subscribed ? "Subscribed" : "Recommended"));

                    TrackHomeBaseGenSvcsUsage(eventDataForFeaturesBridge);

                    // Items built from the XML loop never set FP_FeedbackUrl, so this feedback
                    // post and fingerprints tracking happen only for actions that arrived with a
                    // feedback URL, which in Load means the translated fingerprints actions.
                    if (!string.IsNullOrEmpty(action.FP_FeedbackUrl))
                    {
                        HttpUtil.DoBackgroundPost(action.FP_FeedbackUrl, strFPFeedback, 5000);
                        TrackHomeBaseFingerprintsUsage(eventDataForFeaturesBridge);
                    }

                    if (!string.IsNullOrEmpty(appUrl))
                    {
                        if (isHydrated)
                        {
                            proxy.LaunchQBInternalBrowser(appUrl, string.Empty);
                        }
                        else
                        {
                            // A non-hydrated URL, such as a plain MyAppHydratedUrl or an endpoint
                            // override the identity service did not hydrate, is opened through the
                            // full-size browser command with the URL bar hidden.
                            command = "qbw:qbbrowser?url=" + appUrl + "&BrowserSize=FullClient&HideURL=y";
                            proxy.ProcessQBCommand(command, false);
                        }
                    }
                    else
                    {
                        // With no URL, the stored command is chosen by subscription state; an
                        // empty command ends in FAILURE.
                        command = action.subscribed ? itemActions[subTypeId].myAppAction : itemActions[subTypeId].recommendedAppAction;
                        if (string.IsNullOrEmpty(command))
                        {
                            TraceMessage.Error("No Action could be found for the subTypeId passed: " + subTypeId);
                            return SERVICE_STATUS.SERVICE_STATUS_FAILURE;
                        }

                        proxy.ProcessQBCommand(command, false);
                    }
                }
                else
                {
                    // Without an internet connection an offline page is shown instead, found one
                    // directory above the assembly's code base under Common/resources.
                    string LocalFilePath =
                                Path.GetDirectoryName(
                                    Assembly.GetExecutingAssembly().GetName().CodeBase);
                    command = "qbw:appcardbrowser?url=" + string.Format("{0}/../Common/resources/Offline.html", LocalFilePath);
                    proxy.ProcessQBCommand(command, false);
                }
            }
            catch (Exception ex)
            {
                TraceMessage.Error("Error in Generic Services :: Execute" + ex.Message);
            }
            finally
            {
                TraceMessage.Info("END GenericServicesServiceImpl.Execute");
            }
            return SERVICE_STATUS.SERVICE_STATUS_SUCCESS;
        }

        /// <summary>
        /// Hydrates Service Url through IAM and checks for pre-prod endpoint url in cloudservices_endpoints.xml.
        /// </summary>
        /// <param name="subTypeId"></param>
        /// <returns>hydrated app url</returns>
        private static string getAppUrl(string subTypeId, GenericServiceAppItemActions itemAction, ref bool isHydrated)
        {
            string cs_endpointUrl = string.Empty;
            string iamHydAppUrl = string.Empty;
            string itemActionKey = string.Empty;
            string myAppHydratedUrl = itemAction.hydratedUrl;
            try
            {
                var qbEnvironment = QBEnvironment.CreateQBEnvironment();

                if (qbEnvironment != null)
                {
                    // Subscribed and recommended states can point at different endpoints because
                    // the key differs by the suffix.
                    itemActionKey = itemAction.subscribed ? subTypeId : subTypeId + "_RECOMMENDEDAPP";

                    cs_endpointUrl = qbEnvironment.ReadBaseURLForKey(itemActionKey);
                    if (!string.IsNullOrEmpty(cs_endpointUrl))
                    {
                        TraceMessage.Info("Retrieved preProd url from cloudservices_endpoint.xml : " + cs_endpointUrl + "for subTypeId :" + subTypeId);
                        myAppHydratedUrl = cs_endpointUrl;
                    }
                }
                // Hydration is attempted only for a non-empty URL, so an item with neither
                // hydratedUrl nor an endpoint returns null or empty and Execute falls back to the
                // stored command.
                if (!string.IsNullOrEmpty(myAppHydratedUrl))
                {
                    iamHydAppUrl = IPPLogin.Utils.Hydration.Hydration.GetHydrationURLFromIAM(myAppHydratedUrl);
                    if (!string.IsNullOrEmpty(iamHydAppUrl))
                    {
                        // isHydrated turns true only here; an endpoint override alone leaves it
                        // false.
                        isHydrated = true;
                        myAppHydratedUrl = iamHydAppUrl;
                        TraceMessage.Info("Retrieved iamHydrated url from from Hydration.GetHydrationURLFromIAM()");
                    }
                }
            }
            catch (Exception ex)
            {
                TraceMessage.Error("Error in Generic Services :: getAppUrl" + ex.Message);
            }

            return myAppHydratedUrl;
        }

        /// <summary>
        /// Launching the feature from appcard
        /// </summary>
        /// <param name="subtypeid"></param>
        /// <param name="itemRefNum"></param>
        /// <param name="xmldata"></param>
        /// <returns></returns>
        public override bool AppCardProceed(string subtypeid, string itemRefNum, string xmldata)
        {
            // Records the proceed event, hides the app card when one exists and always reports
            // success; itemRefNum and xmldata are not read.
            TrackHomeBaseGenSvcsUsage("Generic Service App - AppCard proceed stage for " + subtypeid);
            if (null != srvAppCard)
                srvAppCard.Hide();
            return true;
        }

        public override System.Windows.Controls.UserControl GetBuyUserControl(string subtypeid)
        {
            // Returns a new control on each call; subtypeid does not affect the result.
            return new HBAttachServices.ServiceUserControl();
        }

        /// <summary>
        /// Shows the non-admin message for a cancelled launch by calling IsAdmin again with true
        /// and custom text; the result is ignored. CRM text comes from the CRM config section with
        /// built-in defaults when a value is empty, while ECOM uses fixed text. Other subtypes do
        /// nothing.
        /// </summary>
        private void validateIsAdminAndMessage(string subtype)
        {
            if (subtype.Equals("CRM"))
            {
                var msgTitle = ConfigEngine.Instance.GetValue("CRM", "NonAdminLaunchMessageTitle");
                if (string.IsNullOrEmpty(msgTitle))
                {
                    msgTitle = "CRM Connector";
                }
                var message = ConfigEngine.Instance.GetValue("CRM", "NonAdminLaunchMessage");
                if (string.IsNullOrEmpty(message))
                {
                    message = "Only an admin can enable the service at the moment.";
                }
                HBUtility.HBUtil.IsAdmin(true, msgTitle, message);
            }
            else if (subtype.Equals("ECOM"))
            {
                var msgTitle = "ECommerce";
                var message = "Only an admin can enable the service at the moment.";
                HBUtility.HBUtil.IsAdmin(true, msgTitle, message);
            }
        }

        /// <summary>
        /// Shows the sample-company-file message for CRM using config text, falling back to
        /// built-in defaults when a value is empty; any other subtype does nothing and the check
        /// result is ignored.
        /// </summary>
        private void validateIsSampleCFAndMessage(string subtype)
        {
            if (subtype.Equals("CRM"))
            {
                var msgTitle = ConfigEngine.Instance.GetValue("CRM", "SampleCFMessageTitle");
                if (string.IsNullOrEmpty(msgTitle))
                {
                    msgTitle = "CRM Connector";
                }
                var message = ConfigEngine.Instance.GetValue("CRM", "SampleCFMessageBody");
                if (string.IsNullOrEmpty(message))
                {
                    message = "This feature is not available in a sample company file.";
                }
                HBUtility.HBUtil.IsSampleCoFile(true, msgTitle, message);
            }
        }
    }

    /// <summary>
    /// Launch data kept per subtype ID. As a struct it is stored and read by value, so Execute
    /// works on its own copy of the entry.
    /// </summary>
    public struct GenericServiceAppItemActions
    {
        /// <summary>
        /// Command run when the item is subscribed and no URL is resolved.
        /// </summary>
        public string myAppAction;
        /// <summary>
        /// Command run when the item is not subscribed and no URL is resolved.
        /// </summary>
        public string recommendedAppAction;
        /// <summary>
        /// Result of the enablement check at load time; chooses the command, the endpoint key and
        /// the tracked state.
        /// </summary>
        public bool subscribed;
        /// <summary>
        /// Target of the background feedback post; only set on entries that do not come from the
        /// XML loop.
        /// </summary>
        public string FP_FeedbackUrl;
        /// <summary>
        /// Base URL passed to getAppUrl, taken from the optional MyAppHydratedUrl node.
        /// </summary>
        public string hydratedUrl;
    }
}
