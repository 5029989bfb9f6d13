/*
 * Holds a single untyped value in a public field, with no other behavior.
 */
namespace SolvaTra.Common.Offline
{
    public class CacheAttributeValueForXmlSerializer
    {
        public object Value;
    }
}
