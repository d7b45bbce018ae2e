/*
 * Holds one fixed date as an internal, read-only static value.
 */
using System;
namespace cyrovo
{
    internal static class BuildInfo
    {
        /// <summary>
        /// Time is midnight, with Kind left Unspecified.
        /// </summary>
        internal static readonly DateTime BuildDate = new DateTime(2025, 9, 28);
    }
}
