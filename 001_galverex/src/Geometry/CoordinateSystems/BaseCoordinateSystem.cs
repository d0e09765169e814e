/*
 * Abstract base for coordinate systems that holds a name, a dictionary of named 3D points and a
 * calibration flag, while subclasses supply the transform to their parent frame. SetConfig and
 * GetConfig round-trip the name, points and flag through a ParameterNode using the same keys. Both
 * events are raised through wrappers that log handler exceptions instead of letting them reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using galverex.Events;
using galverex.Extensions;
using galverex.Geometry.Transform3D;
using galverex.Log;
using galverex.Serialization.ParameterNodes;

#nullable enable

namespace galverex.Geometry.CoordinateSystems
{
    public abstract class BaseCoordinateSystem : IParameterNode, IParameterNodeSerializable
    {
        protected readonly Logger _logger;
        /// <summary>
        /// Volatile so a read on another thread sees the latest value written through the
        /// IsCalibrated setter.
        /// </summary>
        private volatile bool _isCalibrated;
        
        public abstract string TransfoDescription { get; }
        
        public abstract Transform3D.Transform3D ToParentTransform { get; }
        public abstract Transform3D.Transform3D[] ToParentTransformStack { get; }
        
        public event EventHandler<ValueChangedEventArgs<bool>>? IsCalibratedChanged;
        /// <summary>
        /// A throwing subscriber is logged and swallowed, so the setter that raised the event still
        /// completes.
        /// </summary>
        private void OnIsCalibratedChanged(object sender, ValueChangedEventArgs<bool> e)
        {
            try
            {
                IsCalibratedChanged?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, LogItemCategory.PROGRAMMER);
            }
        }
        
        public event EventHandler<TransformDefinitionEventArgs>? TransformDefinitionChanged;
        /// <summary>
        /// Protected so subclasses can raise it when their transform definition changes.
        /// </summary>
        protected void OnTransformDefinitionChanged(object sender, TransformDefinitionEventArgs e)
        {
            try
            {
                TransformDefinitionChanged?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, LogItemCategory.PROGRAMMER);
            }
        }
        
        public object? Tag { get; private set; }
        
        public bool IsCalibrated
        {
            get => _isCalibrated;
            protected set
            {
                // The event fires only on a real change, so setting true twice raises it once.
                if (_isCalibrated != value)
                {
                    _isCalibrated = value;
                    OnIsCalibratedChanged(this, new ValueChangedEventArgs<bool>(value));
                }
            }
        }
        
        /// <summary>
        /// With no name given, a new Guid converted by ToShortString becomes the name.
        /// </summary>
        protected BaseCoordinateSystem() : this(Guid.NewGuid().ToShortString()) { }
        
        public string Name { get; private set; } = string.Empty;
        private Dictionary<string, Point3D> _points = new Dictionary<string, Point3D>();
        
        protected BaseCoordinateSystem(string name)
        {
            Name = name;
            // The logger suffix copies the name here, which is why SetConfig resets it after
            // renaming.
            _logger = new Logger(GetType().Name) {Suffix = Name};
        }

        public virtual void SetConfig(ParameterNode node)
        {
            Name = node.GetValue<string>(nameof(Name));
            _logger.Suffix = Name;
            
            // The stored dictionary is replaced wholesale, so points added before this call are
            // dropped.
            _points = node.GetValue<Dictionary<string, Point3D>>("Points");
            IsCalibrated = node.GetValue<bool>(nameof(IsCalibrated));
        }

        public virtual ParameterNode GetConfig()
        {
            // These keys must match the ones SetConfig reads, or a saved config will not load
            // back.
            return new ParameterNode(typeof(BaseCoordinateSystem), false)
            {
                {nameof(Name), Name},
                {"Points", _points},
                {nameof(IsCalibrated), IsCalibrated}
            };
        }
        
        public bool ContainsPoint(string pointKey)
        {
            return _points.ContainsKey(pointKey);
        }
        
        public void AddPoint(string pointKey, Point3D point)
        {
            // Dictionary.Add throws on a duplicate key, while UpdatePoint inserts or overwrites.
            _points.Add(pointKey, point);
        }
        
        public void RemovePoint(string pointKey)
        {
            // Removing a key that is absent does nothing.
            _points.Remove(pointKey);
        }
        
        public void ClearAllPoints()
        {
            _points.Clear();
        }
        
        public void UpdatePoint(string pointKey, Point3D point)
        {
            _points[pointKey] = point;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown key, so check ContainsPoint first when
        /// unsure.
        /// </summary>
        public Point3D this[string pointKey] => _points[pointKey];
        
        public void UpdateTag(object tag)
        {
            Tag = tag;
        }

        public abstract class TransformDefinitionEventArgs : EventArgs
        {
            protected TransformDefinitionEventArgs(string transfoDescription)
            {
                TransfoDescription = transfoDescription;
            }

            public string TransfoDescription { get; }
        }
    }
}
