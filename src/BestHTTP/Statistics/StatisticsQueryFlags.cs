/*
 * Byte flags for statistics queries; All is 0xFF, setting every bit beyond the three named ones.
 */
using System;

namespace BestHTTP.Statistics
{
    [Flags]
    public enum StatisticsQueryFlags : byte
    {
        Connections = 1,
        Cache = 1 << 1,
        Cookies = 1 << 2,

        All = 0xFF
    }
}
