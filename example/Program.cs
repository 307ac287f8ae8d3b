/*
 * Runs the SonicGoogleStock component from the console: prints its metadata and icon size, then
 * solves it for each input line holding a market followed by tickers. Each output is printed by
 * nickname, and the solve repeats each time the component expires within two seconds.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;

namespace Example
{
  public class Program
  {
    public static void Main()
    {
      SonicGoogleStock.SonicGoogleStock component = new SonicGoogleStock.SonicGoogleStock();
      System.Drawing.Bitmap icon = component.ToolbarIcon;
      Console.WriteLine("{0} ({1}) in {2} > {3}, {4}, {5}, icon {6}x{7}", component.Name, component.NickName, component.Category, component.SubCategory,
        component.Exposure, component.ComponentGuid, icon.Width, icon.Height);
      string line;
      while ((line = Console.ReadLine()) != null)
      {
        List<string> words = new List<string>(line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        object cont = null;
        // A leading "C" sets the third input to true; otherwise it stays null, which GetData
        // treats as missing.
        if (words.Count > 0 && words[0] == "C") { cont = true; words.RemoveAt(0); }
        if (words.Count == 0) { continue; }
        object[] inputs = { words[0], words.GetRange(1, words.Count - 1), cont };
        do
        {
          GH_DataAccess access = new GH_DataAccess(inputs, component.Outputs.Count);
          component.Solve(access);
          for (int i = 0; i < access.Outputs.Length; i++)
          {
            Console.WriteLine("{0}: {1}", component.Outputs[i].NickName, access.Outputs[i] == null ? "" : string.Join(", ", access.Outputs[i]));
          }
        } while (component.AwaitExpiry(2000));
      }
    }
  }
}
