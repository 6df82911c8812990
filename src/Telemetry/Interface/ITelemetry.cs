/*
 * Sends a telemetry event either as a registration or as a scheduling status report.
 */
namespace ZalraTix.Telemetry.Interface
{
    public interface ITelemetry
    {
        void SendRegistration(ITelemetryEvent telemetryEvent);
        void SendSchedulingStatus(ITelemetryEvent telemetryEvent);
    }
}
