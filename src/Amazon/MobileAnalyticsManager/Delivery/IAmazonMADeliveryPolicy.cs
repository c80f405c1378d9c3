/*
 * A policy decides whether delivery may run now and is told each attempt's outcome. The factory
 * makes connectivity, forced-submission and background-submission policies.
 */
namespace Amazon.MobileAnalyticsManager.Delivery
{
    public interface IAmazonMADeliveryPolicy
    {
        bool IsAllowed();

        void HandleDeliveryAttempt(bool isSuccessful);
    }

    public interface IAmazonMADeliveryPolicyFactory
    {
        IAmazonMADeliveryPolicy NewConnectivityPolicy();

        IAmazonMADeliveryPolicy NewForceSubmissionPolicy();

        IAmazonMADeliveryPolicy NewBackgroundSubmissionPolicy();
    }
}
