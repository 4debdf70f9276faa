/*
 * Enums for event-recording results, logging verbosity and user gender.
 */
namespace Analytics
{
    public enum EventRecordStatus {
        /// <summary>
        /// As value 0, Failed is the default of an unset status.
        /// </summary>
        Failed,
        Recorded,
        UniqueCountExceeded,
        ParamsCountExceeded,
        LogCountExceeded,
        LoggingDelayed
    }

    public enum LogLevel {
        None,
        CriticalOnly,
        Debug,
        All
    }

    public enum UserGender
    {
        None,
        Male,
        Female
    }
}
