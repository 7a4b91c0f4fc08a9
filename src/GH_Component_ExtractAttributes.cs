/*
 * Exposes the user strings stored on a mesh: output 0 lists every key, and each later output
 * carries the values of one key in key order. The component has variable outputs, where output 0
 * is fixed and every later output is a generic list parameter named Attr 0, Attr 1 and so on by
 * VariableParameterMaintenance. That renaming runs at registration and again whenever the
 * source-change handler appends an output, so names stay aligned with positions. SolveInstance
 * fills only as many attribute outputs as both the keys and the outputs allow.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace MeshEdit
{
  public class GH_Component_ExtractAttributes : GH_Component, IGH_VariableParameterComponent
  {
    public GH_Component_ExtractAttributes()
      : base("Mesh ExtractAttributes","ExtractAttr"
          , "Extract attributes from a Mesh"
          , "Mesh","Analysis"
          ) {Params.ParameterSourcesChanged += Event_ParameterSourcesChanged;}


    #region IGH_VariableParrent methods

    /// <summary>
    /// Only output slots after index 0 can be inserted, and CanRemoveParameter applies the same
    /// rule, which keeps the Data output fixed in first place.
    /// </summary>
    public bool CanInsertParameter(GH_ParameterSide side, int index)
    {
      if (side == GH_ParameterSide.Input)
        return false;
      if (index == 0) //don't allow for index 0
        return false;

      return true;
    }

    public bool CanRemoveParameter(GH_ParameterSide side, int index)
    {
      if (side == GH_ParameterSide.Input)
        return false;

      if (index == 0)
        return false;

      return true;
    }

    public IGH_Param CreateParameter(GH_ParameterSide side, int index)
    {
      //always generic
      IGH_Param output = new Param_GenericObject();
      return output;
    }

    public bool DestroyParameter(GH_ParameterSide side, int index)
    {
      //always delete
      return true;
    }

    /// <summary>
    /// Adds one output when the last output reports at least two sources, then renumbers all
    /// attribute outputs and signals that the parameter layout changed.
    /// </summary>
    void Event_ParameterSourcesChanged(Object sender, GH_ParamServerEventArgs e)
    {
      // When adding new output parameters we need to register
      // those with the parameter manager to ensure that its
      // state is stored in the GH document.
      if (e.ParameterSide == GH_ParameterSide.Output && e.ParameterIndex == Params.Output.Count - 1)
      {
        var src = e.Parameter.SourceCount;
        if (src < 2)
          return; // No action, returning before parameter is registered.

        // Passing Output.Count as the index places the new parameter after every existing one;
        // CreateParameter ignores side and index and returns a generic object parameter.
        IGH_Param param = this.CreateParameter(GH_ParameterSide.Output, Params.Output.Count);
        Params.RegisterOutputParam(param);

        VariableParameterMaintenance();

        Params.OnParametersChanged();
      }
    }


    public void VariableParameterMaintenance()
    {

      int n = Params.Output.Count;
      // Starts at 1 so the Data output keeps its own name; output i is labelled i - 1, so the
      // third output becomes Attr 1 with nickname 1.
      for (int i = 1; i < n; i++)
      {
        Params.Output[i].Name        = string.Format("Attr {0}", i - 1);
        Params.Output[i].NickName    = string.Format("{0}", i - 1);
        Params.Output[i].Description = string.Format("Extracted attribute #{0}",i - 1);

        Params.Output[i].Optional    = true;
        Params.Output[i].MutableNickName = false;


        Params.Output[i].Access = GH_ParamAccess.list;
      }

    }

    #endregion
    //*************************************************************


    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddMeshParameter("Mesh","M","Mesh to add Attributes",GH_ParamAccess.item);
    }


    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddTextParameter("Data","D","Data List",GH_ParamAccess.list);
      pManager.AddGenericParameter("Attr 0","0","Extracted attribute #0",GH_ParamAccess.list);
      VariableParameterMaintenance();
    }


    protected override void SolveInstance(IGH_DataAccess DA)
    {
      Mesh inputMesh = new Mesh();
      if(!DA.GetData(0,ref inputMesh)) return;
      if(inputMesh == null) return;
      List<string> keys = new List<string>( inputMesh.GetUserStrings().AllKeys );

      // Output 0 holds the key list, so Output.Count - 1 is the number of attribute slots; with 5
      // keys and 4 outputs, the last 2 keys are not emitted.
      if (Params.Output.Count-1 < keys.Count){
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The mesh still contains more attributes than output parameters.");
      }

      DA.SetDataList(0, keys);
      int attrNum = keys.Count;
      int outputAttrNum = Params.Output.Count;
      int maximumRange = Math.Min(attrNum, outputAttrNum-1);
      for (int i = 0; i < maximumRange; i++)
      {
        string keyStrings = inputMesh.GetUserString(keys[i]);
        char[] delimiter = { ';'};
        string[] attrElements = keyStrings.Split(delimiter);
        // Each value is split on semicolons and the last piece is dropped, which suits values that
        // end with a separator: "1;2;3;" splits into four pieces, the last one empty, and yields
        // 1, 2, 3. A value with no semicolon yields an empty list.
        List<string> attr = new List<string>(attrElements.Length - 1);
        for (int r = 0; r < attrElements.Length-1; r++) 
        {
          attr.Add(attrElements[r]);
        }
        DA.SetDataList(i+1, attr);
      }
    }

  public override GH_Exposure Exposure
  { get { return GH_Exposure.quarternary; }}
    public override Guid ComponentGuid
    { get { return new Guid("770B71BF-1A1D-45D1-BC55-CC2A6B097070"); }}
    protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.nv; }}

  }
}
