// Stand-in for the TurboActivate licence library (LimeLM), which is not served. It holds only the
// members the program's licence check calls, and always refuses: the copy is never genuine and no
// trial days are left.
namespace wyDay.TurboActivate
{
    public class TurboActivate
    {
        public TurboActivate(string versionGuid)
        {
        }

        public IsGenuineResult IsGenuine(uint daysBetweenChecks, uint graceDaysOnInetErr, bool skipOffline)
        {
            return IsGenuineResult.NotGenuine;
        }

        public void UseTrial(TA_Flags flags)
        {
        }

        public uint TrialDaysRemaining(TA_Flags useTrialFlags)
        {
            return 0;
        }
    }
}
