// Stand-in for the Grasshopper SDK (the host's, which no registry serves): data paths, trees and goo wrappers,
// with only the members the plug-in uses and those the host reads them by.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path : IEquatable<GH_Path>
    {
        readonly int[] indices;
        public GH_Path(params int[] indices) { this.indices = indices; }
        public GH_Path AppendElement(int index) { return new GH_Path(indices.Concat(new[] { index }).ToArray()); }

        public bool Equals(GH_Path other) { return other != null && indices.SequenceEqual(other.indices); }
        public override bool Equals(object obj) { return Equals(obj as GH_Path); }
        public override int GetHashCode() { return indices.Aggregate(17, (h, i) => h * 31 + i); }
        public override string ToString() { return "{" + string.Join(";", indices) + "}"; }
    }

    /// <summary>Branches of items, each under a path; the host reads any tree through this.</summary>
    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        IList Branch(GH_Path path);
    }

    public class GH_Structure<T> : IGH_Structure
    {
        readonly List<GH_Path> paths = new List<GH_Path>();
        readonly Dictionary<GH_Path, List<T>> branches = new Dictionary<GH_Path, List<T>>();

        public IList<GH_Path> Paths { get { return paths; } }
        public IList Branch(GH_Path path) { return branches[path]; }

        public List<T> EnsurePath(GH_Path path)
        {
            List<T> branch;
            if (!branches.TryGetValue(path, out branch))
            {
                branches[path] = branch = new List<T>();
                paths.Add(path);
            }
            return branch;
        }

        public void AppendRange(IEnumerable<T> items, GH_Path path) { EnsurePath(path).AddRange(items); }
    }

    public class DataTree<T> : GH_Structure<T>
    {
        /// <summary>Adds to the last branch.</summary>
        public void Add(T item) { EnsurePath(Paths[Paths.Count - 1]).Add(item); }
        public void AddRange(IEnumerable<T> items, GH_Path path) { AppendRange(items, path); }
    }
}

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
    }

    /// <summary>A wrapped value; it reads as its value.</summary>
    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected GH_Goo(T value) { Value = value; }
        public T Value { get; set; }
        public override string ToString() { return Value == null ? "" : Value.ToString(); }
    }

    public class GH_Integer : GH_Goo<int> { public GH_Integer(int value) : base(value) { } }
    public class GH_Box : GH_Goo<Box> { public GH_Box(Box value) : base(value) { } }
    public class GH_Colour : GH_Goo<Color> { public GH_Colour(Color value) : base(value) { } }
    /// <summary>Any other value asked for as goo.</summary>
    public class GH_ObjectWrapper : GH_Goo<object> { public GH_ObjectWrapper(object value) : base(value) { } }
}
