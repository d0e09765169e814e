/*
 * Indexes items by region in a tree of rectangles, where a node splits into four equal quadrants
 * once it holds more items than a set maximum and its area is above a minimum. QuadTree routes
 * each added item into QuadTreeNode objects through a caller-supplied intersection test, so one
 * item can sit in several nodes. Every node keeps all the items routed through it, and region
 * queries read only the leaves. Before each add, an optional direction test doubles the root until
 * the item lies inside it. Removal strips the item from every node holding it and can drop
 * children of non-root nodes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace galverex.Geometry
{
    /// <summary>
    /// One cell of the tree. ChildNodes is null for a leaf and otherwise holds four quadrants:
    /// index 0 at the region's origin corner, 1 offset by half the width, 2 offset by half the
    /// height, and 3 offset by both.
    /// </summary>
    public class QuadTreeNode<T>
    {
        public QuadTreeNode<T>[] ChildNodes;
        public IRectangle<float> Region = new RectF();
        public QuadTreeNode<T> ParentNode;
        /// <summary>
        /// Holds every item routed into this node, not only leaf contents. Add stores an item here
        /// before passing it to children, so each node lists the items of its whole subtree. Remove
        /// relies on this when it drops children without losing items.
        /// </summary>
        public List<T> _items = new List<T>();

        public QuadTreeNode(QuadTreeNode<T> parent, IRectangle<float> region)
        {
            ParentNode = parent;
            Region = region;
        }

        /// <summary>
        /// Splits the region into four equal quadrants and returns true, or returns false and stays
        /// a leaf when the area is at or below minRegionArea. Example: a 10 by 10 region at (0,0)
        /// with minRegionArea 25 gives 5 by 5 children at (0,0), (5,0), (0,5) and (5,5), and those
        /// children (area 25) cannot split again. Items are not moved here; the caller
        /// redistributes them.
        /// </summary>
        public bool CreateChildNodes(float minRegionArea)
        {
            if (Region.Width * Region.Height <= minRegionArea)
                return false;

            float w = Region.Width / 2.0f;
            float h = Region.Height / 2.0f;

            ChildNodes = new QuadTreeNode<T>[4];
            ChildNodes[0] = new QuadTreeNode<T>(this, new RectF(Region.X, Region.Y, w, h));
            ChildNodes[1] = new QuadTreeNode<T>(this, new RectF(Region.X + w, Region.Y, w, h));
            ChildNodes[2] = new QuadTreeNode<T>(this, new RectF(Region.X, Region.Y + h, w, h));
            ChildNodes[3] = new QuadTreeNode<T>(this, new RectF(Region.X + w, Region.Y + h, w, h));

            return true;
        }

        /// <summary>
        /// Grows the tree outward by building a root twice as wide and high, with this old root as
        /// child newIndex. The new area extends toward larger X and Y for 0, smaller X for 1,
        /// smaller Y for 2, and smaller X and Y for 3. The other three children are new empty
        /// leaves. Example: old region (0,0,10,10) with index 3 gives root (-10,-10,20,20), with
        /// this node still at (0,0).
        /// </summary>
        public QuadTreeNode<T> CreateNewRootNode(int newIndex)
        {
            if (ParentNode != null)
                throw new System.NotSupportedException("Can only create a new root node from an old root node.");

            // An index outside 0 to 3 matches no case and leaves rootNode null, so the AddRange
            // below throws NullReferenceException.
            QuadTreeNode<T> rootNode = null;
            switch (newIndex)
            {
                case 0:
                    rootNode = new QuadTreeNode<T>(null, new RectF(Region.X, Region.Y,
                        2 * Region.Width, 2 * Region.Height));
                    rootNode.ChildNodes = new QuadTreeNode<T>[4];
                    rootNode.ChildNodes[0] = this;
                    rootNode.ChildNodes[1] = new QuadTreeNode<T>(rootNode, new RectF(rootNode.Region.X + Region.Width,
                        rootNode.Region.Y, Region.Width, Region.Height));
                    rootNode.ChildNodes[2] = new QuadTreeNode<T>(rootNode, new RectF(rootNode.Region.X,
                        rootNode.Region.Y + Region.Height, Region.Width, Region.Height));
                    rootNode.ChildNodes[3] = new QuadTreeNode<T>(rootNode, new RectF(rootNode.Region.X + Region.Width,
                        rootNode.Region.Y + Region.Height, Region.Width, Region.Height));
                    break;
                case 1:
                    rootNode = new QuadTreeNode<T>(null, new RectF(Region.X - Region.Width, Region.Y,
                        2 * Region.Width, 2 * Region.Height));
                    rootNode.ChildNodes = new QuadTreeNode<T>[4];
                    rootNode.ChildNodes[0] = new QuadTreeNode<T>(rootNode, new RectF(rootNode.Region.X, rootNode.Region.Y,
                        Region.Width, Region.Height));
                    rootNode.ChildNodes[1] = this;
                    rootNode.ChildNodes[2] = new QuadTreeNode<T>(rootNode, new RectF(rootNode.Region.X,
                        rootNode.Region.Y + Region.Height, Region.Width, Region.Height));
                    rootNode.ChildNodes[3] = new QuadTreeNode<T>(rootNode, new RectF(rootNode.Region.X + Region.Width, rootNode.Region.Y + Region.Height,
                        Region.Width, Region.Height));
                    break;
                case 2:
                    rootNode = new QuadTreeNode<T>(null, new RectF(Region.X, Region.Y - Region.Height,
                        2 * Region.Width, 2 * Region.Height));
                    rootNode.ChildNodes = new QuadTreeNode<T>[4];
                    rootNode.ChildNodes[0] = new QuadTreeNode<T>(rootNode, new RectF(rootNode.Region.X, rootNode.Region.Y,
                        Region.Width, Region.Height));
                    rootNode.ChildNodes[1] = new QuadTreeNode<T>(rootNode, new RectF(rootNode.Region.X + Region.Width, rootNode.Region.Y,
                        Region.Width, Region.Height));
                    rootNode.ChildNodes[2] = this;
                    rootNode.ChildNodes[3] = new QuadTreeNode<T>(rootNode, new RectF(rootNode.Region.X + Region.Width, rootNode.Region.Y + Region.Height,
                        Region.Width, Region.Height));
                    break;
                case 3:
                    rootNode = new QuadTreeNode<T>(null, new RectF(Region.X - Region.Width, Region.Y - Region.Height,
                        2 * Region.Width, 2 * Region.Height));
                    rootNode.ChildNodes = new QuadTreeNode<T>[4];
                    rootNode.ChildNodes[0] = new QuadTreeNode<T>(rootNode, new RectF(rootNode.Region.X, rootNode.Region.Y,
                        Region.Width, Region.Height));
                    rootNode.ChildNodes[1] = new QuadTreeNode<T>(rootNode, new RectF(rootNode.Region.X + Region.Width, rootNode.Region.Y,
                        Region.Width, Region.Height));
                    rootNode.ChildNodes[2] = new QuadTreeNode<T>(rootNode, new RectF(rootNode.Region.X, rootNode.Region.Y + Region.Height,
                        Region.Width, Region.Height));
                    rootNode.ChildNodes[3] = this;
                    break;
            }

            // Copies the old root's items up so the new root also lists every item in the tree,
            // which keeps each node holding its subtree's items.
            rootNode._items.AddRange(_items);
            // Once linked to a parent, the old root is no longer skipped by Remove and can have
            // its children collapsed.
            ParentNode = rootNode;

            return rootNode;
        }
    }

    public class QuadTree<T> : IEnumerable<T>
    {
        private readonly IntersectionTest _intersectionTestMethod;
        private readonly RootExpansionTest _rootExpansionTest;
        /// <summary>
        /// Area at or below which a node will not split, which bounds the tree's depth.
        /// </summary>
        private readonly float _minRegionArea;
        /// <summary>
        /// A leaf splits when its item count exceeds this value; the first constructor leaves it at
        /// 1.
        /// </summary>
        private readonly int _maxObjectsPerNode = 1;
        public QuadTreeNode<T> _rootNode;
        /// <summary>
        /// Region used by the point lookup and the enumerator. It starts as the same object as the
        /// root's region and is reassigned whenever the root grows.
        /// </summary>
        private IRectangle<float> _bounds;

        /// <summary>
        /// Where an item lies relative to a region, as returned by RootExpansionTest. INSIDE stops
        /// root growth; going by the mapping in _expandRootNode, LEFT and TOP mean smaller X and
        /// smaller Y.
        /// </summary>
        public enum Direction
        {
            INSIDE = 0,
            LEFT,
            TOP_LEFT,
            TOP,
            TOP_RIGHT,
            RIGHT,
            BOTTOM_RIGHT,
            BOTTOM,
            BOTTOM_LEFT
        }

        /// <summary>
        /// Decides whether an item belongs in a region. Add uses it to route items into children,
        /// and NodeItems(rect) uses it to filter results.
        /// </summary>
        public delegate bool IntersectionTest(IRectangle<float> rect, T item);

        /// <summary>
        /// Reports which side of the root region an item lies on, or INSIDE. When no test is given,
        /// the root never grows.
        /// </summary>
        public delegate Direction RootExpansionTest(IRectangle<float> rect, T item);

        /// <summary>
        /// Uses the default of one item per node before a split. The bounds object becomes both the
        /// root's region and _bounds.
        /// </summary>
        public QuadTree(IntersectionTest intersectionTestMethod, IRectangle<float> bounds, float minRegionArea, RootExpansionTest rootExpansionTest = null)
        {
            _intersectionTestMethod = intersectionTestMethod;
            _rootExpansionTest = rootExpansionTest;
            _bounds = bounds;
            _minRegionArea = minRegionArea;
            _rootNode = new QuadTreeNode<T>(null, bounds);
        }

        public QuadTree(IntersectionTest intersectionTestMethod, IRectangle<float> bounds, float minRegionArea, int maxObjectsPerNode, RootExpansionTest rootExpansionTest = null)
        {
            _intersectionTestMethod = intersectionTestMethod;
            _rootExpansionTest = rootExpansionTest;
            _maxObjectsPerNode = maxObjectsPerNode;
            _minRegionArea = minRegionArea;
            _bounds = bounds;
            _rootNode = new QuadTreeNode<T>(null, bounds);
        }

        /// <summary>
        /// Expands the Root Node of the tree based on the Item
        /// </summary>
        /// <param name="item">Object to test</param>
        private void _expandRootNode(T item)
        {
            if (_rootExpansionTest != null)
            {
                Direction dir;
                // Keeps doubling until the test reports INSIDE, so a distant item can grow the
                // root several times. Example: with root (0,0,10,10) and an item at x 35 reported
                // RIGHT, the root becomes (0,0,20,20) and then (0,0,40,40). The test must return
                // INSIDE for some doubled region, or this loop does not end.
                while ((dir = _rootExpansionTest(_rootNode.Region, item)) != Direction.INSIDE)
                {
                    switch (dir)
                    {
                        // Right and below map to index 0, so the old root stays at the origin
                        // corner and new area extends toward larger X and Y. LEFT and TOP map to 3
                        // and grow toward smaller X and Y, even for a purely horizontal or
                        // vertical direction.
                        case Direction.RIGHT:
                        case Direction.BOTTOM_RIGHT:
                        case Direction.BOTTOM:
                            _rootNode = _rootNode.CreateNewRootNode(0);
                            break;
                        case Direction.LEFT:
                        case Direction.TOP_LEFT:
                        case Direction.TOP:
                            _rootNode = _rootNode.CreateNewRootNode(3);
                            break;
                        // The mixed diagonals place the old root so growth goes toward smaller X
                        // and larger Y (1), or larger X and smaller Y (2).
                        case Direction.BOTTOM_LEFT:
                            _rootNode = _rootNode.CreateNewRootNode(1);
                            break;
                        case Direction.TOP_RIGHT:
                            _rootNode = _rootNode.CreateNewRootNode(2);
                            break;
                        // Only values outside the enum reach this case, since INSIDE ends the
                        // loop.
                        default:
                            throw new System.SystemException("invalid root node expansion.");
                    }

                    // Keeps _bounds equal to the grown root so point lookups and enumeration cover
                    // the new area.
                    _bounds = _rootNode.Region;
                }
            }
        }

        /// <summary>
        /// Removes the item from the tree
        /// </summary>
        /// <param name="item">Object to remove</param>
        public void Remove(T item)
        {
            // Because every node holds its subtree's items, the collected nodes include the root
            // and each ancestor of the leaves holding the item. The search visits the whole tree.
            List<QuadTreeNode<T>> nodes = new List<QuadTreeNode<T>>();
            _findQuadTreeNodes(_rootNode, item, nodes);

            // List.Remove drops only the first equal entry in each node, so an item added twice
            // remains once.
            foreach (var node in nodes)
                node._items.Remove(item);

            // A non-root node now at or under the threshold loses its children. Its own list
            // already holds all their items, so it becomes a complete leaf again. The root is
            // skipped because its ParentNode is null. The <= here matches the > used for
            // splitting.
            foreach (var node in nodes)
            {
                if (node.ParentNode != null)
                {
                    if (node._items.Count <= _maxObjectsPerNode)
                    {
                        if (node.ChildNodes != null)
                        {
                            node.ChildNodes = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the item to the tree
        /// </summary>
        /// <param name="item">Object to add</param>
        public void Add(T item)
        {
            // Grows the root first, when a direction test is set, so the item lies inside the root
            // region before routing starts.
            _expandRootNode(item);
            Add(_rootNode, item);
        }

        /// <summary>
        /// Adds every item in the list, expanding the root node for each as needed
        /// </summary>
        /// <param name="items">Item list to be added to the tree</param>
        public void AddRange(IEnumerable<T> items)
        {
            // Each item gets its own expansion check, so later items see the root as already grown
            // by earlier ones.
            foreach (var item in items)
            {
                _expandRootNode(item);
                Add(_rootNode, item);
            }
        }

        /// <summary>
        /// Executes action once for every item of the leaf nodes intersecting the rectangle
        /// </summary>
        /// <param name="rect">Region to search</param>
        /// <param name="action">Action to execute for each item</param>
        public void ForEach(IRectangle<float> rect, System.Action<T> action)
        {
            // Items spanning several quadrants sit in several leaves, and this list makes the
            // action run once per distinct item, compared with Equals. Unlike NodeItems(rect), no
            // per-item intersection test is applied, so the action also sees items that are in an
            // intersecting leaf but lie outside rect.
            var processedItems = new List<T>();
            forEach(_rootNode, rect, action, processedItems);
        }

        // get items from a position
        public T[] NodeItems(I2D<float> p)
        {
            // A point outside the tree's bounds returns null rather than an empty array.
            if (!_bounds.Contains(new VectorF2D(p.X, p.Y)))
                return default(T[]);

            // start at root
            QuadTreeNode<T> node = _rootNode;
            // Descends one level at a time into the first child, in index order, whose region
            // contains the point.
            while (node.ChildNodes != null)
            {
                // If no child contains the point, for example because of float rounding at an
                // edge, the search stops at this node and returns its items.
                QuadTreeNode<T> parent = node;
                for (int i = 0; i < 4; ++i)
                {
                    if (node.ChildNodes[i].Region.Contains(new VectorF2D(p.X, p.Y)))
                    {
                        node = node.ChildNodes[i];
                        break;
                    }
                }

                if (node == parent)
                    break;
            }

            // Returns every item stored in the reached node, meaning all items routed into that
            // region, not only those containing the point.
            return node._items.ToArray<T>();
        }

        // get items for a region
        public T[] NodeItems(IRectangle<float> rect)
        {
            // First gathers the distinct items of every leaf touching rect. It then keeps only the
            // items the intersection test accepts against rect itself, since a leaf can overlap
            // the query while some of its items do not.
            var candidates = new List<T>();
            forEach(_rootNode, rect, null, candidates);
            return candidates.Where(item => _intersectionTestMethod(rect, item)).ToArray();
        }

        // collect the items of all leaf nodes intersecting the region
        private void forEach(QuadTreeNode<T> node, IRectangle<float> rect, System.Action<T> action, List<T> processedItems)
        {
            // Prunes whole subtrees whose region misses the query.
            if (!node.Region.IntersectsWith(rect))
                return;

            if (node.ChildNodes != null)
            {
                for (int i = 0; i < 4; ++i)
                {
                    forEach(node.ChildNodes[i], rect, action, processedItems);
                }
            }
            else
            {
                // Only leaf lists are read, because interior nodes' lists also contain their
                // children's items.
                foreach (var item in node._items)
                {
                    if (processedItems.Contains(item))
                        continue;

                    processedItems.Add(item);

                    if (action != null)
                        action(item);
                }
            }
        }

        // recursive method to add item to the quad tree
        private void Add(QuadTreeNode<T> node, T item)
        {
            // Stores the item here before descending, which keeps each node's list covering its
            // subtree; Remove and CreateNewRootNode rely on this.
            node._items.Add(item);

            // child nodes found, add into childern
            if (node.ChildNodes != null)
            {
                // An item can intersect several children and is added to each one, which is why
                // queries remove duplicates.
                foreach (var childNode in node.ChildNodes)
                {
                    if (_intersectionTestMethod(childNode.Region, item))
                    {
                        Add(childNode, item);
                    }
                }
            }
            else if (node._items.Count > _maxObjectsPerNode)
            {
                if (node.CreateChildNodes(_minRegionArea))
                {
                    // Pushes every item of the node, the new one included, into each child it
                    // intersects, and these calls may split children in turn. Example with the
                    // default threshold of 1: the first item stays in the root leaf, the second
                    // makes the count 2, and both are moved down to their quadrants.
                    foreach (var childItem in node._items)
                    {
                        for (int i = 0; i < 4; ++i)
                        {
                            if (_intersectionTestMethod(node.ChildNodes[i].Region, childItem))
                            {
                                Add(node.ChildNodes[i], childItem);
                            }
                        }
                    }
                }
            }
        }

        // recursive method to find all nodes for an item
        private void _findQuadTreeNodes(QuadTreeNode<T> node, T item, List<QuadTreeNode<T>> nodes)
        {
            if (node._items.Contains(item))
                nodes.Add(node);

            // Visits all children without pruning by region, so the cost grows with the size of
            // the whole tree.
            if (node.ChildNodes != null)
            {
                foreach (var child in node.ChildNodes)
                    _findQuadTreeNodes(child, item, nodes);
            }
        }

        // enumerates all items within the bounds of the tree
        public IEnumerator<T> GetEnumerator()
        {
            // The query runs on the first MoveNext and yields from the resulting array, so later
            // changes to the tree do not affect an enumeration in progress. Only items the
            // intersection test places within _bounds are returned.
            var allitems = NodeItems(_bounds);
            foreach (var item in allitems)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Non-generic form required by IEnumerable; it forwards to the typed enumerator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
