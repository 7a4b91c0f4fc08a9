/*
 * Copies an input mesh and writes user strings onto the copy, one per variable data input, keyed
 * by that input's nickname. Input 0 (mesh) and input 1 (clear flag) are fixed. From index 2 on,
 * inputs are generic lists that can be added or removed, and wiring the last one appends a fresh
 * input through OnParameterSourcesChanged. VariableParameterMaintenance renumbers the names and
 * resets access and options of the variable inputs. SolveInstance joins each list into one
 * semicolon-terminated string and reports, per input, what it stored.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;

namespace MeshEdit
{
    public class GH_Component_AddAttributes : GH_Component, IGH_VariableParameterComponent
    {
        public GH_Component_AddAttributes()
            : base("Mesh AddAttributes", "AddAttr2Mesh", "Add Attributes to a Mesh", "Mesh", "Analysis")
        {
            // Subscribing in the constructor routes every wiring change on this component's
            // parameters to the handler below.
            this.Params.ParameterSourcesChanged += new GH_ComponentParamServer.ParameterSourcesChangedEventHandler(OnParameterSourcesChanged);
        }


        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Indices below 2 are refused, which keeps the mesh and clear inputs at the fixed
            // positions SolveInstance reads by index.
            if (side != GH_ParameterSide.Input) return false;
            if (index < 2) return false;
            return true;
        }
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            if (side != GH_ParameterSide.Input) return false;
            if (index < 2) return false;
            return true;
        }
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // Side and index are ignored, so every new input is a generic object parameter;
            // VariableParameterMaintenance then sets its name and list access.
            return new Param_GenericObject();
        }
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }





        void OnParameterSourcesChanged(object sender, GH_ParamServerEventArgs e)
        {
            if (e.ParameterSide == GH_ParameterSide.Input)
            {
                int lastix = e.ParameterIndex;
                int lastindx = Params.Input.Count - 1;
                // Only wiring into the last input counts: once it has a source, a new input is added.
                if (lastix == lastindx)
                {
                    var newportcount = e.Parameter.SourceCount;
                    if (newportcount > 0)
                    {
                        // The current input count is passed as the new slot at the end. For
                        // example, with Mesh, Clear and Data 0, wiring Data 0 (index 2, the last)
                        // adds an input at index 3.
                        IGH_Param param = this.CreateParameter(GH_ParameterSide.Input, this.Params.Input.Count);
                        Params.RegisterInputParam(param);
                        this.VariableParameterMaintenance();
                        Params.OnParametersChanged();
                    }
                }
            }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            int index = pManager.AddMeshParameter("Mesh", "M", "Mesh to add Attributes", GH_ParamAccess.item);
            if (index > -1)
            {
                // Hides the wire into the mesh input without affecting the data it carries.
                pManager[index].WireDisplay = GH_ParamWireDisplay.hidden;
                // Clear defaults to false and is optional, so existing attributes are kept unless
                // it is set.
                pManager.AddBooleanParameter("Clear", "[C]", "Clear all Attributes", GH_ParamAccess.item, false);
                pManager[1].Optional = true;
                pManager.AddGenericParameter("Data 0", "Data 0", "Attribute to add #0", GH_ParamAccess.list);
            }
            VariableParameterMaintenance();
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Output 0 gets the per-input report list, or a single error text from the catch
            // block.
            pManager.Register_StringParam("RuntimeMessage", "out", "Print, Reflect and Error Streams");
            pManager.Register_MeshParam("Mesh", "M", "The constructed mesh");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh M = new Mesh();
            List<string> runtimeMessages = new List<string>();
            bool ClearQ = false;

            if (!DA.GetData(0, ref M)) { return; }

            // The copy is the one that gets modified, so the incoming mesh is untouched and M can
            // be returned unchanged if anything throws.
            Mesh Mo = M.DuplicateMesh();
            try
            {
                DA.GetData(1, ref ClearQ);
                // Clearing sets every existing key to an empty string rather than removing it. It
                // runs before the new attributes are written, so inputs can refill the same keys
                // in the same run.
                if (ClearQ == true)
                {
                    List<string> keys = new List<string>(Mo.GetUserStrings().AllKeys);
                    for (int j = 0; j < keys.Count; j++)
                    {
                        Mo.SetUserString(keys[j], string.Empty);
                    }
                }

                string strDataValues = string.Empty;
                int count = Params.Input.Count;
                // Starting at 2 skips the mesh and clear inputs. Values 1.5 and 3 become "1.5;3;"
                // under the input's nickname, while an empty or unwired input stores an empty
                // string and is reported as cleaned. When two inputs share a nickname, the later
                // one overwrites the earlier.
                for (int i = 2; i < count; ++i)
                {
                    List<IGH_Goo> dataValues = new List<IGH_Goo>();
                    DA.GetDataList(i, dataValues);
                    int dataValuesLength = dataValues.Count;
                    strDataValues = string.Empty;
                    for (int j = 0; j < dataValuesLength; ++j)
                        strDataValues += dataValues[j].ToString() + ";";
                    Mo.SetUserString(Params.Input[i].NickName.ToString(), strDataValues);
                    if (dataValuesLength == 0)
                    {
                        runtimeMessages.Add(Params.Input[i].NickName.ToString() + "  cleaned");
                    }
                    else { runtimeMessages.Add(Params.Input[i].NickName.ToString() + "  " + dataValuesLength + " values added"); }
                }
                DA.SetDataList(0, runtimeMessages);
                DA.SetData(1, Mo);
            }
            catch (Exception)
            {
                DA.SetData(0, "no attributes could be added... output of the original mesh");
                DA.SetData(1, M);
            }
        }

        public void VariableParameterMaintenance()
        {
            int count = Params.Input.Count;
            for (int ii = 2; ii < count; ++ii)
            {
                IGH_Param param = Params.Input[ii];
                // The number is the position among the variable inputs, so input index 4 becomes
                // "Data 2".
                string str = String.Format("Data {0}", ii - 2);
                // A nickname other than exactly "Data" is kept as the user set it; only "Data" is
                // replaced by the numbered default.
                if (Params.Input[ii].NickName.ToString() != "Data")
                {
                    Params.Input[ii].NickName = Params.Input[ii].NickName;
                }
                else { Params.Input[ii].NickName = String.Format("Data {0}", ii - 2); }

                // Update name
                param.Name = str;
                // Description of function of item
                Params.Input[ii].Description = String.Format("Attribute to add # {0}", ii - 2);
                // Marks the input as optional
                Params.Input[ii].Optional = true;
                // Can rename params by right-clicked on param
                Params.Input[ii].MutableNickName = true;
                // how param is access, here using a list
                Params.Input[ii].Access = GH_ParamAccess.list;
            }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quarternary; }
        }
        public override Guid ComponentGuid
        {
            // Saved definitions find this component by this GUID, so it must stay unchanged.
            get { return new Guid("B156650F-5B94-4B59-9AD5-AD466435D1BC"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return (MeshEdit.Properties.Resources.nu);
            }
        }
    }
}
