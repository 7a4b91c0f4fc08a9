// Stand-in for the Grasshopper SDK (the host's, which no registry serves): the component base class, its
// parameters and data access, with only the members the plug-in uses, plus the few public calls with which the
// host creates, feeds, solves, menus and reads a component.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Only these four levels exist here; Grasshopper's GH_Exposure also has secondary, hidden and
    /// further levels.
    /// </summary>
    public enum GH_Exposure { primary, tertiary, quarternary, quinary }
    /// <summary>
    /// Only two levels exist here; Grasshopper's enum also has Blank and Remark, so a loop over the
    /// levels never meets remarks.
    /// </summary>
    public enum GH_RuntimeMessageLevel { Warning, Error }
    public enum GH_ParamAccess { item, list, tree }
    public enum GH_ParameterSide { Input, Output }
    public enum GH_ParamWireDisplay { @default, hidden }

    public interface IGH_Param
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        bool Optional { get; set; }
        bool MutableNickName { get; set; }
        GH_ParamAccess Access { get; set; }
        GH_ParamWireDisplay WireDisplay { get; set; }
        int SourceCount { get; set; }
        /// <summary>The items wired in (an input, one branch) or those the last solution set (an output).</summary>
        IGH_Structure VolatileData { get; set; }
    }

    public interface IGH_VariableParameterComponent
    {
        bool CanInsertParameter(GH_ParameterSide side, int index);
        IGH_Param CreateParameter(GH_ParameterSide side, int index);
        void VariableParameterMaintenance();
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_Structure tree);
        int Util_CountNullRefs<T>(List<T> list);
        List<T> Util_RemoveNullRefs<T>(List<T> list);
        GH_Path ParameterTargetPath(int index);
    }

    public class GH_ParamServerEventArgs : EventArgs
    {
        public GH_ParameterSide ParameterSide { get; set; }
        public int ParameterIndex { get; set; }
        public IGH_Param Parameter { get; set; }
    }

    public class GH_ComponentParamServer
    {
        public delegate void ParameterSourcesChangedEventHandler(object sender, GH_ParamServerEventArgs e);
        public event ParameterSourcesChangedEventHandler ParameterSourcesChanged;

        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        public bool RegisterInputParam(IGH_Param param) { Input.Add(param); return true; }
        public bool RegisterOutputParam(IGH_Param param) { Output.Add(param); return true; }
        public void OnParametersChanged() { }

        /// <summary>Host call: wires this many sources into a parameter, as a user drags wires onto it.</summary>
        public void WireSources(GH_ParameterSide side, int index, int sourceCount)
        {
            var param = (side == GH_ParameterSide.Input ? Input : Output)[index];
            param.SourceCount = sourceCount;
            ParameterSourcesChanged?.Invoke(this, new GH_ParamServerEventArgs { ParameterSide = side, ParameterIndex = index, Parameter = param });
        }
    }

    public abstract class GH_Component
    {
        readonly Dictionary<string, bool> values = new Dictionary<string, bool>();
        readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name; NickName = nickname; Category = category; SubCategory = subCategory;
            Params = new GH_ComponentParamServer();
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public string Name { get; }
        public string NickName { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public GH_ComponentParamServer Params { get; }
        public string Message { get; set; }
        public bool Hidden { get; set; }
        public virtual GH_Exposure Exposure { get { return GH_Exposure.primary; } }
        public abstract Guid ComponentGuid { get; }
        protected virtual Bitmap Icon { get { return null; } }
        /// <summary>Host call: the icon the host draws.</summary>
        public Bitmap Icon_24x24 { get { return Icon; } }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void ValuesChanged() { }
        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }

        public bool GetValue(string name, bool defaultValue) { bool v; return values.TryGetValue(name, out v) ? v : defaultValue; }
        public void SetValue(string name, bool value) { values[name] = value; ValuesChanged(); }
        /// <summary>
        /// Records nothing here; Grasshopper adds an undo record to the component's document.
        /// </summary>
        public void RecordUndoEvent(string name) { }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) { messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text)); }
        /// <summary>Host call: the messages of the last solution at this level.</summary>
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) { return messages.Where(m => m.Key == level).Select(m => m.Value).ToList(); }

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text, null, click) { Enabled = enabled, Checked = @checked };
            menu.Items.Add(item);
            return item;
        }

        /// <summary>Host call: builds the component's context menu.</summary>
        public void AppendMenuItems(ToolStripDropDown menu) { AppendAdditionalComponentMenuItems(menu); }

        /// <summary>Host call: gives an input these items, replacing what it held.</summary>
        public void SetInputData(int index, IEnumerable items)
        {
            var data = new GH_Structure<object>();
            data.AppendRange(items.Cast<object>(), new GH_Path(0));
            Params.Input[index].VolatileData = data;
        }

        /// <summary>Host call: runs one solution; its outputs and messages replace the last ones, and what it throws becomes an error.</summary>
        public void ComputeData()
        {
            messages.Clear();
            foreach (var output in Params.Output) output.VolatileData = new GH_Structure<object>();
            // SolveInstance runs exactly once per call, whatever the inputs' access. Grasshopper
            // runs it once per item match across item and list inputs, and skips it with a warning
            // when a non-optional input has no data, which this stub never checks.
            try { SolveInstance(new DataAccess(this)); }
            catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message); }
        }

        /// <summary>
        /// Here this solves the component at once; in Grasshopper it expires the component and,
        /// with recompute, asks its document for a new solution.
        /// </summary>
        public void ExpireSolution(bool recompute) { if (recompute) ComputeData(); }

        public class GH_InputParamManager
        {
            readonly GH_Component owner;
            internal GH_InputParamManager(GH_Component owner) { this.owner = owner; }
            public IGH_Param this[int index] { get { return owner.Params.Input[index]; } }

            int Add(string name, string nickname, string description, GH_ParamAccess access, params object[] defaults)
            {
                // Every input is a Param_GenericObject, whichever Add method registered it, so
                // nothing is cast to mesh, point, integer or the like on the way in, as
                // Grasshopper's typed parameters do. Defaults go into VolatileData, where
                // Grasshopper keeps them as persistent data, so SetInputData overwrites them.
                var param = new Param_GenericObject { Name = name, NickName = nickname, Description = description, Access = access };
                foreach (var value in defaults) param.VolatileData.Branch(new GH_Path(0)).Add(value);
                owner.Params.RegisterInputParam(param);
                return owner.Params.Input.Count - 1;
            }

            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) { return Add(name, nickname, description, access, @default); }
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddBoxParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            /// <summary>
            /// Does nothing here; in Grasshopper it turns off the preview of the parameter at that
            /// index.
            /// </summary>
            public void HideParameter(int index) { }
        }

        public class GH_OutputParamManager
        {
            readonly GH_Component owner;
            internal GH_OutputParamManager(GH_Component owner) { this.owner = owner; }

            int Add(string name, string nickname, string description, GH_ParamAccess access)
            {
                owner.Params.RegisterOutputParam(new Param_GenericObject { Name = name, NickName = nickname, Description = description, Access = access });
                return owner.Params.Output.Count - 1;
            }

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access); }
            public void Register_StringParam(string name, string nickname, string description) { Add(name, nickname, description, GH_ParamAccess.item); }
            public void Register_MeshParam(string name, string nickname, string description) { Add(name, nickname, description, GH_ParamAccess.item); }
        }

        /// <summary>One solution's access to the component's inputs and outputs.</summary>
        class DataAccess : IGH_DataAccess
        {
            readonly GH_Component owner;
            internal DataAccess(GH_Component owner) { this.owner = owner; }

            /// <summary>The input's items as T: plain values asked for as goo are wrapped; a mesh is handed as a copy.</summary>
            List<T> Items<T>(int index)
            {
                return owner.Params.Input[index].VolatileData.Branch(new GH_Path(0)).Cast<object>().Select(item =>
                {
                    if (item is Rhino.Geometry.Mesh) item = ((Rhino.Geometry.Mesh)item).DuplicateMesh();
                    if (item == null || item is T) return (T)item;
                    if (typeof(T) == typeof(IGH_Goo)) return (T)(object)new GH_ObjectWrapper(item);
                    return (T)Activator.CreateInstance(typeof(T), item);
                }).ToList();
            }

            public bool GetData<T>(int index, ref T destination)
            {
                var items = Items<T>(index);
                if (items.Count == 0) return false;
                destination = items[0];
                return true;
            }

            public bool GetDataList<T>(int index, List<T> list)
            {
                var items = Items<T>(index);
                list.AddRange(items);
                return items.Count > 0;
            }

            GH_Structure<object> Output(int index)
            {
                var tree = new GH_Structure<object>();
                owner.Params.Output[index].VolatileData = tree;
                return tree;
            }

            public bool SetData(int index, object data) { Output(index).AppendRange(new[] { data }, new GH_Path(0)); return true; }
            public bool SetDataList(int index, IEnumerable data) { Output(index).AppendRange(data.Cast<object>(), new GH_Path(0)); return true; }
            public bool SetDataTree(int index, IGH_Structure tree) { owner.Params.Output[index].VolatileData = tree; return true; }
            public int Util_CountNullRefs<T>(List<T> list) { return list.Count(x => x == null); }
            public List<T> Util_RemoveNullRefs<T>(List<T> list) { return list.Where(x => x != null).ToList(); }
            public GH_Path ParameterTargetPath(int index) { return new GH_Path(0); }
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_GenericObject : IGH_Param
    {
        public string Name { get; set; } = "Data";
        public string NickName { get; set; } = "Data";
        public string Description { get; set; } = "";
        public bool Optional { get; set; }
        public bool MutableNickName { get; set; } = true;
        public GH_ParamAccess Access { get; set; }
        public GH_ParamWireDisplay WireDisplay { get; set; }
        public int SourceCount { get; set; }
        public IGH_Structure VolatileData { get; set; } = NewData();

        static GH_Structure<object> NewData() { var data = new GH_Structure<object>(); data.EnsurePath(new GH_Path(0)); return data; }
    }
}
