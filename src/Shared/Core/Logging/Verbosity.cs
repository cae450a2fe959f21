/*
 * Ranks detail levels as ascending integers, from Off at zero up to All at four.
 */
namespace Shared.Core.Logging
{
    public enum Verbosity
    {
        Off = 0,
        Low = 1,
        Meduim = 2,
        High = 3,
        All = 4
    }
}
