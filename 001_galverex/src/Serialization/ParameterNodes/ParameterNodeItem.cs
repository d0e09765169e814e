/*
 * Names a key/value pair with a string key and an object value, for use as one entry of a
 * parameter node; both constructors only forward to KeyValue.
 */
namespace galverex.Serialization.ParameterNodes
{
    public class ParameterNodeItem : KeyValue<string, object>
    {
        public ParameterNodeItem()
        {
        }

        public ParameterNodeItem(string key, object value) : base(key, value)
        {
        }
    }
}
