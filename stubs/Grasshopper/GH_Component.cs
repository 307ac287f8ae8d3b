// A plain stand-in for the host's Grasshopper.dll.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace Grasshopper.Kernel
{
  public enum GH_ParamAccess { item, list }

  public enum GH_Exposure { secondary }

  public interface IGH_PreviewArgs
  {
  }

  public interface IGH_DataAccess
  {
    bool GetData<T>(int index, ref T destination);
    bool GetDataList<T>(int index, List<T> list);
    void SetDataList(int index, IEnumerable data);
  }

  public class GH_DataAccess : IGH_DataAccess
  {
    object[] inputs;
    public List<object>[] Outputs;

    public GH_DataAccess(object[] inputs, int outputCount)
    {
      this.inputs = inputs;
      Outputs = new List<object>[outputCount];
    }

    /// <summary>
    /// Casts directly, so a value of another type throws here; Grasshopper converts where it can
    /// and returns false when conversion fails.
    /// </summary>
    public bool GetData<T>(int index, ref T destination)
    {
      if (inputs[index] == null) { return false; }
      destination = (T)inputs[index];
      return true;
    }

    public bool GetDataList<T>(int index, List<T> list)
    {
      List<T> items = inputs[index] as List<T>;
      if (items == null || items.Count == 0) { return false; }
      list.AddRange(items);
      return true;
    }

    public void SetDataList(int index, IEnumerable data)
    {
      Outputs[index] = new List<object>();
      foreach (object item in data) { Outputs[index].Add(item); }
    }
  }

  public class GH_Param
  {
    public string NickName;
    public bool Optional;
  }

  public class GH_ParamManager : List<GH_Param>
  {
    public void Register_StringParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item)
    {
      Add(new GH_Param { NickName = nickname });
    }

    public void Register_BooleanParam(string name, string nickname, string description)
    {
      Add(new GH_Param { NickName = nickname });
    }
  }

  public class GH_InputParamManager : GH_ParamManager
  {
  }

  public class GH_OutputParamManager : GH_ParamManager
  {
  }

  public class GH_HostContext : SynchronizationContext
  {
    public BlockingCollection<Action> Posted = new BlockingCollection<Action>();

    public override void Post(SendOrPostCallback d, object state)
    {
      Posted.Add(delegate { d(state); });
    }
  }

  public abstract class GH_Component
  {
    public string Name;
    public string NickName;
    public string Category;
    public string SubCategory;
    public GH_OutputParamManager Outputs = new GH_OutputParamManager();
    GH_HostContext host = new GH_HostContext();
    bool expired;

    protected GH_Component(string name, string nickname, string description, string category, string subCategory)
    {
      Name = name; NickName = nickname; Category = category; SubCategory = subCategory;
      RegisterInputParams(new GH_InputParamManager());
      RegisterOutputParams(Outputs);
    }

    protected abstract void RegisterInputParams(GH_InputParamManager pManager);
    protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
    protected abstract void SolveInstance(IGH_DataAccess DA);
    public abstract Guid ComponentGuid { get; }
    protected abstract Bitmap Icon { get; }

    public abstract GH_Exposure Exposure { get; }

    public Bitmap ToolbarIcon
    {
      get { return Icon; }
    }

    /// <summary>
    /// Empty here; Grasshopper's default draws the outputs' preview geometry.
    /// </summary>
    public virtual void DrawViewportWires(IGH_PreviewArgs args)
    {
    }

    public void Solve(IGH_DataAccess DA)
    {
      SynchronizationContext previous = SynchronizationContext.Current;
      SynchronizationContext.SetSynchronizationContext(host);
      SolveInstance(DA);
      SynchronizationContext.SetSynchronizationContext(previous);
    }

    public bool AwaitExpiry(int millisecondsTimeout)
    {
      expired = false;
      Action callback;
      while (!expired && host.Posted.TryTake(out callback, millisecondsTimeout)) { callback(); }
      return expired;
    }

    /// <summary>
    /// Here it only raises a flag for AwaitExpiry and ignores a false argument; Grasshopper expires
    /// the component and everything downstream either way, and true also schedules a new solution.
    /// </summary>
    public void ExpireSolution(bool recompute)
    {
      if (recompute) { expired = true; }
    }
  }
}
