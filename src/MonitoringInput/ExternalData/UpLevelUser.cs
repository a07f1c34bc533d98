/*
 * Singleton profile of the parent organization, built like CurrentUser but stored in the file
 * named by ConfigHelper.UpLevelUserFileName beside the running assembly and serialized under an
 * UpLevelUser element. Its private lock is separate from CurrentUser's, so the two classes
 * serialize only through the base class lock.
 */
using System.IO;
using System.Reflection;

namespace MonitoringInput.ExternalData
{
  public class UpLevelUser : BaseUser
  {
    private static UpLevelUser _instance;

    public static string StorageFileName
    {
      get
      {
        lock (__locker)
        {
          Assembly executingAssembly = Assembly.GetExecutingAssembly();
          string path = Path.GetDirectoryName(executingAssembly.Location);
          return Path.Combine(path, ConfigHelper.UpLevelUserFileName);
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
    public static UpLevelUser Instance
    {
      get
      {
        lock (__locker)
        {
          // Loaded once on first read; an exception during loading leaves the partly filled
          // instance cached.
          if (_instance == null)
          {
            _instance = new UpLevelUser();
            if (IsStorageFileExist)
              _instance.loadFromFile(StorageFileName);
            else
              _instance = new UpLevelUser();
          }
          return _instance;
        }
      }
    }

    /// <summary>
    /// At level Top the parent code is reported as "", whatever is stored. This reads
    /// CurrentUser.Instance, which loads that profile on first use.
    /// </summary>
    public string GetCode()
    {
      return CurrentUser.Instance.AppLevel == AppLevelEnum.Top ? "" : Code;
    }

    private UpLevelUser()
    {
    }
    public void Save()
    {
      lock (__locker)
      {
        save(StorageFileName);
      }
    }
    /// <summary>
    /// The copy is a plain BaseUser, not an UpLevelUser.
    /// </summary>
    public BaseUser Clone()
    {
      lock (__locker)
      {
        return clone();
      }
    }
    /// <summary>
    /// Overwrites this singleton's values with data's in memory only; Save must be called to
    /// persist them.
    /// </summary>
    public void Merge(BaseUser data)
    {
      lock (__locker)
      {
        merge(data);
      }
    }

    public override string RootName
    {
      get { return "UpLevelUser"; }
    }
    private static object __locker = new object();
  }
}
