/*
 * Keeps a tree of named coordinate frames. Each frame is stored once in a name-keyed dictionary
 * and paired with a link entry that records its parent name, its children and its dotted full
 * name. Frames are added under a parent name and then joined by LinkCoordinateSystems, which
 * checks for a single root, rebuilds child lists and full names, and sets IsLinked. Queries find
 * the nearest shared ancestor of two frames, chain each side's to-parent transforms up to it, and
 * combine the two chains into one transform that maps points, point arrays and directions. Most
 * members share one recursive reader-writer lock, and changes are reported through events whose
 * handler exceptions are logged, not rethrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using galverex.Events;
using galverex.Exceptions;
using galverex.Geometry.Transform3D;
using galverex.Log;
using galverex.Matrices;

namespace galverex.Geometry.CoordinateSystems
{
    /// <summary>
    /// The frame dictionary and the link list are both keyed by frame name and are changed
    /// together. Lookups such as _graphLinks[cs.Name] rely on each stored frame having a link entry
    /// under the same name.
    /// </summary>
    public class CoordinateSystemGraph : IEnumerable<BaseCoordinateSystem>
    {
        #region Subtypes

        /// <summary>
        /// Raised through CoordSystemIsCalibratedChanged when a subscribed frame reports a
        /// calibration change. It carries the frame's short name, its dotted full name as of the
        /// last link, and the new flag.
        /// </summary>
        public class CoordSystemIsCalibratedChangedEventArgs : EventArgs
        {
            #region Constructors

            public CoordSystemIsCalibratedChangedEventArgs(string name, string fullName, bool isCalibrated)
            {
                Name = name;
                FullName = fullName;
                IsCalibrated = isCalibrated;
            }

            #endregion
            #region Public properties

            public string Name { get; }

            public string FullName { get; }

            public bool IsCalibrated { get; }

            #endregion
        }

        /// <summary>
        /// Wraps a frame's own transform-definition event arguments with the frame's short and full
        /// name, so graph subscribers can tell which frame changed without holding a reference to
        /// it.
        /// </summary>
        public class CoordSystemTransformDefinitionChangedEventArgs : EventArgs
        {
            #region Constructors

            public CoordSystemTransformDefinitionChangedEventArgs(string name, string fullName, BaseCoordinateSystem.TransformDefinitionEventArgs transformDefinition)
            {
                Name = name;
                FullName = fullName;
                TransformDefinition = transformDefinition;
            }

            #endregion
            #region Public properties

            public string Name { get; }

            public string FullName { get; }

            public BaseCoordinateSystem.TransformDefinitionEventArgs TransformDefinition { get; }

            #endregion
        }

        /// <summary>
        /// Link entry for one frame: its name, its parent's name, and the children and full name
        /// computed by LinkCoordinateSystems. Entries are created by Add and then updated in place,
        /// so every holder of a reference sees later relinking.
        /// </summary>
        public class GraphLinkDescriptor
        {
            #region Privates

            /// <summary>
            /// Filled only by LinkCoordinateSystems, which clears every list before re-adding
            /// children. The lists therefore reflect the last link and are empty before the first
            /// one.
            /// </summary>
            private readonly List<string> _childrenNames = new List<string>();

            #endregion
            #region Constructors

            public GraphLinkDescriptor(string name, string parentName)
            {
                Name = name;
                // A null parent becomes empty, which is how the linking and path-walking code
                // recognize the top of a chain.
                ParentName = parentName ?? string.Empty;
                // Until LinkCoordinateSystems prepends the ancestors, the full name is just the
                // frame's own name.
                FullName = Name;
            }

            #endregion
            #region Public properties

            public string Name { get; }
            public string ParentName { get; }
            /// <summary>
            /// Returns a fresh array on each call, so callers can't change the stored list through
            /// it.
            /// </summary>
            public string[] ChildrenNames => _childrenNames.ToArray();
            public string FullName { get; internal set; }

            #endregion
            #region Public methods

            internal void ClearChildrenNames()
            {
                _childrenNames.Clear();
            }

            internal void AddChildName(string childName)
            {
                _childrenNames.Add(childName);
            }

            #endregion
        }

        /// <summary>
        /// Snapshot row for one frame. Name, parent and full name are read through the shared link
        /// entry and so follow later relinking. The calibration flag and transform description are
        /// fixed when the row is built.
        /// </summary>
        public class GraphElementDescriptor
        {
            #region Privates

            private readonly GraphLinkDescriptor _linkDescriptor;

            #endregion
            #region Constructors

            public GraphElementDescriptor(GraphLinkDescriptor linkDescriptor, bool isCalibrated, string transformationDescription)
            {
                _linkDescriptor = linkDescriptor;
                IsCalibrated = isCalibrated;
                TransformationDescription = transformationDescription;
            }

            #endregion
            #region Public properties

            public string Name => _linkDescriptor.Name;
            public string ParentName => _linkDescriptor.ParentName;
            public string FullName => _linkDescriptor.FullName;
            public bool IsCalibrated { get; }
            public string TransformationDescription { get; }

            #endregion
        }

        /// <summary>
        /// Snapshot of the whole graph passed with GraphChanged. Building it reads
        /// CoordinateSystems, which takes the read lock. This works inside Add, Remove and Clear
        /// because the recursive lock allows a read while the same thread holds the write lock.
        /// </summary>
        public class CoordinateSystemStatus
        {
            #region Privates

            private readonly List<GraphElementDescriptor> _coordSystems;

            #endregion
            #region Constructors

            public CoordinateSystemStatus(CoordinateSystemGraph graph)
            {
                IsLinked = graph.IsLinked;
                // Pairs each stored frame name with its link entry and captures that frame's
                // current calibration flag and transform description.
                _coordSystems = graph.CoordinateSystems.Cast<string>().Select(key => new GraphElementDescriptor(graph._graphLinks[key],
                                                                                                                graph._coordinateSystems[key].IsCalibrated,
                                                                                                                graph._coordinateSystems[key].TransfoDescription))
                                     .ToList();
            }

            #endregion
            #region Public properties

            public bool IsLinked { get; }
            public GraphElementDescriptor[] CoordinateSystems => _coordSystems.ToArray();
            #endregion
        }

        #endregion
        #region Events

        /// <summary>
        /// Raised by Add, Remove and Clear after the change, while the write lock is still held.
        /// Handlers therefore run on the calling thread before the method returns, and other
        /// threads stay blocked until the handlers finish.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<CoordinateSystemStatus>> GraphChanged;

        /// <summary>
        /// Handler exceptions are logged and swallowed, so a failing subscriber never turns a
        /// completed Add, Remove or Clear into an exception for its caller.
        /// </summary>
        private void OnGraphChanged(object sender, ValueChangedEventArgs<CoordinateSystemStatus> e)
        {
            if (GraphChanged != null)
                try
                {
                    GraphChanged(sender, e);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, LogItemCategory.PROGRAMMER);
                }
        }

        /// <summary>
        /// Raised with the graph as sender, not the frame, when a subscribed frame's calibration
        /// flag changes.
        /// </summary>
        public event EventHandler<CoordSystemIsCalibratedChangedEventArgs> CoordSystemIsCalibratedChanged;

        private void OnCoordSystemIsCalibratedChanged(object sender, CoordSystemIsCalibratedChangedEventArgs e)
        {
            try
            {
                CoordSystemIsCalibratedChanged?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, LogItemCategory.PROGRAMMER);
            }
        }

        /// <summary>
        /// Raised with the graph as sender when a subscribed frame reports a new transform
        /// definition.
        /// </summary>
        public event EventHandler<CoordSystemTransformDefinitionChangedEventArgs> CoordSystemTransformDefinitionChanged;

        private void OnCoordSystemTransformDefinitionChanged(object sender, CoordSystemTransformDefinitionChangedEventArgs e)
        {
            try
            {
                CoordSystemTransformDefinitionChanged?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, LogItemCategory.PROGRAMMER);
            }
        }

        /// <summary>
        /// Raised only when the flag actually changes. It runs on whichever thread changed the
        /// flag, including from inside a held write lock.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<bool>> IsLinkedChanged;

        private void OnIsLinkedChanged(object sender, ValueChangedEventArgs<bool> e)
        {
            try
            {
                IsLinkedChanged?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, LogItemCategory.PROGRAMMER);
            }
        }

        #endregion
        #region Publics

        /// <summary>
        /// True only after a LinkCoordinateSystems run that found no problems. Add, Remove, Clear
        /// and every link attempt reset it. Readers don't take the lock; the field is volatile, so
        /// they see the latest write.
        /// </summary>
        public bool IsLinked
        {
            get => _isLinked;
            protected set
            {
                // Comparing first keeps IsLinkedChanged from firing on repeated sets to the same
                // value. For example, the reset at the start of each Add raises no event when the
                // graph is already unlinked.
                if (_isLinked != value)
                {
                    _isLinked = value;
                    OnIsLinkedChanged(this, new ValueChangedEventArgs<bool>(value));
                }
            }
        }

        #endregion
        #region Privates

        /// <summary>
        /// Frames keyed by name; the default string comparer makes the names case-sensitive.
        /// </summary>
        private readonly Dictionary<string, BaseCoordinateSystem> _coordinateSystems = new Dictionary<string, BaseCoordinateSystem>();
        /// <summary>
        /// Recursion is required because locked members call other locked members. Add with link
        /// calls LinkCoordinateSystems, TransformDirection and ComputeTarget call TransformPoint,
        /// AddPoint reads through the indexer, and building a status snapshot reads
        /// CoordinateSystems.
        /// </summary>
        protected readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private volatile bool _isLinked;
        protected readonly Logger _logger;

        #endregion
        #region Privates

        /// <summary>
        /// Link entries keyed by each descriptor's Name and kept alongside _coordinateSystems.
        /// </summary>
        private readonly Collections.AssociativeList<string, GraphLinkDescriptor> _graphLinks = new Collections.AssociativeList<string, GraphLinkDescriptor>(gl => gl.Name);

        #endregion
        #region Constructors

        public CoordinateSystemGraph()
        {
            // The logger is named after the runtime type, so a derived graph logs under its own
            // name.
            _logger = new Logger(GetType().Name);
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Casts the sender to BaseCoordinateSystem, uses its Name to fetch the current dotted full
        /// name from the link list, and re-raises the event with the graph as sender.
        /// </summary>
        void coordinateSystem_IsCalibratedChanged(object sender, ValueChangedEventArgs<bool> e)
        {
            OnCoordSystemIsCalibratedChanged(this, new CoordSystemIsCalibratedChangedEventArgs(((BaseCoordinateSystem)sender).Name, _graphLinks[((BaseCoordinateSystem)sender).Name].FullName, e.NewValue));
        }

        /// <summary>
        /// Same forwarding for transform-definition changes; the frame's own event arguments are
        /// passed through unchanged inside the wrapper.
        /// </summary>
        void coordinateSystem_TransformDefinitionChanged(object sender, BaseCoordinateSystem.TransformDefinitionEventArgs e)
        {
            OnCoordSystemTransformDefinitionChanged(this, new CoordSystemTransformDefinitionChangedEventArgs(((BaseCoordinateSystem)sender).Name, _graphLinks[((BaseCoordinateSystem)sender).Name].FullName, e));
        }

        #endregion
        #region Publics methods

        /// <summary>
        /// Adds a frame under a parent name without linking, so IsLinked stays false until
        /// LinkCoordinateSystems runs. The parent need not exist yet, because parents are resolved
        /// only when linking, so frames can be added in any order.
        /// </summary>
        public void Add(string parentName, BaseCoordinateSystem coordinateSystem)
        {
            _lock.EnterWriteLock();
            try
            {
                IsLinked = false;
                // A duplicate name makes Dictionary.Add throw here, before the handlers or a link
                // entry are attached. IsLinked has already been reset by then.
                _coordinateSystems.Add(coordinateSystem.Name, coordinateSystem);
                coordinateSystem.IsCalibratedChanged += coordinateSystem_IsCalibratedChanged;
                coordinateSystem.TransformDefinitionChanged += coordinateSystem_TransformDefinitionChanged;
                _graphLinks.Add(new GraphLinkDescriptor(coordinateSystem.Name, parentName));
                // The snapshot is built while the write lock is held, so it includes the new frame
                // and nothing else can change in between.
                OnGraphChanged(this, new ValueChangedEventArgs<CoordinateSystemStatus>(new CoordinateSystemStatus(this)));
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Same steps as the other Add, then optionally links at once. With link set to true, a
        /// link failure throws MultipleException after the frame has been stored and GraphChanged
        /// raised, so the frame stays in the graph.
        /// </summary>
        public void Add(string parentName, BaseCoordinateSystem coordinateSystem, bool link)
        {
            _lock.EnterWriteLock();
            try
            {
                IsLinked = false;
                _coordinateSystems.Add(coordinateSystem.Name, coordinateSystem);
                coordinateSystem.IsCalibratedChanged += coordinateSystem_IsCalibratedChanged;
                coordinateSystem.TransformDefinitionChanged += coordinateSystem_TransformDefinitionChanged;
                _graphLinks.Add(new GraphLinkDescriptor(coordinateSystem.Name, parentName));
                OnGraphChanged(this, new ValueChangedEventArgs<CoordinateSystemStatus>(new CoordinateSystemStatus(this)));
                // LinkCoordinateSystems takes the write lock again; the recursive lock lets the
                // same thread re-enter.
                if (link)
                    LinkCoordinateSystems();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes only leaf frames. An unknown name, or a frame that is still another entry's
        /// parent, raises ArgumentException and leaves the graph untouched.
        /// </summary>
        public void Remove(string csName)
        {
            _lock.EnterWriteLock();
            try
            {
                if (!_coordinateSystems.TryGetValue(csName, out var cs))
                {
                    var msg = $"Unable to remove {csName}. Coordinate System not found";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new ArgumentException(msg);
                }

                // Checks parent names rather than child lists, so it also catches children added
                // since the last link.
                if (_graphLinks.Values.Any(c => c.ParentName == cs.Name))
                {
                    var msg = $"Unable to remove {csName}. Other CoordinateSystems still depend on {csName}";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new ArgumentException(msg);
                }

                // The remaining graph must be linked again before IsLinked becomes true.
                IsLinked = false;
                _coordinateSystems.Remove(csName);
                _graphLinks.RemoveKey(cs.Name);
                OnGraphChanged(this, new ValueChangedEventArgs<CoordinateSystemStatus>(new CoordinateSystemStatus(this)));
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Drops every frame and link entry. The empty graph won't link until a root is added.
        /// </summary>
        public void Clear()
        {
            _lock.EnterWriteLock();
            try
            {
                _coordinateSystems.Clear();
                _graphLinks.Clear();
                IsLinked = false;
                OnGraphChanged(this, new ValueChangedEventArgs<CoordinateSystemStatus>(new CoordinateSystemStatus(this)));
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Swaps in a new instance for an existing name, keeping its parent link, then relinks so
        /// full names and IsLinked reflect the change. Link problems surface as MultipleException
        /// from LinkCoordinateSystems.
        /// </summary>
        public void Update(BaseCoordinateSystem coordinateSystem)
        {
            _lock.EnterWriteLock();
            try
            {
                Replace(coordinateSystem);
                LinkCoordinateSystems();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Replaces the stored frame but keeps its existing link entry. A replacing instance
        /// takes over the event subscriptions of the frame it replaces.
        /// </summary>
        private void Replace(BaseCoordinateSystem coordinateSystem)
        {
            // Passing the already stored instance again skips the swap, so its handlers are not
            // attached a second time.
            if (_coordinateSystems.TryGetValue(coordinateSystem.Name, out var previous) && !ReferenceEquals(previous, coordinateSystem))
            {
                previous.IsCalibratedChanged -= coordinateSystem_IsCalibratedChanged;
                previous.TransformDefinitionChanged -= coordinateSystem_TransformDefinitionChanged;
                coordinateSystem.IsCalibratedChanged += coordinateSystem_IsCalibratedChanged;
                coordinateSystem.TransformDefinitionChanged += coordinateSystem_TransformDefinitionChanged;
            }
            _coordinateSystems[coordinateSystem.Name] = coordinateSystem;
        }

        /// <summary>
        /// Replaces every given frame first and links once at the end, so no intermediate state is
        /// ever marked linked. An empty sequence just relinks.
        /// </summary>
        public void Update(IEnumerable<BaseCoordinateSystem> coordinateSystems)
        {
            _lock.EnterWriteLock();
            try
            {
                foreach (var coordinateSystem in coordinateSystems)
                    Replace(coordinateSystem);
                LinkCoordinateSystems();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public bool Contains(string name)
        {
            _lock.EnterReadLock();
            try
            {
                return _coordinateSystems.ContainsKey(name);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Rebuilds the tree from parent names: counts roots, clears and refills child lists, and
        /// recomputes dotted full names. Problems are collected rather than stopping at the first.
        /// At the end they are all logged and thrown together as one MultipleException, and
        /// IsLinked becomes true only when none were found.
        /// </summary>
        public void LinkCoordinateSystems()
        {
            _lock.EnterWriteLock();
            IsLinked = false;
            try
            {
                // A root is recognized by its type, RootCoordinateSystem, not by an empty parent
                // name. A graph must hold exactly one.
                int rootCount = 0;
                var msgs = new List<string>();
                // Child lists are cleared for every frame before any are re-added, so repeated
                // linking never duplicates children.
                foreach (var item in _coordinateSystems.Values)
                {
                    if (item is RootCoordinateSystem)
                        ++rootCount;
                    _graphLinks[item.Name].ClearChildrenNames();
                }

                if (rootCount == 0)
                {
                    msgs.Add("Unable to link CoordinateSystemGraph. No Root System found");
                }
                else if (rootCount > 1)
                {
                    msgs.Add("Unable to link CoordinateSystemGraph. Multiple Root Systems found");
                }

                // Iterates a snapshot of the names taken through CoordinateSystems.
                foreach (var csName in CoordinateSystems)
                {
                    if (_coordinateSystems[csName] is RootCoordinateSystem)
                    {
                        // The root's full name is its bare name, which becomes the first segment
                        // of every other full name.
                        _graphLinks[csName].FullName = _graphLinks[csName].Name;
                    }
                    else
                    {
                        // A non-root frame with no parent name can't be placed in the tree.
                        if (string.IsNullOrEmpty(_graphLinks[csName].ParentName))
                            msgs.Add("Unlikable coordinate system found (" + csName +
                                     "), no parent name defined");
                        if (!_coordinateSystems.ContainsKey(_graphLinks[csName].ParentName))
                            msgs.Add("Unlikable coordinate system found (" + csName + "), parent name (" +
                                     _graphLinks[csName].ParentName + ") is not in the list of coordinate systems");
                        else
                        {
                            // Adds the frame to its parent's child list and restarts its full name
                            // from its own name before the ancestors are prepended.
                            _graphLinks[_graphLinks[csName].ParentName].AddChildName(csName);
                            _graphLinks[csName].FullName = csName;
                            var parentName = csName;
                            // Builds the dotted path from the root down. Example: C under B under
                            // root R gives the name R.B.C. A cycle among non-root frames is
                            // reported and ends the walk.
                            var visited = new HashSet<string> { csName };
                            // Second example: if A has parent B and B has parent A, A's full name
                            // becomes B.A. The walk then meets A again, the visited set rejects
                            // it, and the cycle message is added before the loop stops.
                            while (!string.IsNullOrEmpty(_graphLinks[parentName].ParentName))
                            {
                                parentName = _graphLinks[parentName].ParentName;
                                if (!visited.Add(parentName))
                                {
                                    msgs.Add("Unlikable coordinate system found (" + csName +
                                             "), parent chain forms a cycle");
                                    break;
                                }
                                _graphLinks[csName].FullName = parentName + "." + _graphLinks[csName].FullName;
                            }
                        }
                    }
                }

                // On failure the method throws before the assignment below, so IsLinked stays
                // false from the reset at the start. Child lists and full names may already have
                // been partly rebuilt.
                if (msgs.Count > 0)
                {
                    var lstExcp = new List<InvalidOperationException>(msgs.Count);
                    foreach (var msg in msgs)
                    {
                        _logger.Error(msg, LogItemCategory.PROGRAMMER);
                        lstExcp.Add(new InvalidOperationException(msg));
                    }
                    throw new MultipleException("Cannot link coordinate system graph", lstExcp);
                }
                IsLinked = true;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns a new StringCollection of the names, copied under the read lock, so callers may
        /// iterate it while the graph changes.
        /// </summary>
        public StringCollection CoordinateSystems
        {
            get
            {
                _lock.EnterReadLock();
                try
                {
                    var cc = new StringCollection();
                    cc.AddRange(_coordinateSystems.Keys.ToArray());
                    return cc;
                }
                finally
                {
                    _lock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Takes the write lock because it adds to the named frame's point set. An unknown frame
        /// name fails in the indexer.
        /// </summary>
        public void AddPoint(string coordinateSystemName, string pointKey, Point3D point)
        {
            _lock.EnterWriteLock();
            try
            {
                this[coordinateSystemName].AddPoint(pointKey, point);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Protected lookup for derived graphs. Like a Dictionary indexer, it throws
        /// KeyNotFoundException on an unknown name.
        /// </summary>
        protected BaseCoordinateSystem this[string name]
        {
            get
            {
                _lock.EnterReadLock();
                try
                {
                    return _coordinateSystems[name];
                }
                finally
                {
                    _lock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Computes the transform that maps coordinates in src to coordinates in dst through their
        /// nearest shared ancestor. Each side's ToParentTransform values are multiplied up to that
        /// ancestor; the result is the inverse of the dst chain times the src chain. All callers
        /// hold the read lock.
        /// </summary>
        private Transform3D.Transform3D GetTransform(BaseCoordinateSystem src, BaseCoordinateSystem dst, bool isSafe, object tag = null)
        {
            // Collects src and its ancestors but not the top frame of the chain, because the loop
            // stops at the first frame with an empty parent name.
            var srcCommonList = new Dictionary<string, BaseCoordinateSystem>();
            var cs = src;
            while (!string.IsNullOrEmpty(_graphLinks[cs.Name].ParentName))
            {
                srcCommonList.Add(cs.Name, cs);
                cs = _coordinateSystems[_graphLinks[cs.Name].ParentName];
            }

            cs = dst;
            // Walks up from dst until it meets a frame in the src list or reaches the top of its
            // chain, which is then taken as the shared ancestor. Example: src C under B under root
            // R, and dst D under R. The list holds C and B; D isn't in it, so the walk moves to R,
            // which has no parent, and R becomes the common frame.
            while (!string.IsNullOrEmpty(_graphLinks[cs.Name].ParentName) && !srcCommonList.ContainsKey(cs.Name))
                cs = _coordinateSystems[_graphLinks[cs.Name].ParentName];

            var commonCS = cs;
            if (commonCS == null)
            {
                var msg = "Unable to determine common CoordinateSystem. Perhaps multiple root nodes";
                _logger.Error(msg, LogItemCategory.PROGRAMMER);
                throw new ArgumentException(msg);
            }

            // Both chains start from a new Transform3D and grow by left multiplication. In the C,
            // B, D example, the src chain takes C's transform and then B's on its left, and the
            // dst chain takes only D's.
            MatrixD srcMat = new Transform3D.Transform3D();
            MatrixD dstMat = new Transform3D.Transform3D();
            cs = src;
            while (cs != commonCS)
            {
                // With isSafe, any uncalibrated frame on the path throws SystemException. The
                // shared ancestor itself is never checked, because each loop stops on reaching it.
                if (isSafe && !cs.IsCalibrated)
                {
                    var msg = $"Coordinate System {cs.Name} not calibrated";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new SystemException(msg);
                }

                // The caller's tag is set on the frame only while its ToParentTransform is read.
                // The previous tag is restored in finally, so the frame's tag is unchanged
                // afterwards even when reading the transform throws.
                var prevTag = cs.Tag;
                try
                {
                    cs.UpdateTag(tag);
                    srcMat = (MatrixD)cs.ToParentTransform * srcMat;
                }
                finally
                {
                    cs.UpdateTag(prevTag);
                }

                cs = _coordinateSystems[_graphLinks[cs.Name].ParentName];
            }

            // The dst side repeats the same checks and tag handling. When src and dst are the same
            // frame, that frame is the common one and both loops exit at once.
            cs = dst;
            while (cs != commonCS)
            {
                if (isSafe && !cs.IsCalibrated)
                {
                    var msg = $"Coordinate System {cs.Name} not calibrated";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new SystemException(msg);
                }

                var prevTag = cs.Tag;
                try
                {
                    cs.UpdateTag(tag);
                    dstMat = (MatrixD)cs.ToParentTransform * dstMat;
                }
                finally
                {
                    cs.UpdateTag(prevTag);
                }

                cs = _coordinateSystems[_graphLinks[cs.Name].ParentName];
            }

            // The src chain maps into the shared frame and the inverse of the dst chain maps from
            // there into dst, so the product maps src coordinates to dst coordinates.
            var mat = MathFunc.Inv(dstMat) * srcMat;
            return new Transform3D.Transform3D(mat);
        }

        /// <summary>
        /// Checks both names, logging and throwing KeyNotFoundException for an unknown one, then
        /// builds the transform under the read lock.
        /// </summary>
        public Transform3D.Transform3D GetTransform(string srcCoordinateSystem, string dstCoordinateSystem, bool isSafe, object tag = null)
        {
            _lock.EnterReadLock();
            try
            {
                if (!_coordinateSystems.TryGetValue(srcCoordinateSystem, out var src))
                {
                    var msg = "Key " + srcCoordinateSystem + " does not exist in the coordinate system";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new KeyNotFoundException(msg);
                }

                if (!_coordinateSystems.TryGetValue(dstCoordinateSystem, out var dst))
                {
                    var msg = "Key " + dstCoordinateSystem + " does not exist in the coordinate system";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new KeyNotFoundException(msg);
                }

                return GetTransform(src, dst, isSafe, tag);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Applies the src-to-dst transform to the vector as given, so the vector's own W value
        /// decides how the translation part of the matrix applies.
        /// </summary>
        public VectorD3D TransformPoint(string srcCoordinateSystem, VectorD3D srcPoint, string dstCoordinateSystem, bool isSafe, object tag = null)
        {
            _lock.EnterReadLock();
            try
            {
                if (!_coordinateSystems.TryGetValue(srcCoordinateSystem, out var src))
                {
                    var msg = "Key " + srcCoordinateSystem + " does not exist in the coordinate system";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new KeyNotFoundException(msg);
                }

                if (!_coordinateSystems.TryGetValue(dstCoordinateSystem, out var dst))
                {
                    var msg = "Key " + dstCoordinateSystem + " does not exist in the coordinate system";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new KeyNotFoundException(msg);
                }

                return GetTransform(src, dst, isSafe, tag) * srcPoint;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Looks up a named point stored in the src frame and maps it into dst. A name the frame
        /// doesn't hold raises ArgumentException before any transform is built.
        /// </summary>
        public Point3D TransformPoint(string srcCoordinateSystem, string srcPoint, string dstCoordinateSystem, bool isSafe, object tag = null)
        {
            _lock.EnterReadLock();
            try
            {
                if (!_coordinateSystems.TryGetValue(srcCoordinateSystem, out var src))
                {
                    var msg = "Key " + srcCoordinateSystem + " does not exist in the coordinate system";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new KeyNotFoundException(msg);
                }

                if (!_coordinateSystems.TryGetValue(dstCoordinateSystem, out var dst))
                {
                    var msg = "Key " + dstCoordinateSystem + " does not exist in the coordinate system";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new KeyNotFoundException(msg);
                }

                if (!src.ContainsPoint(srcPoint))
                {
                    var msg = "Unknown Point (" + srcPoint + ") in " + srcCoordinateSystem + ".";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new ArgumentException(msg);
                }

                return (Point3D)(GetTransform(src, dst, isSafe, tag) * (VectorD3D)src[srcPoint]);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Maps a free Point3D given in src coordinates into dst.
        /// </summary>
        public Point3D TransformPoint(string srcCoordinateSystem, Point3D srcPoint, string dstCoordinateSystem, bool isSafe, object tag = null)
        {
            _lock.EnterReadLock();
            try
            {
                if (!_coordinateSystems.TryGetValue(srcCoordinateSystem, out var src))
                {
                    var msg = "Key " + srcCoordinateSystem + " does not exist in the coordinate system";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new KeyNotFoundException(msg);
                }

                if (!_coordinateSystems.TryGetValue(dstCoordinateSystem, out var dst))
                {
                    var msg = "Key " + dstCoordinateSystem + " does not exist in the coordinate system";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new KeyNotFoundException(msg);
                }

                return (Point3D)(GetTransform(src, dst, isSafe, tag) * (VectorD3D)srcPoint);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// The 2D point is lifted to 3D with a zero third coordinate, mapped, and converted back
        /// with the Point2D constructor.
        /// </summary>
        public Point2D TransformPoint(string srcCoordinateSystem, Point2D srcPoint, string dstCoordinateSystem, bool isSafe, object tag = null)
        {
            _lock.EnterReadLock();
            try
            {
                if (!_coordinateSystems.TryGetValue(srcCoordinateSystem, out var src))
                {
                    var msg = "Key " + srcCoordinateSystem + " does not exist in the coordinate system";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new KeyNotFoundException(msg);
                }

                if (!_coordinateSystems.TryGetValue(dstCoordinateSystem, out var dst))
                {
                    var msg = "Key " + dstCoordinateSystem + " does not exist in the coordinate system";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new KeyNotFoundException(msg);
                }

                return new Point2D(GetTransform(src, dst, isSafe, tag) * new VectorD3D(srcPoint, 0));
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Maps a and b from their own frames into refFrame and returns b minus a there. W is set
        /// to 0.0, the homogeneous form of a direction rather than a position. Each TransformPoint
        /// call takes the read lock again, which the recursive lock allows.
        /// </summary>
        public VectorD3D TransformDirection(string aCoordinateSystem, Point3D a, string bCoordinateSystem, Point3D b, string refFrame, bool isSafe, object tag = null)
        {
            _lock.EnterReadLock();
            try
            {
                var aTransform = TransformPoint(aCoordinateSystem, a, refFrame, isSafe, tag);
                var result = (VectorD3D)(TransformPoint(bCoordinateSystem, b, refFrame, isSafe, tag) - aTransform);
                result.W = 0.0;
                return result;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Builds the transform once under the read lock, releases the lock, then maps every point
        /// with that same transform, so all points use one consistent transform even if the graph
        /// changes meanwhile. An empty array gives an empty result.
        /// </summary>
        public Point3D[] TransformPoints(string srcCoordinateSystem, Point3D[] srcPoints, string dstCoordinateSystem, bool isSafe, object tag = null)
        {
            Transform3D.Transform3D transform = null;
            _lock.EnterReadLock();
            try
            {
                if (!_coordinateSystems.TryGetValue(srcCoordinateSystem, out var src))
                {
                    var msg = "Key " + srcCoordinateSystem + " does not exist in the coordinate system";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new KeyNotFoundException(msg);
                }

                if (!_coordinateSystems.TryGetValue(dstCoordinateSystem, out var dst))
                {
                    var msg = "Key " + dstCoordinateSystem + " does not exist in the coordinate system";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new KeyNotFoundException(msg);
                }

                transform = GetTransform(src, dst, isSafe, tag);
            }
            finally
            {
                _lock.ExitReadLock();
            }

            var n = srcPoints.Length;
            var retVal = new Point3D[n];
            for (var i = 0; i < n; i++)
                retVal[i] = (Point3D)(transform * (VectorD3D)srcPoints[i]);
            return retVal;
        }

        /// <summary>
        /// Same as the 3D array form, with each 2D point lifted to a zero third coordinate before
        /// mapping.
        /// </summary>
        public Point2D[] TransformPoints(string srcCoordinateSystem, Point2D[] srcPoints, string dstCoordinateSystem, bool isSafe, object tag = null)
        {
            Transform3D.Transform3D transform = null;
            _lock.EnterReadLock();
            try
            {
                if (!_coordinateSystems.TryGetValue(srcCoordinateSystem, out var src))
                {
                    var msg = "Key " + srcCoordinateSystem + " does not exist in the coordinate system";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new KeyNotFoundException(msg);
                }

                if (!_coordinateSystems.TryGetValue(dstCoordinateSystem, out var dst))
                {
                    var msg = "Key " + dstCoordinateSystem + " does not exist in the coordinate system";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new KeyNotFoundException(msg);
                }

                transform = GetTransform(src, dst, isSafe, tag);
            }
            finally
            {
                _lock.ExitReadLock();
            }

            var n = srcPoints.Length;
            var retVal = new Point2D[n];
            for (var i = 0; i < n; i++)
            {
                var t = transform * new VectorD3D(srcPoints[i], 0);
                retVal[i] = new Point2D(t);
            }
            return retVal;
        }

        /// <summary>
        /// Maps a and b into targetRefFrame with isSafe forced to true, so every frame on those
        /// paths must be calibrated. It then takes b minus a and maps that difference from
        /// targetRefFrame into its parent, using the caller's isSafe. targetRefFrame must have a
        /// link entry, or KeyNotFoundException is thrown first.
        /// </summary>
        public Point3D ComputeTarget(string aCoordinateSystem, Point3D a, string bCoordinateSystem, Point3D b, string targetRefFrame, bool isSafe = true, object tag = null)
        {
            _lock.EnterReadLock();
            try
            {
                if (!_graphLinks.TryGetValue(targetRefFrame, out var linkDescriptor))
                {
                    var msg = "Key " + targetRefFrame + " does not exist in the coordinate system";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new KeyNotFoundException(msg);
                }

                var parentName = linkDescriptor.ParentName;
                var origPoint = TransformPoint(aCoordinateSystem, a, targetRefFrame, true, tag);
                var point = TransformPoint(bCoordinateSystem, b, targetRefFrame, true, tag) - origPoint;
                return TransformPoint(targetRefFrame, point, parentName, isSafe, tag);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Reports whether every frame between src and dst, not counting their shared ancestor, is
        /// calibrated, without building any transform. Uncalibrated names are appended to the
        /// caller's list only when the answer is false, and the list is not cleared first. Unknown
        /// names throw KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public bool IsPathCalibrated(string srcCoordinateSystem, string dstCoordinateSystem, List<string> uncalibratedCoordinateSystems = null)
        {
            var uncalibrateds = new List<string>();
            _lock.EnterReadLock();
            try
            {
                var src = _coordinateSystems[srcCoordinateSystem];
                var dst = _coordinateSystems[dstCoordinateSystem];

                var srcCommonList = new Dictionary<string, BaseCoordinateSystem>();
                var cs = src;
                // Unlike GetTransform, this walk stops only when a parent name isn't a stored
                // frame, so the top frame of the chain is included in the list.
                while (cs != null)
                {
                    srcCommonList.Add(cs.Name, cs);
                    cs = _coordinateSystems.TryGetValue(_graphLinks[cs.Name].ParentName, out var srcParent) ? srcParent : null;
                }

                cs = dst;
                while (cs != null && !srcCommonList.ContainsKey(cs.Name))
                    cs = _coordinateSystems.TryGetValue(_graphLinks[cs.Name].ParentName, out var dstParent) ? dstParent : null;

                var commonCS = cs;
                // Null here means dst's chain never met src's, as when the two frames hang from
                // different roots, and ArgumentException follows.
                if (commonCS == null)
                {
                    var msg = "Unable to determine common CoordinateSystem. Perhaps multiple root nodes";
                    _logger.Error(msg, LogItemCategory.PROGRAMMER);
                    throw new ArgumentException(msg);
                }

                cs = src;
                while (cs != commonCS)
                {
                    if (!cs.IsCalibrated)
                        uncalibrateds.Add(cs.Name);

                    cs = _coordinateSystems[_graphLinks[cs.Name].ParentName];
                }

                cs = dst;
                while (cs != commonCS)
                {
                    if (!cs.IsCalibrated)
                        uncalibrateds.Add(cs.Name);

                    cs = _coordinateSystems[_graphLinks[cs.Name].ParentName];
                }

                if (uncalibrateds.Count == 0)
                    return true;

                uncalibratedCoordinateSystems?.AddRange(uncalibrateds);

                return false;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Replaces the transform stack of a StaticCoordinateSystem and sets its calibration flag
        /// through that frame's Update. Missing names and frames of any other type raise
        /// ArgumentException.
        /// </summary>
        public void SetTransformStack(string key, bool isCalibrated, params Transform3D.Transform3D[] parentTransformStack)
        {
            if (!_coordinateSystems.TryGetValue(key, out var baseCS))
            {
                var msg = "Graph does not contain coordinate system \"" + key + "\"";
                _logger.Error(msg, LogItemCategory.PROGRAMMER);
                throw new ArgumentException(msg);
            }

            if (!(baseCS is StaticCoordinateSystem cs))
            {
                var msg = $"Coordinate system \"{key}\" is not a static coordinate system";
                _logger.Error(msg, LogItemCategory.PROGRAMMER);
                throw new ArgumentException(msg);
            }

            cs.Update(isCalibrated, parentTransformStack);
        }

        /// <summary>
        /// Returns the stack held by the StaticCoordinateSystem. An unknown key raises
        /// ArgumentException naming the key parameter; a frame of another type raises
        /// InvalidOperationException, not ArgumentException as in SetTransformStack.
        /// </summary>
        public Transform3D.Transform3D[] GetTransformStack(string key)
        {
            if (!_coordinateSystems.TryGetValue(key, out var baseCS))
            {
                var msg = "Graph does not contain coordinate system \"" + key + "\"";
                _logger.Error(msg, LogItemCategory.PROGRAMMER);
                throw new ArgumentException(msg, nameof(key));
            }

            if (!(baseCS is StaticCoordinateSystem cs))
            {
                var msg = "Coordinate system \"" + key + "\" is not a static coordinate system";
                _logger.Error(msg, LogItemCategory.PROGRAMMER);
                throw new InvalidOperationException(msg);
            }

            return cs.ToParentTransformStack;
        }

        /// <summary>
        /// Reads the calibration flag of one frame only. Unlike IsPathCalibrated, it ignores the
        /// frame's ancestors.
        /// </summary>
        public bool IsSystemCalibrated(string key)
        {
            if (!_coordinateSystems.TryGetValue(key, out var baseCS))
            {
                var msg = "Graph does not contain coordinate system \"" + key + "\"";
                _logger.Error(msg, LogItemCategory.PROGRAMMER);
                throw new ArgumentException(msg, nameof(key));
            }

            return baseCS.IsCalibrated;
        }

        #endregion
        #region IEnumerable<BaseCoordinateSystem> Members

        /// <summary>
        /// Enumerates the live dictionary values, not a copy. Changing the graph during enumeration
        /// makes the enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerator<BaseCoordinateSystem> GetEnumerator()
        {
            return _coordinateSystems.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
