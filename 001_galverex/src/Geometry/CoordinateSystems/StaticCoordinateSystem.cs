using System.Linq;
using galverex.Serialization.ParameterNodes;

namespace galverex.Geometry.CoordinateSystems
{
    /// <summary>
    /// A frame fixed to its parent by a stack of transforms. The transform to the parent is the
    /// product of the stack, first element leftmost, so the last element acts first on a point.
    /// </summary>
    public class StaticCoordinateSystem : BaseCoordinateSystem
    {
        private Transform3D.Transform3D[] _stack = new Transform3D.Transform3D[0];

        public StaticCoordinateSystem() { }

        public StaticCoordinateSystem(string name) : base(name) { }

        public override string TransfoDescription => string.Join(" * ", _stack.Select(t => t.ToString()));

        public override Transform3D.Transform3D ToParentTransform
        {
            get
            {
                var result = new Transform3D.Transform3D();
                foreach (var t in _stack)
                    result = result * t;
                return result;
            }
        }

        public override Transform3D.Transform3D[] ToParentTransformStack => _stack;

        /// <summary>
        /// Replaces the stack, sets the calibration state and reports the new definition.
        /// </summary>
        public void Update(bool isCalibrated, params Transform3D.Transform3D[] stack)
        {
            _stack = stack ?? new Transform3D.Transform3D[0];
            IsCalibrated = isCalibrated;
            OnTransformDefinitionChanged(this, new StaticTransformDefinitionEventArgs(TransfoDescription, _stack));
        }

        public override void SetConfig(ParameterNode node)
        {
            base.SetConfig(node);
            _stack = node.GetValue<Transform3D.Transform3D[]>("Stack");
            OnTransformDefinitionChanged(this, new StaticTransformDefinitionEventArgs(TransfoDescription, _stack));
        }

        public override ParameterNode GetConfig()
        {
            var node = base.GetConfig();
            node.Add("Stack", _stack);
            return node;
        }

        public class StaticTransformDefinitionEventArgs : TransformDefinitionEventArgs
        {
            public StaticTransformDefinitionEventArgs(string transfoDescription, Transform3D.Transform3D[] stack)
                : base(transfoDescription)
            {
                Stack = stack;
            }

            public Transform3D.Transform3D[] Stack { get; }
        }
    }
}
