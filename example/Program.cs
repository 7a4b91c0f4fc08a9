// The start: plays the host's part. Loads the MeshEdit components, reads a point file and runs a small
// definition through them, printing every output and runtime message.
// Usage: Example.exe <points file: x y z [r g b] a line> <U> <V>
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

static class Program
{
    static int Main(string[] args)
    {
        // Any other argument count prints the usage to standard error and exits with code 2 before
        // anything is loaded; a completed run returns 0.
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: Example.exe <points file> <U> <V>");
            return 2;
        }

        // 1. Load the plug-in and create its components, as the host does.
        var assembly = Assembly.Load("MeshEdit");
        // Every exported, non-abstract type deriving from GH_Component is created through its
        // parameterless constructor, so a type without one makes CreateInstance throw and ends the
        // run; constructing a component also registers its parameters.
        var components = assembly.GetExportedTypes()
            .Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract)
            .Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();
        Console.WriteLine("Loaded {0} components from {1}:", components.Count, assembly.GetName().Name);
        foreach (var c in components)
        {
            // A component with no icon prints as 0x0 instead of failing.
            var icon = c.Icon_24x24;
            Console.WriteLine("  {0} ({1}) {2}/{3} {4} icon {5}x{6}", c.Name, c.NickName, c.Category, c.SubCategory,
                c.Exposure, icon == null ? 0 : icon.Width, icon == null ? 0 : icon.Height);
        }
        // Looks a component up by exact, case-sensitive nickname; First throws when none matches,
        // so a nickname that no loaded component carries stops the run at that call.
        Func<string, GH_Component> get = nick => components.First(c => c.NickName == nick);

        // 2. Read the points, their colours if given, and U and V.
        var points = new List<Point3d>();
        var colours = new List<Color>();
        foreach (var line in File.ReadAllLines(args[0]).Where(l => l.Trim().Length > 0))
        {
            // Numbers may be separated by spaces, tabs or commas and are parsed with the invariant
            // culture, so the decimal mark is always a dot; the line "1 2 3 255 128 0" gives the
            // point (1, 2, 3) and the colour (255, 128, 0), while a line with fewer than three
            // numbers throws.
            var v = line.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            points.Add(new Point3d(v[0], v[1], v[2]));
            // Colour values are truncated to int, and FromArgb throws outside 0 to 255; lines with
            // fewer than six numbers add no colour, so colours.Count can be less than
            // points.Count.
            if (v.Length >= 6) colours.Add(Color.FromArgb((int)v[3], (int)v[4], (int)v[5]));
        }
        // w holds the V count.
        int u = int.Parse(args[1]), w = int.Parse(args[2]);
        Console.WriteLine();
        Console.WriteLine("{0} points, {1} colours, U = {2}, V = {3}", points.Count, colours.Count, u, w);

        // 3. The definition.
        var fromPoints = Run(get("FromPoints"), points, new[] { u }, new[] { w }, colours);
        var mesh = Items(fromPoints, 0);

        Run(get("Area"), mesh);
        Run(get("Flip"), mesh);
        Run(get("NakedEdge"), mesh);
        Run(get("Explode"), mesh, new[] { true });
        Run(get("cullVertices"), mesh);
        var addAttributes = Run(get("AddAttr2Mesh"), mesh, new[] { false }, points.Select(p => p.Z));
        Run(get("ExtractAttr"), Items(addAttributes, 1));

        Click(Run(get("HullPt"), points), "3D Convex Hull");
        Click(Run(get("ConvexHull"), points), "PlanktonMesh");
        Run(get("Del3D"), points);
        Click(Run(get("Del3DCell"), points), "PlanktonMesh");
        // The empty array leaves input 1 without items for the first solutions; a box is put there
        // further down.
        var voronoi = Run(get("3DVoro"), points, new object[0]);
        Click(voronoi, "PlanktonMesh");
        Click(voronoi, "weld");
        // Only input 1 is replaced; input 0 still holds the points from the Run call, and Solve
        // recomputes without rewiring anything.
        voronoi.SetInputData(1, new[] { new Box(new BoundingBox(points)) });
        Solve(voronoi, "with B = the points' bounding box");
        return 0;
    }

    /// <summary>Wires the inputs in order, solves and prints.</summary>
    static GH_Component Run(GH_Component component, params IEnumerable[] inputs)
    {
        // Input i receives inputs[i]; inputs past the array's end keep what they held, and passing
        // more arrays than the component has inputs throws from the Input list.
        for (int i = 0; i < inputs.Length; i++) component.SetInputData(i, inputs[i]);
        Solve(component, "");
        return component;
    }

    static void Solve(GH_Component component, string how)
    {
        component.ComputeData();
        Print(component, how);
    }

    /// <summary>Clicks a menu item on the component's real context menu; the component solves again.</summary>
    static void Click(GH_Component component, string text)
    {
        // The menu is built anew for each click and disposed afterwards. Click never calls
        // ComputeData itself, so what Print reports comes from the item's own click handler. First
        // throws when no item carries exactly that text.
        using (var menu = new ToolStripDropDown())
        {
            component.AppendMenuItems(menu);
            var item = menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text == text);
            item.PerformClick();
        }
        Print(component, "after menu \"" + text + "\"");
    }

    static IEnumerable Items(GH_Component component, int output)
    {
        var data = component.Params.Output[output].VolatileData;
        // Concatenates every branch in path order into one flat list; ToList copies the items out,
        // so a later solution that replaces the output's data leaves this list unchanged.
        return data.Paths.SelectMany(p => data.Branch(p).Cast<object>()).ToList();
    }

    static void Print(GH_Component component, string how)
    {
        Console.WriteLine();
        Console.WriteLine("== {0} {1}{2}", component.NickName, how, string.IsNullOrEmpty(component.Message) ? "" : " [" + component.Message + "]");
        // Messages are grouped by level, in the enum's declared order.
        foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
            foreach (var m in component.RuntimeMessages(level)) Console.WriteLine("  {0}: {1}", level, m);
        foreach (var output in component.Params.Output)
        {
            var data = output.VolatileData;
            // An output with no branches prints nothing.
            if (data.Paths.Count == 0) continue;
            if (output.Access == GH_ParamAccess.tree)
            {
                Console.WriteLine("  {0} ({1}): tree of {2} branches", output.Name, output.NickName, data.Paths.Count);
                foreach (var path in data.Paths)
                    Console.WriteLine("    {0} {1}", path, string.Join("; ", data.Branch(path).Cast<object>().Select(Format)));
            }
            else
            {
                // List and item outputs show only their first branch. An item output holding
                // exactly one value prints on the same line; anything else, including an empty
                // first branch, prints as a counted list.
                var items = data.Branch(data.Paths[0]).Cast<object>().ToList();
                if (output.Access == GH_ParamAccess.item && items.Count == 1)
                    Console.WriteLine("  {0} ({1}): {2}", output.Name, output.NickName, Format(items[0]));
                else
                {
                    Console.WriteLine("  {0} ({1}): list of {2}", output.Name, output.NickName, items.Count);
                    foreach (var item in items) Console.WriteLine("    {0}", Format(item));
                }
            }
        }
    }

    static string Format(object item)
    {
        // Meshes are written out vertex by vertex and face by face, polylines as a bracketed point
        // list and null as <null>; any other item uses its own ToString.
        var mesh = item as Mesh;
        if (mesh != null)
            return mesh + ": vertices " + string.Join(" ", mesh.Vertices.Select(v => "(" + v + ")")) +
                ", faces " + string.Join(" ", Enumerable.Range(0, mesh.Faces.Count).Select(i => mesh.Faces.GetFace(i)));
        var polyline = item as Polyline;
        if (polyline != null) return "[" + string.Join(" ", polyline.Select(p => "(" + p + ")")) + "]";
        return item == null ? "<null>" : item.ToString();
    }
}
