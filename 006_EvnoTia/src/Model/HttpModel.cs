/*
 * Holds a GetResult method that ignores its text argument and returns null.
 */
namespace EvnoTia.Model
{
    internal class HttpModel
    {
        public string GetResult(string text) => null;
    }
}
