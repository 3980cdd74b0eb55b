/*
 * Declares two enums, one of single-bit values and one of eight numbered stages.
 */
namespace App
{
    /// <summary>
    /// Each nonzero member is a distinct bit, so Read|Write combines to 3.
    /// </summary>
    internal enum FeatureFlags
    {
        None = 0,
        Read = 1,
        Write = 2,
        Execute = 4,
        Delete = 8
    }

    internal enum Phase
    {
        Idle = 0,
        Starting = 1,
        Running = 2,
        Paused = 3,
        Resuming = 4,
        Stopping = 5,
        Stopped = 6,
        Failed = 7
    }
}
