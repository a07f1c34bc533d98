/*
 * Base for named exchange folders: subclasses supply the full path and XML element name, while
 * this class holds Name, notifies listeners when it changes and writes it as a Name attribute.
 */
using System.Xml.Linq;
using Shared.Base;

namespace MonitoringInput.Distribute
{
  public abstract class ExchangeFolder : BasePropertyChanged
  {
    public abstract string FullName { get; }
    protected abstract string NodeName { get; }

    private string _name;
    public string Name
    {
      get { return _name; }
      set
      {
        _name = value;
        // FullName is derived from Name, so both are announced.
        RaisePropertyChanged("Name", "FullName");
      }
    }

    protected ExchangeFolder()
    {
    }

    public void Merge(ExchangeFolder data)
    {
      if (Name != data.Name) Name = data.Name;
    }
    public XElement ToXElement()
    {
      XElement result = new XElement(NodeName);
      result.Add(new XAttribute("Name", Name));
      return result;
    }
  }
}
