using System;
using System.Collections.Generic;
using System.Xml;
using LeftNavigationPane.MyApplications.Model;
using ManagedCommon.Utils.Tracing;
using HBServiceEngine;

namespace GenericServices
{
    /// <summary>
    /// Turns fingerprint recommendation XML into srvMetaData entries plus an action map keyed by
    /// recommendation id.
    /// </summary>
    public class FingerprintsXMLRecoProcessor
    {
        // We don't need to recommend a product that can be purchased through shopping cart.
        // So, let's filter out.
        private const string PAYROLL_RECOMMENDATION = "payroll";

		public FingerprintsXMLRecoProcessor()
        {
        }

		/// <summary>
		/// Returns true only if the whole document is processed. Entries are appended to the
		/// caller's collections, and on any exception both are cleared, including entries they held
		/// before. Null collections return false untouched.
		/// </summary>
		public Boolean TranslateFPRecommendations( string xmlRecomm, ref List<srvMetaData> srvMetaDataList, ref Dictionary<string, GenericServiceAppItemActions> itemActions)
        {
			Boolean bRetVal = false;
			TraceMessage.Info("Entering FingerprintsXMLRecoProcessor.TranslateFPRecommendations");
			if ( srvMetaDataList == null || itemActions == null )
				return bRetVal;

			try
            {
				XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlRecomm);
                XmlNodeList nodeList = doc.SelectNodes("recommendations/recommendation");
                foreach (XmlNode node in nodeList)
                {
					XmlNode nodeProduct = node.SelectSingleNode("product");
					// The match ignores case, so a product such as "Payroll Basic" is skipped.
					if ( nodeProduct != null && !nodeProduct.InnerText.ToLower().Contains(PAYROLL_RECOMMENDATION))
					{
						// Process the nodes
						srvMetaData data = new srvMetaData();
						// id, creative, action and url are read without null checks; a missing
						// element throws, which clears both collections.
						data.subTypeID = node.SelectSingleNode("id").InnerText;
						data.srvTextunderImage = nodeProduct.InnerText;
						data.srvText4Image = nodeProduct.InnerText;

						string creativePath = node.SelectSingleNode("creative").InnerText;
						// An empty creative path falls back to an icon looked up by product name.
						if ( !string.IsNullOrEmpty(creativePath))
							data.srvIcon = creativePath;
						else
							data.srvIcon = GenericServicesServiceImpl.IconPath(nodeProduct.InnerText, true);

						data.isBtnDisabled = false;

						//Assign priority for apps recommended on the apps desktop
						if (data.subTypeID == "PAYMENTS_SPA_RECOMMENDED_GS")
                        {
							data.priority = APP_PRIORITY.APP_PRIORITY_3;
                        }
						else if(data.subTypeID == "UPGRADE_TO_QBES_GS")
						{
							data.priority = APP_PRIORITY.APP_PRIORITY_9;
						}
						else
						{
							data.priority = APP_PRIORITY.APP_PRIORITY_DEFAULT;
						}
						srvMetaDataList.Add(data);

					    GenericServiceAppItemActions actions = new GenericServiceAppItemActions();
						actions.myAppAction = null;
						actions.recommendedAppAction = node.SelectSingleNode("action").InnerText;
						actions.subscribed = false;
						actions.FP_FeedbackUrl = node.SelectSingleNode("url").InnerText;
					
						// The indexer replaces an earlier action for a repeated id, while
						// srvMetaDataList gains a second entry.
						itemActions[data.subTypeID] = actions;
					}
                }
                // loop
                // if the product does not contain "payroll"
				// let's create a new srvMetaData with all the necessary fields and
				// a new item for itemActions mapping that product to an action.
                // we use creativePath = node.SelectSingleNode("creative").InnerText;
                //     to get the icon
                //         action to get the url
                bRetVal = true;
            }
            catch (Exception e)
            {
				//clear all content from input params
				itemActions.Clear();
				srvMetaDataList.Clear();
				TraceMessage.Error("Exception translating FP recommendations into srvMetaData: " + e.Message);
            }
            finally
            {
				TraceMessage.Info("Exiting FingerprintsXMLRecoProcessor.TranslateFPRecommendations");
            }
            return bRetVal;
        }
    }
}
