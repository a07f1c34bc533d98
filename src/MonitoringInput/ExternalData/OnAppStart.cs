/*
 * Application settings kept in Settings.xml under the configured system folder. Settings is a lazy
 * singleton: the first Instance read parses the file if it exists and otherwise starts from
 * defaults. Save rewrites the file as a Root element holding the OnAppStart child, which stores
 * the startup action as an enum name.
 */
using System;
using System.Xml.Linq;
using Contracts;

namespace MonitoringInput.ExternalData
{
  public class OnAppStart : IToXElement
  {
    public StartAppActionEnum Action { get; set; }

    public OnAppStart()
    {
      // Normal is the default whenever the attribute or the whole element is absent.
      Action = StartAppActionEnum.Normal;
    }
    public static OnAppStart Parse(XElement e)
    {
      lock (__locker)
      {
        OnAppStart result = new OnAppStart();
        if (e.Attribute("Action") != null)
          result.Action = (StartAppActionEnum)Enum.Parse(typeof(StartAppActionEnum), e.Attribute("Action").Value);
        return result;
      }
    }
    public XElement ToXElement()
    {
      XElement result = new XElement("OnAppStart");
      result.Add(new XAttribute("Action", Action.ToString()));
      return result;
    }
    private static object __locker = new object();
  }

  public class Settings
  {
    public const string FILE_NAME = "Settings.xml";
    private static object __locker = new object();
    private static Settings __instance;

    public static Settings Instance
    {
      get
      {
        lock (__locker)
        {
          if (__instance == null)
          {
            // If parsing throws, __instance stays null, so the next Instance read tries the file
            // again.
            if (IsFileExists)
              __instance = Parse(FullFileName);
            else
              __instance = new Settings();
          }
          return __instance;
        }
      }
    }
    public static string FullFileName
    {
      get
      {
        lock(__locker)
        {
          return System.IO.Path.Combine(ConfigHelper.SystemFolder, FILE_NAME);
        }
      }
    }
    public static bool IsFileExists
    {
      get
      {
        lock (__locker)
        {
          return System.IO.File.Exists(FullFileName);
        }
      }
    }

    public OnAppStart OnAppStart { get; set; }

    private Settings()
    {
      OnAppStart = new OnAppStart();
    }

    public void Save()
    {
      XElement root = new XElement("Root");
      root.Add(OnAppStart.ToXElement());
      // Save takes no lock, and the old file is gone before the new text is written, so a failed
      // write leaves no settings file.
      if (System.IO.File.Exists(FullFileName)) 
        System.IO.File.Delete(FullFileName);
      Converter.Utils.WriteFile(FullFileName, root.ToString());
    }
    public static Settings Parse(string fileName)
    {
      lock (__locker)
      {
        XElement root = XElement.Parse(Converter.Utils.ReadFile(fileName));
        Settings result = new Settings();
        if (root.Element("OnAppStart") != null)
          result.OnAppStart = MonitoringInput.ExternalData.OnAppStart.Parse(root.Element("OnAppStart"));
        return result;
      }
    }
  }
}
