/*
 * Joins path parts with Path.Combine; a rooted later part discards the parts before it.
 */
using System.IO;

namespace RalteRix.Shared.Helpers
{
    public static class PathHelper
    {
        public static string Combine(string[] paths)
        {
            return Path.Combine(paths);
        }
    }
}
