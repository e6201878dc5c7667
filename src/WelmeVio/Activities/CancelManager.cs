using System;
using System.Collections.Generic;

namespace WelmeVio.Activities
{
    /// <summary>
    /// Used to create a 1:n relationship with a set of activities that should be able to be cancelled.
    /// </summary>
    /// <remarks>
    /// This sets / controls all IGetCancelProperty objects registered to this CancelManager.
    /// </remarks>
    [Serializable]
    public class CancelManager : IGetCancelProperty, ICancelManager
    {
        /// <summary>
        /// Sets the CancelEnabled property of all IGetCancelProperty
        /// objects registered to this CancelManager.
        /// </summary>
        public bool CancelEnabled
        {
            // Applies only to cancellers registered at the time of the call.
            set
            {
                foreach (IGetCancelProperty cancelProvider in cancellers)
                {
                    cancelProvider.CancelEnabled = value;
                }
            }
        }

        /// <summary>
        /// Gets whether the Cancelled property of any IGetCancelProperty objects
        /// registered to this CancelManager are true.
        /// </summary>
        public bool Cancelled
        {
            get
            {
                // Any single cancelled provider makes the whole group count as cancelled; an empty
                // list gives false.
                foreach (IGetCancelProperty cancelProvider in cancellers)
                {
                    if (cancelProvider.Cancelled) return (true);
                }
                return (false);
            }
        }

        /// <summary>
        /// Acknowledges (or sets) that that all IGetCancelProperty objects registered to this
        /// CancelManager are cancelling synchronously with this application.
        /// </summary>
        public bool CancelAcknowledged
        {
            set
            {
                foreach (IGetCancelProperty cancelProvider in cancellers)
                {
                    cancelProvider.CancelAcknowledged = value;
                }
            }
        }

        /// <summary>
        /// Plain List with no locking; registering or unregistering during one of the loops above
        /// throws.
        /// </summary>
        private List<IGetCancelProperty> cancellers = new List<IGetCancelProperty>();

        /// <summary>
        /// A "registration" method to list a canceller that is to be controlled.
        /// </summary>
        /// <param name="canceller">An IGetCancelProperty object to control.</param>
        public void RegisterCanceller(IGetCancelProperty canceller)
        {
            // Duplicates are not rejected, so a canceller added twice is set twice.
            this.cancellers.Add(canceller);
        }

        /// <summary>
        /// A "de-registration" method to stop controlling a particular IGetCancelProperty.
        /// </summary>
        /// <param name="canceller">The IGetCancelProperty object to release.</param>
        public void UnregisterCanceller(IGetCancelProperty canceller)
        {
            // Removes only the first occurrence, so one added twice stays registered once.
            this.cancellers.Remove(canceller);
        }
    }
}
