/*
 * Specializes the wait-once value for the required volume set. It starts with an empty set, and
 * Reset puts a fresh empty set back and blocks waiters again. Waiting reports failure on timeout
 * and also when the completed set is empty, so callers treat an empty result like a missing one.
 */
using System.Runtime.CompilerServices;
using WelmeVio.Logging;

namespace WelmeVio.BA.IO.RecoveryType
{
    public class BareMetalRequiredVolumesInfo : BareMetalVolumesInfoObject<BareMetalRequiredVolumes>
    {
        public BareMetalRequiredVolumesInfo()
            : base(new BareMetalRequiredVolumes())
        {

        }

        public void Reset()
        {
            ResetValue(new BareMetalRequiredVolumes());
        }

        public override bool WaitForValueFiveMins([CallerMemberName] string callerMember = "", [CallerLineNumber] int callerLine = 0)
        {
            bool completedOnTime = base.WaitForValueFiveMins(callerMember, callerLine);
            if (completedOnTime && Value.IsEmpty)
            {
                LoggingHelper.LogDebug(this, "BareMetalRequiredVolumesInfo: completed on time but result is empty", callerMember, callerLine);
                completedOnTime = false;
            }

            return completedOnTime;
        }
    }
}
