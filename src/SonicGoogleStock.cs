/*
 * A Grasshopper component fetches stock quotes for one market and a list of symbols from a web
 * quote service, parses the JSON reply and emits its fields as six string lists. SolveInstance
 * builds the query URL and starts an asynchronous download. OpenReadCompleted refills the shared
 * lists and expires the solution, so results appear on the following solve. Two flags, done and
 * runweb, are shared by both methods and decide whether a solve starts a request or publishes the
 * lists.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Grasshopper.Kernel;

namespace SonicGoogleStock
{
  public class SonicGoogleStock : GH_Component
  {
    List<string> ids = new List<string>();
    List<string> companies = new List<string>();
    List<string> stocks = new List<string>();
    List<string> price = new List<string>();
    List<string> changes = new List<string>();
    List<string> percentage = new List<string>();
    List<string> searchitems = new List<string>();
    /// <summary>
    /// done is false while a request is pending. runweb is false from the start of a request until
    /// its results are published, so solves alternate between fetching and outputting.
    /// </summary>
    bool done = true;
    bool runweb = true;

    public SonicGoogleStock()
      : base("GoogleStock", "Stock", "Stock Market values from Google - concept by Jane Doe + John Roe", "Mosquito", "Media")
    {
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.Register_StringParam("String", "Market", "The Market (eg. NASDAQ) you wish to search");
      pManager.Register_StringParam("String", "Index", "The Company or Index (eg. GOOG for Google) you wish to search for", GH_ParamAccess.list);
      pManager.Register_BooleanParam("Boolean", "C", "Continous output");
      // The continuous input is optional. When it is unwired, cont stays false.
      pManager[2].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.Register_StringParam("String", "ID", "The query ID", GH_ParamAccess.list);
      pManager.Register_StringParam("String", "Market", "The Market ID", GH_ParamAccess.list);
      pManager.Register_StringParam("String", "Index", "The Index", GH_ParamAccess.list);
      pManager.Register_StringParam("String", "Price", "The Stock Price", GH_ParamAccess.list);
      pManager.Register_StringParam("String", "Change", "The Change in Price", GH_ParamAccess.list);
      pManager.Register_StringParam("String", "Percent", "The Percentage of the change", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      string market = "Nothing";
      bool cont = false;
      searchitems.Clear();
      if (!DA.GetData<string>(0, ref market)) { return; }
      if (!DA.GetDataList<string>(1, searchitems)) { return; }
      DA.GetData<bool>(2, ref cont);
      string url = "http://finance.google.com/finance/info?client=ig&q=";
      // Each symbol adds a comma-prefixed pair, so market NASDAQ with GOOG and AAPL gives
      // q=,NASDAQ:GOOG,NASDAQ:AAPL.
      for (int i = 0; i < searchitems.Count; i++)
      {
        url += ","; url += market; url += ":"; url += searchitems[i];
      }
      // Only # is escaped, since an unescaped # would begin a URI fragment.
      string escapedUrl = url.Replace("#", "%23");
      // Both flags are cleared before the download starts, so solves that run before the reply
      // arrives do not start another request.
      if (done && runweb)
      {
        done = false; runweb = false;
        WebClient client = new WebClient();
        client.OpenReadCompleted += new OpenReadCompletedEventHandler(OpenReadCompleted);
        Uri uri;
        if (Uri.TryCreate(escapedUrl, UriKind.RelativeOrAbsolute, out uri))
        {
          try
          {
            client.OpenReadAsync(uri);
          }
          catch (WebException) { }
        }
        client.Dispose();
      }
      // This branch runs on the solve triggered by the callback. It publishes the lists and sets
      // runweb so that the next solve fetches again.
      if (done && !runweb)
      {
        runweb = true;
        DA.SetDataList(0, ids);
        DA.SetDataList(1, stocks);
        DA.SetDataList(2, companies);
        DA.SetDataList(3, price);
        DA.SetDataList(4, changes);
        DA.SetDataList(5, percentage);
      }
      // With continuous output on, solves during a pending request republish the previous results,
      // which are empty before the first reply.
      if (cont && !done)
      {
        DA.SetDataList(0, ids);
        DA.SetDataList(1, stocks);
        DA.SetDataList(2, companies);
        DA.SetDataList(3, price);
        DA.SetDataList(4, changes);
        DA.SetDataList(5, percentage);
      }
    }

    private void OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
    {
      StreamReader reader;
      try
      {
        // e.Result throws if the download failed. done is reset without expiring, so nothing is
        // output until the next solve.
        reader = new StreamReader(e.Result);
      }
      catch (Exception)
      {
        done = true;
        return;
      }
      ids.Clear();
      companies.Clear();
      stocks.Clear();
      price.Clear();
      changes.Clear();
      percentage.Clear();
      string read = "";
      string final = "";
      // The loop also appends a newline after the final null read, which parsing ignores.
      while (read != null)
      {
        read = reader.ReadLine();
        final += read;
        final += "\n";
      }
      reader.Close();
      reader.Dispose();
      // Removing the "// " prefix lets the reply parse as a JSON array.
      string json = final.Replace("// ", "");
      JArray array;
      try
      {
        array = JArray.Parse(json);
      }
      catch (Exception)
      {
        done = true;
        return;
      }
      // Each field is added only when its key exists, so the lists can differ in length. Key "t"
      // feeds the Index output and key "e" feeds the Market output.
      for (int i = 0; i < array.Count; i++)
      {
        if (array[i]["id"] != null)
        {
          ids.Add(array[i]["id"].ToString());
        }
        if (array[i]["t"] != null)
        {
          companies.Add(array[i]["t"].ToString());
        }
        if (array[i]["e"] != null)
        {
          stocks.Add(array[i]["e"].ToString());
        }
        if (array[i]["l"] != null)
        {
          price.Add(array[i]["l"].ToString());
        }
        if (array[i]["c"] != null)
        {
          changes.Add(array[i]["c"].ToString());
        }
        if (array[i]["cp"] != null)
        {
          percentage.Add(array[i]["cp"].ToString());
        }
      }
      done = true;
      // Expiring the solution re-runs SolveInstance, which then takes the publish branch.
      this.ExpireSolution(true);
    }
    public override GH_Exposure Exposure
    {
      get { return GH_Exposure.secondary; }
    }
    public override void DrawViewportWires(IGH_PreviewArgs args)
    {
      base.DrawViewportWires(args);
    }
    public override Guid ComponentGuid
    {
      // The GUID identifies the component in saved definitions and must stay fixed.
      get { return new Guid("C50F33AA-3A60-426c-BC8D-CEC686CDE532"); }
    }
    protected override System.Drawing.Bitmap Icon
    {
      get { return ClassLibrary1.Properties.Resources.googlestock24b; }
    }
  }
}
