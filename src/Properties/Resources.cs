/*
 * Loads the embedded googlestock24b.png as a new Bitmap on every access.
 */
using System.Drawing;

namespace ClassLibrary1.Properties
{
  internal class Resources
  {
    internal static Bitmap googlestock24b
    {
      get { return new Bitmap(typeof(Resources), "googlestock24b.png"); }
    }
  }
}
