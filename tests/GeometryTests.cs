using System.Linq;
using galverex.Geometry;
using Xunit;

namespace ProofsAndAlgorithms.Tests
{
    public class GeometryTests
    {
        // G12
        [Fact]
        public void QuadTreeGrowsRootAndQueries()
        {
            var tree = new QuadTree<RectF>((r, item) => r.IntersectsWith(item), new RectF(0, 0, 10, 10), 1,
                (r, item) => item.X >= r.X + r.Width || item.Y >= r.Y + r.Height ? QuadTree<RectF>.Direction.BOTTOM_RIGHT : QuadTree<RectF>.Direction.INSIDE);
            tree.Add(new RectF(1, 1, 1, 1));
            tree.Add(new RectF(15, 15, 1, 1));
            tree.Add(new RectF(25, 3, 1, 1));

            Assert.Equal(40, tree._rootNode.Region.Width);
            Assert.All(tree._rootNode.ChildNodes, child => Assert.Same(tree._rootNode, child.ParentNode));
            var found = tree.NodeItems(new RectF(14, 14, 3, 3));
            Assert.Equal(new RectF(15, 15, 1, 1), Assert.Single(found));
            Assert.Equal(3, tree.Count());
        }
    }
}
