/*
 * Treats null, or a string that is empty or only whitespace, as blank; any other type is never
 * blank.
 */
namespace SeldeTix.Helpers
{
    public static class TypeLess
    {
        public static bool IsNullOrWhiteSpace(object RequestParamValue)
        {
            return RequestParamValue == null || (RequestParamValue.GetType()== typeof(string) && string.IsNullOrWhiteSpace(RequestParamValue.ToString()));
        }
    }
}
