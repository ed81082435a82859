/*
 * Adds IsNullOrEmpty as an extension method, so it can be called on a null string.
 */
namespace Util.Extension {
    public static class ExtendedString {
        public static bool IsNullOrEmpty (this string s) {
            return string.IsNullOrEmpty (s);
        }
    }
}
