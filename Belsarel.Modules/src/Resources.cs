/*
 * Holds the one message printed when memory use passes the maxMemory limit and the work moves to
 * disk.
 */
namespace Belsarel.Modules
{
    /// <summary>
    /// Messages the modules print.
    /// </summary>
    internal static class Resources
    {
        internal const string switchingToDiskMsg = "Memory use has passed the limit set in the maxMemory setting, so the sets of distinct values and records now move to disk. The run goes on, more slowly.";
    }
}
