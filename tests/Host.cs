using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;

// WinForms text layout (libgdiplus under Mono) is not thread-safe: the menus are built one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MeshEdit.Tests
{
    /// <summary>Does the host's part for a test: feeds a component, solves it, clicks its menu and reads it.</summary>
    static class Host
    {
        public static T Run<T>(T component, params IEnumerable[] inputs) where T : GH_Component
        {
            for (int i = 0; i < inputs.Length; i++) component.SetInputData(i, inputs[i]);
            component.ComputeData();
            return component;
        }

        public static void Click(GH_Component component, string text)
        {
            using (var menu = new ToolStripDropDown())
            {
                component.AppendMenuItems(menu);
                menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text == text).PerformClick();
            }
        }

        /// <summary>All items of an output, branch after branch.</summary>
        public static List<object> Out(GH_Component component, int output)
        {
            var data = component.Params.Output[output].VolatileData;
            return data.Paths.SelectMany(p => data.Branch(p).Cast<object>()).ToList();
        }

        public static T Out<T>(GH_Component component, int output) { return (T)Out(component, output).Single(); }
    }
}
