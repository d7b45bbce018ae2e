/*
 * Holds one fixed date as an internal, read-only static value.
 */
using System;
namespace cyrovo
{
    internal static class ExpiryInfo
    {
        /// <summary>
        /// Time is midnight, with Kind left Unspecified.
        /// </summary>
        internal static readonly DateTime ExpiryDate = new DateTime(2026, 5, 15);
    }
}
