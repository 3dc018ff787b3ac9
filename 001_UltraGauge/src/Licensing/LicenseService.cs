#if LICENSING_ENABLED
using Licensing;

namespace LicenseService
{
    /// <summary>
    /// Decides whether a video may be created: only a fully activated copy creates videos, the trial
    /// does not.
    /// </summary>
    internal class Validator
    {
        private static readonly Validator instance = new Validator();

        public static Validator Instance()
        {
            return instance;
        }

        /// <summary>Clears canCreate unless the copy is fully activated.</summary>
        public void CheckVideoCreation(ref bool canCreate)
        {
            bool activated = false;
            LicenseManager.GetInstance().GetIsActivated(ref activated);
            canCreate = canCreate && activated;
        }
    }

    /// <summary>
    /// Watches the user's work: every recorded action enforces the trial period (the warning shortly
    /// before it ends, the exit once it has ended).
    /// </summary>
    internal class UsageTracker
    {
        private static readonly UsageTracker instance = new UsageTracker();

        public static UsageTracker GetInstance()
        {
            return instance;
        }

        public void RecordAction()
        {
            LicenseManager.GetInstance().EnforceTrial();
        }
    }
}
#endif // LICENSING_ENABLED
