/*
 * Chooses between two licensing back ends, the MBC manager and the MSP manager. Each is gated by a
 * custom-build switch, and MBC takes precedence when it applies. Info lookup and user verification
 * go to whichever back end is active, while event subscription goes to every back end the build
 * enables. CheckLicenseKeyFormat decides which kinds of key a batch may contain from the currently
 * available products and the primary product's MSP state.
 */
using WelmeVio.Custom;
using WelmeVio.MSPProxy;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Licensing;
using WelmeVio.BA.Licensing.MOP;

namespace WelmeVio.BA.Licensing
{
    /// <summary>
    /// Static helper class for MSP licensing
    /// </summary>
    public static class MSPHelper
    {
        #region Static Functions

        /// <summary>
        /// False without a remote call when the build disables MBC.
        /// </summary>
        public static bool GetIsMBC()
        {
            if (!CustomBuild.Instance.MBCEnabled)
            {
                return false;
            }

            return MopManager.RemotableInstance.IsMBC;
        }

        private static bool GetIsMSP()
        {
            if (!CustomBuild.Instance.MSPEnabled)
            {
                return false;
            }

            return MSPManager.GetInstance().GetIsMSP();
        }

        /// <summary>
        /// MBC is checked first, so an installation that reports both returns MBC info. With
        /// neither, a new default MSPInfoType is returned, and callers always get an object.
        /// </summary>
        public static IMSPInfo GetInfo()
        {
            if (GetIsMBC())
            {
                return MopManager.RemotableInstance.GetMSPInfo();
            }

            if (GetIsMSP())
            {
                return MSPManager.GetInstance().GetMSPInfo();
            }

            return new MSPInfoType();
        }

        public static bool IsMBCEvaluation
        {
            get
            {
                if (!GetIsMBC())
                {
                    return false;
                }

                var mspInfo = GetInfo();
                // Counted as an evaluation only when MBC is active and both Client and Site are
                // null or empty.
                return string.IsNullOrEmpty(mspInfo.Client) && string.IsNullOrEmpty(mspInfo.Site);
            }
        }

        /// <summary>
        /// Registers with each enabled back end regardless of which is active, so one handler can
        /// receive updates from both. UnsubscribeFromEvents must be given the same handler to
        /// detach it from each.
        /// </summary>
        public static void SubscribeToEvents(UpdatedEventHandler updatedEventHandler)
        {
            if (CustomBuild.Instance.MBCEnabled)
            {
                MopManager.RemotableInstance.SubscribeToEvents(updatedEventHandler);
            }

            if (CustomBuild.Instance.MSPEnabled)
            {
                MSPManager.GetInstance().SubscribeToEvents(updatedEventHandler);
            }
        }

        public static void UnsubscribeFromEvents(UpdatedEventHandler updatedEventHandler)
        {
            if (CustomBuild.Instance.MBCEnabled)
            {
                MopManager.RemotableInstance.UnsubscribeFromEvents(updatedEventHandler);
            }

            if (CustomBuild.Instance.MSPEnabled)
            {
                MSPManager.GetInstance().UnsubscribeFromEvents(updatedEventHandler);
            }
        }

        public static bool Verify(string domainAndUser)
        {
            if (GetIsMBC())
            {
                return MopManager.RemotableInstance.Verify(domainAndUser);
            }

            // With neither back end active, every user verifies as true.
            return !GetIsMSP() || MSPManager.GetInstance().Verify(domainAndUser);
        }

        /// <summary>
        /// Enumerable.Any throws on a null sequence, so keys must be non-null.
        /// </summary>
        public static bool MSPTokenAdded(IEnumerable<string> keys)
        {
            return keys.Any(x => ActivationProcessBase.IsMSPToken(x));
        }

        private static bool PerpetualOrMBCEvaluationKeyAdded(IEnumerable<string> keys)
        {
            return keys.Any(x => !ActivationProcessBase.IsMSPToken(x));
        }

        /// <summary>
        /// Defaults accept non-token keys and reject MSP tokens, and only MSP builds change them.
        /// With no available products, a batch can be all tokens or all other keys: a batch holding
        /// both rejects both kinds. Once a primary product exists, its IsMSP flag decides. An MBC
        /// build then forces perpetual or evaluation keys to be accepted, overriding the MSP
        /// result.
        /// </summary>
        public static void CheckLicenseKeyFormat(IEnumerable<string> licenseKeysAdded,
            out bool acceptPerpOrEvaluationKey, out bool acceptMSPToken)
        {
            acceptMSPToken = false;
            acceptPerpOrEvaluationKey = true;

            if (CustomBuild.Instance.MSPEnabled)
            {
                // Counts only available products. An installation whose products are all
                // unavailable is treated like a fresh one.
                var keysCount = ProductManager.GetInstance().Products.Where(p => p.IsAvailable).Count();
                var primaryProduct = ProductManager.GetInstance().PrimaryProduct;

                var perpetualOrMBCEvaluationKeyAdded = PerpetualOrMBCEvaluationKeyAdded(licenseKeysAdded);
                var mspKeyAdded = MSPTokenAdded(licenseKeysAdded);

                acceptMSPToken = (keysCount == 0 && !perpetualOrMBCEvaluationKeyAdded) || (primaryProduct != null && primaryProduct.IsMSP);
                acceptPerpOrEvaluationKey = (keysCount == 0 && !mspKeyAdded) || (primaryProduct != null && !primaryProduct.IsMSP);
            }

            if (CustomBuild.Instance.MBCEnabled)
            {
                acceptPerpOrEvaluationKey = true;
            }
        }

        #endregion

    }
}
