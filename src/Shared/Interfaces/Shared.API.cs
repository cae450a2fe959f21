/*
 * Declares two series-point contracts, each pairing an int value and a client id with either a
 * DateTime or a string argument.
 */
using System;

namespace Shared.Interfaces
{
    public interface IDateTimeIntSeriesPoint
    {
        DateTime Argument { get; set; }

        int Value { get; set; }

        int ClientId { get; set; }
    }

    public interface IStringIntSeriesPoint
    {
        string Argument { get; set; }

        int Value { get; set; }

        int ClientId { get; set; }

        /// <summary>
        /// These four components are read-only, so implementers supply them rather than callers.
        /// </summary>
        int vMaj { get; }

        int vMin { get; }

        int vBuild { get; }

        int vQB { get; }
    }
}
