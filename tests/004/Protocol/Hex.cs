/*
 * Converts space-separated hex text to bytes for the protocol tests' expected values.
 */
using System;

namespace Tests.Sydenor.Protocol
{
    internal static class Hex
    {
        /// <summary>"A8 15 00" → bytes (spaces ignored).</summary>
        public static byte[] B(string spaced) => Convert.FromHexString(spaced.Replace(" ", ""));
    }
}
