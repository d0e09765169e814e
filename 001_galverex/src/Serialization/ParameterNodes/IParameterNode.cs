namespace galverex.Serialization.ParameterNodes
{
    /// <summary>
    /// Marker for objects that can be turned into a ParameterNode and back.
    /// </summary>
    public interface IParameterNode
    {
    }
}
