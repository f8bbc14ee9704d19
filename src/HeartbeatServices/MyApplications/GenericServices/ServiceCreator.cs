// This file is the ServiceCreator for the GenericServicing of HomeBase.
// It basically implements the IQBServiceCreator interface and returns an object
// of type GenericServicesServiceImpl when called.
using HBServiceEngine;

namespace HBAttachServices
{
    public class ServiceCreator : IQBServiceCreator
    {
        #region IQBServiceCreator Members

        /// <summary>
        /// Every call returns a new instance; nothing is cached or shared.
        /// </summary>
        public IQBService CreateService()
        {
            return new GenericServices.GenericServicesServiceImpl();
        }

        #endregion
    }
}
