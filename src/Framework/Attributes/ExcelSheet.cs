/*
 * Attribute holding a sheet name, fixed at construction and readable only through Name.
 */
using System;

namespace SelviTix.Modeler.Core.Framework.Attributes
{
  public class ExcelSheet : Attribute
  {
    private string _name;

    public ExcelSheet(string name)
    {
      _name = name;
    }
    public string Name { get { return _name; } }
  }
}
