/*
 * Holds a display name, description and icon, all null until set.
 */
using ToolInterfaces;

namespace DataToolBox
{
  public class RendererMode
  {
    public string Name;
    public string Description;
    public System.Drawing.Image Icon;
    
    public RendererMode()
    {
      Name = null;
      Description = null;
      Icon = null;
    }
  }
}
