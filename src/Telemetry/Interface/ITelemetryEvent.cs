/*
 * One telemetry record with command line, department, site id, error text and key outcome, which
 * ToJson serializes to JSON.
 */
namespace ZalraTix.Telemetry.Interface
{
    public interface ITelemetryEvent
    {
        string AppCommandLine { get; }
        string Department { get; }
        string SiteId { get; }
        string ToJson();
        string Error { get; }
        string KeyResultOutcome { get; }
    }
}
