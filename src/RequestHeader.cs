/*
 * An immutable name/value pair, applied to a request by SetHeaders.
 */
namespace Fidelity.Authentication
{
    public struct RequestHeader
    {
        public readonly string key;
        public readonly string value;

        public RequestHeader(string key, string value)
        {
            this.key = key;
            this.value = value;
        }
    }
}
