/*
 * Process-wide singleton profile for the local organization, loaded lazily from a file beside the
 * running assembly and written back by Save. Clone and Merge expose the base copy logic under this
 * class's own lock, which is taken before the base class lock.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using MonitoringInput.Distribute;

namespace MonitoringInput.ExternalData
{
  public class CurrentUser : BaseUser
  {
    private static CurrentUser _instance;
    
    public static string StorageFileName
    {
      get
      {
        lock (__locker)
        {
          Assembly executingAssembly = Assembly.GetExecutingAssembly();
          string path = Path.GetDirectoryName(executingAssembly.Location);
          return Path.Combine(path, ConfigHelper.CurrentUserFileName);
        }
      }
    }
    public static bool IsStorageFileExist
    {
      get
      {
        lock (__locker)
        {
          return File.Exists(StorageFileName);
        }
      }
    }
    public static CurrentUser Instance
    {
      get
      {
        lock (__locker)
        {
          // If loadFromFile throws, the partly filled instance stays cached, and later calls
          // return it without reading the file again.
          if (_instance == null)
          {
            _instance = new CurrentUser();
            if (IsStorageFileExist)
              _instance.loadFromFile(StorageFileName);
            else
              _instance = new CurrentUser();
          }
          return _instance;
        }
      }
    }

    /// <summary>
    /// Reloads the member collection on each read, picks the first non-removed member whose Code
    /// matches the singleton's Code, and returns that member's non-transit children without the
    /// removed ones. The Where filter runs only when the result is enumerated.
    /// </summary>
    public IEnumerable<Member> ChildrenListWithUnderTransit
    {
      get
      {
        ObservableCollection<Member> members = Member.LoadCollection();
        Member member =
          Member.Find(members, m => m.Code == Instance.Code && !m.IsRemoved).FirstOrDefault();
        return Member.GetNotTransitChildren(member).Where(m => !m.IsRemoved);
      }
    }

    private CurrentUser()
    {
    }
    public void Save()
    {
      lock (__locker)
      {
        save(StorageFileName);
      }
    }
    public BaseUser Clone()
    {
      lock (__locker)
      {
        return clone();
      }
    }
    public void Merge(BaseUser data)
    {
      lock (__locker)
      {
        merge(data);
      }
    }

    public override string RootName
    {
      get { return "CurrentUser"; }
    }
    private static object __locker = new object();
  }
}
