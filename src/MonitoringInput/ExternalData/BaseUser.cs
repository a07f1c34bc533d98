/*
 * Holds an organization profile whose setters each raise a change notification, and moves it to
 * and from XML files. loadFromFile fills the properties from a file, ToXElement builds the element
 * that save writes, and clone and merge copy values between instances, giving each side its own
 * phone and email lists. The save, clone, merge and serialization paths share one static lock
 * across every BaseUser of any subclass. Subclasses must override RootName before ToXElement or
 * save can work, and they expose the protected members through their own public methods.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Converter;
using Converter.Data;
using Shared.Base;

namespace MonitoringInput.ExternalData
{
  public class BaseUser : BasePropertyChanged, Contracts.IToXElement
  {
    /// <summary>
    /// Subclasses can write these protected fields directly, which skips the notification the
    /// matching setter raises.
    /// </summary>
    protected AppLevelEnum _appLevel;
    protected string _organizationName;
    protected Guid _idOrganization;
    private string _code;
    protected string _responsibleFullName;
    protected string _responsiblePost;
    protected bool _isFGO;
    protected bool _isSubjectRF;
    protected bool _hasTerritoryItems;
    protected ObservableCollection<Phone> _phones;
    protected ObservableCollection<Email> _emails;
    private string _rank;

    /// <summary>
    /// The base throws NotSupportedException, and ToXElement reads this first, so the element name
    /// must come from an override.
    /// </summary>
    public virtual string RootName
    {
      get 
      { 
        throw new NotSupportedException(); }
    }
    public AppLevelEnum AppLevel
    {
      get
      {
        return _appLevel;
      }
      set
      {
        _appLevel = value;
        RaisePropertyChanged("AppLevel");
      }
    }
    public string OrganizationName
    {
      get
      {
        return _organizationName;
      }
      set
      {
        _organizationName = value;
        RaisePropertyChanged("OrganizationName");
      }
    }
    public Guid IdOrganization
    {
      get
      {
        return _idOrganization;
      }
      set
      {
        _idOrganization = value;
        RaisePropertyChanged("IdOrganization");
      }
    }
    public string Code
    {
      get
      {
        return _code;
      }
      set
      {
        _code = value;
        RaisePropertyChanged("Code");
      }
    }
    public string ResponsibleFullName
    {
      get
      {
        return _responsibleFullName;
      }
      set
      {
        _responsibleFullName = value;
        RaisePropertyChanged("ResponsibleFullName");
      }
    }
    public string ResponsiblePost
    {
      get
      {
        return _responsiblePost;
      }
      set
      {
        _responsiblePost = value;
        RaisePropertyChanged("ResponsiblePost");
      }
    }
    public bool IsFGO
    {
      get
      {
        return _isFGO;
      }
      set
      {
        _isFGO = value;
        RaisePropertyChanged("IsFGO");
      }
    }
    public bool IsSubjectRF
    {
      get
      {
        return _isSubjectRF;
      }
      set
      {
        _isSubjectRF = value;
        RaisePropertyChanged("IsSubjectRF");
      }
    }
    public bool HasTerritoryItems
    {
      get
      {
        return _hasTerritoryItems;
      }
      set
      {
        _hasTerritoryItems = value;
        RaisePropertyChanged("HasTerritoryItems");
      }
    }
    public ObservableCollection<Phone> Phones
    {
      get
      {
        return _phones;
      }
      set
      {
        _phones = value;
        RaisePropertyChanged("Phones");
      }
    }
    public ObservableCollection<Email> Emails
    {
      get
      {
        return _emails;
      }
      set
      {
        _emails = value;
        RaisePropertyChanged("Emails");
      }
    }
    public string Rank
    {
      get { return _rank; }
      set
      {
        _rank = value;
        RaisePropertyChanged("Rank");
      }
    }

    /// <summary>
    /// Both lists start empty and non-null, so loadFromFile can append to them without checks.
    /// </summary>
    public BaseUser()
    {
      Phones = new ObservableCollection<Phone>();
      Emails = new ObservableCollection<Email>();
    }

    protected void loadFromFile(string fileName)
    {
      // The five attributes read next are required: if one is absent, Attribute returns null and
      // reading Value throws NullReferenceException, leaving the earlier properties already set.
      XElement root = XElement.Parse(Utils.ReadFile(fileName));
      IdOrganization = new Guid(root.Attribute("IdOrganization").Value);
      OrganizationName = root.Attribute("OrganizationName").Value;
      ResponsibleFullName = root.Attribute("ResponsibleFullName").Value;
      ResponsiblePost = root.Attribute("ResponsiblePost").Value;
      // Enum.Parse is case-sensitive here and throws ArgumentException for a name not in
      // AppLevelEnum.
      AppLevel = (AppLevelEnum)Enum.Parse(typeof(AppLevelEnum), root.Attribute("AppLevel").Value);
      // Defaults for absent optional attributes: a file with no IsSubjectRF attribute yields true,
      // and missing IsFGO or HasTerritoryItems yield false.
      IsFGO = false;
      IsSubjectRF = true;
      HasTerritoryItems = false;
      if (root.Attribute("IsFGO") != null) 
        IsFGO = bool.Parse(root.Attribute("IsFGO").Value);
      if (root.Attribute("IsSubjectRF") != null) 
        IsSubjectRF = bool.Parse(root.Attribute("IsSubjectRF").Value);
      if (root.Attribute("HasTerritoryItems") != null) 
        HasTerritoryItems = bool.Parse(root.Attribute("HasTerritoryItems").Value);
      // Unlike the flags, Code and Rank keep their current values when their attributes are
      // missing.
      if (root.Attribute("Code") != null) 
        Code = root.Attribute("Code").Value;
      if (root.Attribute("Rank") != null)
        Rank = root.Attribute("Rank").Value;
      // Items are appended to whatever the lists already hold; a missing Phones or Emails element
      // adds nothing.
      if (root.Element("Phones") != null)
      {
        foreach (XElement item in root.Element("Phones").Elements("Phone"))
          Phones.Add(Phone.Parse(item));
      }
      if (root.Element("Emails") != null)
      {
        foreach (XElement item in root.Element("Emails").Elements("Email"))
          Emails.Add(Email.Parse(item));
      }
    }
    protected void save(string fileName)
    {
      lock (__locker)
      {
        if (System.IO.File.Exists(fileName))
        {
          // File.Delete throws on a read-only file, and save leaves its files read-only, so the
          // attribute is reset to Normal before deleting.
          System.IO.File.SetAttributes(fileName, System.IO.FileAttributes.Normal);
          System.IO.File.Delete(fileName);
        }
        Utils.WriteFile(fileName, this.ToXElement().ToString());
        // Marks the new file read-only, which is why the next save must clear the attribute first.
        System.IO.File.SetAttributes(fileName, System.IO.FileAttributes.ReadOnly);
      }
    }
    /// <summary>
    /// Compares the ten scalar properties only; Phones and Emails do not affect equality. Strings
    /// compare by value, so null equals null but not an empty string.
    /// </summary>
    public override bool Equals(object obj)
    {
      BaseUser user = obj as BaseUser;
      if (user == null) 
        return false;
      bool result =
          AppLevel == user.AppLevel
          && IdOrganization == user.IdOrganization
          && Code == user.Code
          && OrganizationName == user.OrganizationName
          && ResponsibleFullName == user.ResponsibleFullName
          && ResponsiblePost == user.ResponsiblePost
          && HasTerritoryItems == user.HasTerritoryItems
          && IsFGO == user.IsFGO
          && IsSubjectRF == user.IsSubjectRF
          && Rank == user.Rank;
      return result;
    }

    /// <summary>
    /// Copies the scalar values and adds a Clone of each phone and email into the copy's own lists.
    /// The result is always a plain BaseUser, whatever the runtime type of this.
    /// </summary>
    protected virtual BaseUser clone()
    {
      lock (__locker)
      {
        BaseUser result = new BaseUser()
          {
            IdOrganization = IdOrganization,
            OrganizationName = OrganizationName,
            ResponsibleFullName = ResponsibleFullName,
            ResponsiblePost = ResponsiblePost,
            AppLevel = AppLevel,
            HasTerritoryItems = HasTerritoryItems,
            IsFGO =IsFGO,
            IsSubjectRF = IsSubjectRF,
            Code = Code,
            Rank = Rank
          };
        foreach (Phone item in Phones)
          result.Phones.Add(item.Clone());
        foreach (Email item in Emails)
          result.Emails.Add(item.Clone());
        return result;
      }
    }
    /// <summary>
    /// Assigns only the properties whose values differ, so listeners hear only real changes. Phones
    /// and Emails keep their collection objects and are cleared and refilled with clones of data's
    /// items, which raises collection notifications even when the contents match.
    /// </summary>
    protected virtual void merge(BaseUser data)
    {
      lock (__locker)
      {
        if (IdOrganization != data.IdOrganization) IdOrganization = data.IdOrganization;
        if (OrganizationName != data.OrganizationName) OrganizationName = data.OrganizationName;
        if (ResponsibleFullName != data.ResponsibleFullName) ResponsibleFullName = data.ResponsibleFullName;
        if (ResponsiblePost != data.ResponsiblePost) ResponsiblePost = data.ResponsiblePost;
        if (AppLevel != data.AppLevel) AppLevel = data.AppLevel;
        if (HasTerritoryItems != data.HasTerritoryItems) HasTerritoryItems = data.HasTerritoryItems;
        if (IsFGO != data.IsFGO) IsFGO = data.IsFGO;
        if (IsSubjectRF != data.IsSubjectRF) IsSubjectRF = data.IsSubjectRF;
        if (Code != data.Code) Code = data.Code;
        if (Rank != data.Rank) Rank = data.Rank;
        
        // Clearing in place, rather than assigning a new collection, keeps existing subscribers to
        // Phones and Emails attached.
        Phones.Clear();
        foreach (Phone item in data.Phones)
          Phones.Add(item.Clone());
        Emails.Clear();
        foreach (Email item in data.Emails)
          Emails.Add(item.Clone());
      }
    }
    /// <summary>
    /// A null string property is written as an empty attribute and reads back as an empty string.
    /// For example, a profile with Code null that is saved and reloaded has Code equal to the empty
    /// string, so Equals against the original returns false.
    /// </summary>
    public virtual XElement ToXElement()
    {
      lock (__locker)
      {
        XElement result = new XElement(RootName);
        result.Add(new XAttribute("IdOrganization", IdOrganization));
        result.Add(new XAttribute("OrganizationName", OrganizationName ?? ""));
        result.Add(new XAttribute("ResponsibleFullName", ResponsibleFullName ?? ""));
        result.Add(new XAttribute("ResponsiblePost", ResponsiblePost ?? ""));
        result.Add(new XAttribute("AppLevel", AppLevel));
        result.Add(new XAttribute("IsFGO", IsFGO));
        result.Add(new XAttribute("IsSubjectRF", IsSubjectRF));
        result.Add(new XAttribute("HasTerritoryItems", HasTerritoryItems));
        result.Add(new XAttribute("Code", Code ?? ""));
        result.Add(new XAttribute("Rank", Rank ?? ""));
        // Phones can be set to null through its setter; the element is then left out.
        if (Phones != null)
        {
          XElement phonesRoot = new XElement("Phones");
          foreach (Phone item in Phones)
            phonesRoot.Add(item.ToXElement());
          result.Add(phonesRoot);
        }
        if (Emails != null)
        {
          XElement emailsRoot = new XElement("Emails");
          foreach (Email item in Emails)
            emailsRoot.Add(item.ToXElement());
          result.Add(emailsRoot);
        }
        return result;
      }
    }
    /// <summary>
    /// One lock for every BaseUser instance; each subclass declares its own private __locker, which
    /// is a separate object.
    /// </summary>
    private static object __locker = new object();
  }
}
