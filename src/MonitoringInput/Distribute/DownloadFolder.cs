/*
 * Exchange folder under the configured incoming root, supplying ExchangeFolder's element name and
 * path; Clone copies only Name.
 */
using System.IO;

namespace MonitoringInput.Distribute
{
  public class DownloadFolder : ExchangeFolder
  {
    public DownloadFolder Clone()
    {
      return new DownloadFolder() 
        { 
          Name = Name 
        };
    }

    public override string FullName
    {
      // Recomputed on every read from Name, so it follows renames.
      get { return Path.Combine(ConfigHelper.IncomingRootFolder, Name); }
    }

    protected override string NodeName
    {
      get
      {
        return "DownloadFolder";
      }
    }

    public DownloadFolder()
    {
    }
  }
}
