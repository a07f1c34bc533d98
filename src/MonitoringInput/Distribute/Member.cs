/*
 * Member is one node of an organization tree that WPF views bind to. Most settable properties
 * raise change notifications, and Children sets the Parent link of each node added to it and keeps
 * a view sorted by Name. Data comes in through LoadCollection, which reads a file and builds nodes
 * recursively with Parse, and goes out through ToXElement and SaveTreeItemsToFile. MergeTreeFiles,
 * MergeMembersRecursive, TryUpdateInitTreeFromWorkTree and ChangeMembersTree use these together
 * with search helpers such as Find and GetParent to reconcile two trees or to apply an add, edit
 * or delete script; some of them take a backup first and restore it when a step fails. The static
 * methods share one lock that a thread may re-enter, so they can call each other without blocking.
 * MemberComparer supplies the field-by-field equality used when two child lists are compared.
 */
using Converter.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Shared.Base;
using Shared.Extention;
using Shared;
using System.Windows.Data;
using MonitoringInput.Dialogs;
using System.IO;
using Converter;
using System.Windows;
using MonitoringInput.Dictionary;
using MonitoringInput.ExternalData;
using System.Windows.Threading;
using MonitoringInput.Exceptions;

namespace MonitoringInput.Distribute
{
/// <summary>
/// Nodes are linked both ways: Children holds the subtree and Parent points up. Dispose tears down
/// a whole subtree, and a node may be disposed only once; a second call throws
/// InvalidOperationException.
/// </summary>
public class Member : BasePropertyChanged, IDisposable
{
    // отображаемое имя для организаций, не имеющих уровня вообще
    public const string APRF = "УПРФПК";

    /// <summary>
    /// Every static method below takes this lock, and so does IsMemberDifferentRecursive. A C# lock
    /// can be re-entered by the thread that holds it, so MergeTreeFiles can call LoadCollection,
    /// Find and SaveTreeItemsToFile, which lock again, without blocking itself. The CodeClear
    /// getter also reaches it through GetCodePrefixInfo.
    /// </summary>
    private static object __locker = new object();

    /// <summary>
    /// Shared by all nodes. Null means no restriction: every node is enabled and may be checked.
    /// When it is set, IsEnable reports whether the node's AppLevel is in the list, and the
    /// IsChecked setter refuses to check nodes outside it. Assigning it raises no notification, so
    /// bound IsEnable values refresh only when a node's AppLevel changes.
    /// </summary>
    public static IEnumerable<AppLevelEnum> AvailableAppLevels { get; set; }
    #region свойства
    //-----------------------------
    
    private string _comment;
    /// <summary>
    /// Free text kept with the node. ToXElement writes it as an empty string when it is null, so a
    /// reloaded node has "" rather than null.
    /// </summary>
    public string Comment
    {
        get { return this._comment; }
        set { this._comment = value; RaisePropertyChanged("Comment"); }
    }

    /// <summary>
    /// Reason recorded when a node is retired; MergeTreeFiles writes one when it moves or replaces
    /// the current unit. It is serialized only when non-empty.
    /// </summary>
    private string _removeComment;
    public string RemoveComment
    {
        get { return this._removeComment; }
        set { this._removeComment = value; RaisePropertyChanged("RemoveComment"); }
    }

    private ItemStatusEnum _status;
    /// <summary>
    /// Result of comparing this node with another tree: MergeMembersRecursive sets NotChanged,
    /// Changed, Removed or New. It is not written to XML and Clone does not copy it, so it lives
    /// only on the merged result.
    /// </summary>
    public ItemStatusEnum Status
    {
        get { return this._status; }
        set { this._status = value; RaisePropertyChanged("Status"); }
    }

    private bool _isNodeEditorCodeChanged = false;
    /// <summary>
    /// Set by MergeMembersRecursive when the incoming NodeEditorCode differs, so a view can
    /// highlight the changed field. Like the other Is...Changed flags, it is neither serialized nor
    /// cloned.
    /// </summary>
    public bool IsNodeEditorCodeChanged
    {
        get { return this._isNodeEditorCodeChanged; }
        set { this._isNodeEditorCodeChanged = value; RaisePropertyChanged("IsNodeEditorCodeChanged"); }
    }

    private string _nodeEditorCode;
    /// <summary>
    /// Code of the organization allowed to edit this node alone. The setter also notifies
    /// CanEditNode, which is computed from it.
    /// </summary>
    public string NodeEditorCode
    {
        get { return this._nodeEditorCode; }
        set
        {
            this._nodeEditorCode = value;
            RaisePropertyChanged("NodeEditorCode", "CanEditNode");
        }
    }
    /// <summary>
    /// Both sides are lower-cased, so case does not matter: NodeEditorCode "Ab1" with current user
    /// "ab1" gives true. With no editor code, only the user whose code equals APRF may edit.
    /// CurrentUser.Instance.Code must be non-null, because ToLower is called on it.
    /// </summary>
    public bool CanEditNode
    {
        get
        {
            if (!String.IsNullOrEmpty(NodeEditorCode)) return NodeEditorCode.ToLower() == CurrentUser.Instance.Code.ToLower();
            else return APRF.ToLower() == CurrentUser.Instance.Code.ToLower();
        }
    }

    private bool _isSubtreeEditorCodeChanged = false;
    /// <summary>
    /// Set by MergeMembersRecursive when the incoming SubtreeEditorCode differs; it is not
    /// serialized or cloned.
    /// </summary>
    public bool IsSubtreeEditorCodeChanged
    {
        get { return this._isSubtreeEditorCodeChanged; }
        set { this._isSubtreeEditorCodeChanged = value; RaisePropertyChanged("IsSubtreeEditorCodeChanged"); }
    }
    private string _subtreeEditorCode;
    /// <summary>
    /// Code of the organization that may edit this node's whole subtree. MergeTreeFiles reads the
    /// derived CanEditSubtree of the current unit to decide whether the unit's local subtree is
    /// kept.
    /// </summary>
    public string SubtreeEditorCode
    {
        get { return this._subtreeEditorCode; }
        set
        {
            // Assigning the same value returns early, so no notifications are raised for it.
            if (this._subtreeEditorCode == value) return;
            this._subtreeEditorCode = value;
            RaisePropertyChanged("SubtreeEditorCode", "CanEditSubtree", "SubtreeEditorCodeString");
        }
    }
    /// <summary>
    /// Display form: a null or empty code is shown as APRF, the same fallback that CanEditSubtree
    /// uses.
    /// </summary>
    public string SubtreeEditorCodeString { get { return String.IsNullOrEmpty(SubtreeEditorCode) ? APRF : SubtreeEditorCode; } }
    /// <summary>
    /// Same rule as CanEditNode, applied to SubtreeEditorCode: a case-insensitive match with the
    /// current user, or the APRF code when no subtree editor is set.
    /// </summary>
    public bool CanEditSubtree
    {
        get
        {
            if (!String.IsNullOrEmpty(SubtreeEditorCode))
                return SubtreeEditorCode.ToLower() == CurrentUser.Instance.Code.ToLower();
            else
                return APRF.ToLower() == CurrentUser.Instance.Code.ToLower();
        }
    }

    /// <summary>
    /// Read by checkIsRemoved, the filter of this node's ChildrenView. It affects only this node's
    /// direct children, not deeper levels.
    /// </summary>
    private bool _isShowRemoved;
    /// <summary>
    /// Показывать удаленные элементы
    /// </summary>
    public bool IsShowRemoved
    {
        get { return this._isShowRemoved; }
        set
        {
            this._isShowRemoved = value;
            RaisePropertyChanged("IsShowRemoved");

            // ChildrenView is null only after Children was set to null, for example by Dispose.
            // The filter is cleared and then set again so the view runs it against every child
            // with the new flag value. Until this setter is first used, the view has no filter at
            // all.
            if (this.ChildrenView != null)
            {
                ChildrenView.Filter = null;
                ChildrenView.Filter = new Predicate<object>(checkIsRemoved);
            }
        }
    }
    /// <summary>
    /// Filter predicate for ChildrenView. It reads this node's flag, not the child's: when the flag
    /// is true every child passes; otherwise children that have a RetroDate are hidden.
    /// </summary>
    private bool checkIsRemoved(object data)
    {
        var m = data as Member;
        if (_isShowRemoved) return true;
        return !m.IsRemoved;
    }

    /// <summary>
    /// Set by MergeMembersRecursive when the incoming tree retires a node that was active here.
    /// </summary>
    private bool _isRetroDateChanged = false;
    public bool IsRetroDateChanged
    {
        get { return this._isRetroDateChanged; }
        set { this._isRetroDateChanged = value; RaisePropertyChanged("IsRetroDateChanged"); }
    }

    private DateTime? _retroDate;
    /// <summary>
    /// A non-null date marks the node as retired; the node stays in the tree and in the file. The
    /// date is also part of Key, so several retired copies with one code stay distinct.
    /// </summary>
    public DateTime? RetroDate
    {
        get { return this._retroDate; }
        set { this._retroDate = value; RaisePropertyChanged("RetroDate", "IsRemoved"); }
    }
    /// <summary>
    /// Derived only from RetroDate; there is no separate stored flag.
    /// </summary>
    public bool IsRemoved { get { return (RetroDate != null); } }

    private bool _isTransitChanged = false;
    /// <summary>
    /// Set by MergeMembersRecursive when IsTransit differs.
    /// </summary>
    public bool IsTransitChanged
    {
        get { return this._isTransitChanged; }
        set { this._isTransitChanged = value; RaisePropertyChanged("IsTransitChanged"); }
    }
    private bool _isTransit = false;
    /// <summary>
    /// Transit nodes are skipped when the distribution file is built and when the parent is looked
    /// up: GetNotTransitChildren replaces them with their nearest non-transit descendants, and
    /// GetNotTransitParent walks past them.
    /// </summary>
    public bool IsTransit
    {
        get { return this._isTransit; }
        set { this._isTransit = value; RaisePropertyChanged("IsTransit"); }
    }

    private bool _isEditable;
    /// <summary>
    /// Stored, cloned, merged and serialized; nothing in this class uses it for its own decisions.
    /// </summary>
    public bool IsEditable
    {
        get { return this._isEditable; }
        set { this._isEditable = value; RaisePropertyChanged("IsEditable"); }
    }

    private bool _isAppLevelChanged = false;
    /// <summary>
    /// Set by MergeMembersRecursive when AppLevel differs.
    /// </summary>
    public bool IsAppLevelChanged
    {
        get { return this._isAppLevelChanged; }
        set { this._isAppLevelChanged = value; RaisePropertyChanged("IsAppLevelChanged"); }
    }
    private AppLevelEnum _appLevel;
    /// <summary>
    /// Changing the level also notifies AppLevelName and IsEnable, which are computed from it.
    /// </summary>
    public AppLevelEnum AppLevel
    {
        get { return this._appLevel; }
        set { this._appLevel = value; RaisePropertyChanged("AppLevel", "AppLevelName", "IsEnable"); }
    }
    /// <summary>
    /// Display name for Top, Middle and Down; any other value gives an empty string.
    /// </summary>
    public string AppLevelName { get { if (AppLevel == AppLevelEnum.Top) return "Федеральный уровень"; else if (AppLevel == AppLevelEnum.Middle) return "Промежуточный уровень"; else if (AppLevel == AppLevelEnum.Down) return "Первичный уровень"; else return ""; } }

    /// <summary>
    /// True when no level restriction is set or when this node's level is allowed; see
    /// AvailableAppLevels.
    /// </summary>
    public bool IsEnable
    {
        get
        {
            if (AvailableAppLevels == null) return true;
            return AvailableAppLevels.Contains(AppLevel);
        }
    }
    
    private bool _isChecked;
    /// <summary>
    /// Checking must pass two rules: the level must be allowed and the node must not be retired.
    /// Unchecking is never refused. A refused change still raises PropertyChanged, so a bound check
    /// box reads the unchanged value again and reverts. Merge and both SetChecked methods write the
    /// field directly and skip these rules and the AlertManager events.
    /// </summary>
    public bool IsChecked
    {
        get { return this._isChecked; }
        set
        {
            // No change means no notification and no AlertManager event.
            if (this._isChecked == value) return;

            // Only an attempt to check is blocked here. For example, with AvailableAppLevels =
            // {Down}, checking a Top node leaves it unchecked.
            if (AvailableAppLevels != null)
                if (!AvailableAppLevels.Contains(AppLevel) & value)
                {
                    RaisePropertyChanged("IsChecked");
                    return;
                }

            // A retired node cannot be checked; the notification reverts the UI as described
            // above.
            if (value == true && IsRemoved)
                this.RaisePropertyChanged("IsChecked");
            else
            {
                this._isChecked = value;
                RaisePropertyChanged("IsChecked");
                // Each accepted change is announced with the node's Id parsed as a Guid, so Id
                // must hold valid Guid text before IsChecked is set. Parse assigns Id before
                // IsChecked, which this requires.
                if (this.IsChecked)
                    AlertManager.RaiseTreeItemMemberSelected(this, new Guid(this.Id));
                else
                    AlertManager.RaiseTreeItemMemberUnSelected(this, new Guid(this.Id));
            }
        }
    }

    private bool _isIdChanged = false;
    /// <summary>
    /// Set by MergeMembersRecursive when the incoming node has a different Id for the same code.
    /// </summary>
    public bool IsIdChanged
    {
        get { return this._isIdChanged; }
        set { this._isIdChanged = value; RaisePropertyChanged("IsIdChanged"); }
    }

    /// <summary>
    /// A Guid held as text. IsChecked, SetChecked, GetUser and GetParent parse it with new Guid,
    /// which throws FormatException for text that is not a Guid. Setting it raises no change
    /// notification.
    /// </summary>
    public string Id { get; set; }

    private bool _isNameChanged = false;
    /// <summary>
    /// Set by MergeMembersRecursive when Name differs.
    /// </summary>
    public bool IsNameChanged
    {
        get { return this._isNameChanged; }
        set { this._isNameChanged = value; RaisePropertyChanged("IsNameChanged"); }
    }

    private string _name;
    /// <summary>
    /// Also the sort key of the parent's ChildrenView.
    /// </summary>
    public string Name
    {
        get { return this._name; }
        set { this._name = value; RaisePropertyChanged("Name"); }
    }

    private Member _parent;
    /// <summary>
    /// Set automatically when the node is added to another node's Children, and set explicitly by
    /// Parse. Removing a node from Children does not reset it, so a detached node still points at
    /// its old parent until it is added elsewhere or disposed.
    /// </summary>
    public Member Parent
    {
        get { return this._parent; }
        set { this._parent = value; RaisePropertyChanged("Parent"); }
    }

    private ObservableCollection<Member> _children;
    /// <summary>
    /// Assigning a collection subscribes to its CollectionChanged event and creates a view over it
    /// sorted by Name; assigning null detaches the handler and drops the view. The constructor
    /// assigns an empty collection, so Children is null only after Dispose.
    /// </summary>
    public ObservableCollection<Member> Children
    {
        get { return this._children; }
        set
        {
            // при сбросе коллекции отписываемся от события CollectionChanged
            if (value == null && this.Children != null)
            {
                Children.CollectionChanged -= Children_CollectionChanged;
            }

            this._children = value;
            RaisePropertyChanged("Children");

            if (this.Children != null)
            {
                // The handler sets Parent on every member added later, which keeps the upward
                // links that FindUpToRoot, GetCodePrefix and MergeTreeFiles walk.
                Children.CollectionChanged += Children_CollectionChanged;

                // GetDefaultView returns the single shared default view of this collection, which
                // WPF creates as a ListCollectionView for an ObservableCollection. Any control
                // bound directly to Children therefore sees the same Name sort and the same
                // filter.
                this.ChildrenView = (ListCollectionView)CollectionViewSource.GetDefaultView(this.Children);
                this.ChildrenView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }
            else
            {
                this.ChildrenView = null;
            }
        }
    }

    /// <summary>
    /// Only Add is handled: removals, replacements and resets leave the Parent of the affected
    /// members unchanged. Every added item must be a Member, since NewItems is cast.
    /// </summary>
    void Children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
        {
            foreach (Member m in e.NewItems) m.Parent = this;
        }
    }
    
    /// <summary>
    /// View used by the tree UI. It is set together with Children and carries the removed-items
    /// filter from IsShowRemoved.
    /// </summary>
    private ListCollectionView _childrenView;
    public ListCollectionView ChildrenView
    {
        get { return this._childrenView; }
        set
        {
            this._childrenView = value;
            RaisePropertyChanged("ChildrenView");
        }
    }

    /// <summary>
    /// Optional. It is written under the Folders element, copied by Clone through the folder's own
    /// Clone and reconciled by Merge. Parse restores only its Name.
    /// </summary>
    public UploadFolder UploadFolder { get; set; }

    /// <summary>
    /// Handled the same way as UploadFolder.
    /// </summary>
    public DownloadFolder DownloadFolder { get; set; }

    private bool _isExpanded;
    /// <summary>
    /// UI state only: not serialized, cloned or merged. Assigning the current value is ignored
    /// without a notification.
    /// </summary>
    public bool IsExpanded
    {
        get { return this._isExpanded; }
        set
        {
            if (this._isExpanded == value) return;
            this._isExpanded = value;
            RaisePropertyChanged("IsExpanded");
        }
    }

    private bool _isSelected;
    /// <summary>
    /// UI selection state, handled like IsExpanded.
    /// </summary>
    public bool IsSelected
    {
        get { return this._isSelected; }
        set
        {
            if (this._isSelected == value) return;
            this._isSelected = value;
            RaisePropertyChanged("IsSelected");
        }
    }

    private string _code;
    /// <summary>
    /// Setting Code also notifies CodeClear, which is derived from it. Code identifies a unit in
    /// almost every lookup here: the current user, script items and parent links.
    /// </summary>
    public string Code
    {
        get
        {
            return this._code;
        }
        set { this._code = value; RaisePropertyChanged("Code", "CodeClear"); }
    }
    /// <summary>
    /// Code with the parent's path prefix and all semicolons removed; see GetCodePrefixInfo for a
    /// worked example. Each read takes the shared lock.
    /// </summary>
    public string CodeClear { get { var info = GetCodePrefixInfo(this); return info.Code; } }

    /// <summary>
    /// Pairs nodes between two trees in IsMemberDifferentRecursive and MergeMembersRecursive.
    /// Example: Code "AB1" on an active node gives "ab1_No"; the same code on a retired node gives
    /// "ab1_" followed by RetroDate formatted with the current culture. Code must be non-null here.
    /// </summary>
    public string Key 
    {
        get
        {
            // помимо кода, важно еще и дата окончания существования узла в дереве,
            // т.к. в файле дерева могут быть удаленные узлы с тем же шифром
            return String.Format("{0}_{1}", Code.ToLower(), IsRemoved ? RetroDate.ToString() : "No");
        }
    }

    /// <summary>
    /// Looked up on every read in the shared OrgMembersStorage by exact, case-sensitive Code; null
    /// when the storage has no entry for that code.
    /// </summary>
    public IEnumerable<OrgMember> OrgMembers
    {
        get
        {
            var item = OrgMembersStorage.Instance.OrgMembersStorageItemList.FirstOrDefault(a => a.Code == this.Code);
            if (item == null) return null;
            else return item.OrgMembers;
        }
    }

    /// <summary>
    /// False both when there is no storage entry and when the entry's list is empty.
    /// </summary>
    public bool IsOrgMembersPresent
    {
        get
        {
            return (this.OrgMembers != null) && OrgMembers.Any();
        }
    }
    
    #endregion

    #region ctor

    /// <summary>
    /// Guards Dispose against a second call.
    /// </summary>
    private bool _isDisposed = false;
    /// <summary>
    /// Every new node starts with an empty Children collection, which also wires up the Parent
    /// handler and the sorted view.
    /// </summary>
    public Member()
    {
        Children = new ObservableCollection<Member>();
    }

    /// <summary>
    /// Convenience constructor; the Guid is stored in its text form.
    /// </summary>
    public Member(Guid id, string name)
        : this()
    {
        this.Id = id.ToString();
        this.Name = name;
    }

    #endregion

    #region instance functions
    //--------------------------------------------------------

    public XElement ToXElement(bool isIncludeChildren = true)
    {
        // Builds one Member element. Code and Comment are always written, as empty strings when
        // null. Editor codes, RetroDate and RemoveComment are written only when present, so Parse
        // leaves them at their defaults when they are absent. Enum and bool values are written in
        // the text form that Enum.Parse and Boolean.Parse in Parse read back.
        var e = new XElement("Member");
        e.Add(new XAttribute("Id", this.Id));
        e.Add(new XAttribute("Name", this.Name));
        e.Add(new XAttribute("IsChecked", this.IsChecked));
        e.Add(new XAttribute("AppLevel", this.AppLevel));
        e.Add(new XAttribute("IsEditable", this.IsEditable));
        e.Add(new XAttribute("Code", this.Code ?? ""));
        e.Add(new XAttribute("IsTransit", this.IsTransit));
        e.Add(new XAttribute("Comment", this.Comment??""));
        if (!String.IsNullOrEmpty(this.SubtreeEditorCode))
            e.Add(new XAttribute("SubtreeEditorCode", this.SubtreeEditorCode));
        if (!String.IsNullOrEmpty(this.NodeEditorCode))
            e.Add(new XAttribute("NodeEditorCode", this.NodeEditorCode));
        // RetroDate goes through XAttribute, which formats a DateTime in XML date-time form; Parse
        // reads it back with DateTime.Parse.
        if (this.IsRemoved) e.Add(new XAttribute("RetroDate", this.RetroDate));
        if (!String.IsNullOrEmpty(this.RemoveComment))  e.Add(new XAttribute("RemoveComment", this.RemoveComment));

        // The Folders element is always written, even when empty. Parse looks for UploadFolder and
        // DownloadFolder elements inside it and reads only their Name attribute.
        var fe = new XElement("Folders");
        if (this.UploadFolder != null)
            fe.Add(this.UploadFolder.ToXElement());

        if (this.DownloadFolder != null)
            fe.Add(this.DownloadFolder.ToXElement());

        e.Add(fe);

        // дочерние элементы упаковываем только по флагу!
        // например, при сравнении двух узлов мы не хотим сравнивать все их дочерние элементы
        if (isIncludeChildren)
        {
            // A node without children gets no Children element at all; Parse treats a missing
            // element as an empty list.
            if (this.Children != null && this.Children.Count > 0)
            {
                var ce = new XElement("Children");
                foreach (var m in this.Children)
                    ce.Add(m.ToXElement(true));

                e.Add(ce);
            }
        }

        return e;
    }

    /// <summary>
    /// Copies the persisted fields into a new node with no Parent. Status, the change flags,
    /// IsExpanded and IsSelected keep their defaults. The initializer runs the property setters, so
    /// copying IsChecked = true applies the IsChecked rules and raises the AlertManager selected
    /// event for the copy. With isIncludeChildren the whole subtree is copied, and each copied
    /// child gets its Parent through the Children handler.
    /// </summary>
    public Member Clone(bool isIncludeChildren = false)
    {
        var m = new Member()
        {
            Id = this.Id,
            IsChecked = this.IsChecked,
            Name = this.Name,
            AppLevel = this.AppLevel,
            IsEditable = this.IsEditable,
            Code = this.Code,
            RetroDate = this.RetroDate,
            IsTransit = this.IsTransit,
            SubtreeEditorCode = this.SubtreeEditorCode,
            NodeEditorCode = this.NodeEditorCode,
            RemoveComment = this.RemoveComment,
            Comment = this.Comment
        };

        // Folders are copied through their own Clone methods; a missing folder stays null on the
        // copy.
        if (this.DownloadFolder != null)
            m.DownloadFolder = this.DownloadFolder.Clone();

        if (this.UploadFolder != null)
            m.UploadFolder = this.UploadFolder.Clone();

        // дочерние элементы клонируем только по флагу isIncludeChildren!
        // например, при сравнении двух узлов мы не хотим сравнивать все их дочерние элементы
        if (this.Children != null && isIncludeChildren)
        {
            // The same flag is passed down, so a deep clone copies every level.
            foreach (var i in this.Children)
                m.Children.Add(i.Clone(isIncludeChildren));
        }

        return m;
    }

    /// <summary>
    /// Example: Code "A1" and Name "Org" give "(A1)Org"; for a retired node the RetroDate follows
    /// in square brackets.
    /// </summary>
    public override string ToString()
    {
        return String.Format("({0}){1}{2}", this.Code, this.Name, !this.RetroDate.HasValue ? "" : String.Format("[{0}]", this.RetroDate));
    }

    // просматриваем все св-ва. если какое-то св-во той переданной модели отличается,
    // то эта модель заменяет текущую.
    public void Merge(Member data)
    {
        // A null source is ignored.
        if (data == null) return;
        // Each field is assigned only when it differs, so bound views receive notifications only
        // for real changes. Children are not touched here; MergeMembersRecursive handles subtrees.
        if (this.Name != data.Name) this.Name = data.Name;
        if (this.Id != data.Id) this.Id = data.Id;
        if (this.IsChecked != data.IsChecked)
        {
            // Written to the field directly, bypassing the IsChecked rules and the AlertManager
            // events, so the incoming state is taken as it is.
            this._isChecked = data.IsChecked;
            RaisePropertyChanged("IsChecked");
        }
        if (this.AppLevel != data.AppLevel) this.AppLevel = data.AppLevel;
        if (this.IsEditable != data.IsEditable) this.IsEditable =data.IsEditable;
        if (this.Code != data.Code) this.Code = data.Code;
        if (this.RetroDate != data.RetroDate) this.RetroDate = data.RetroDate;
        if (this.IsTransit != data.IsTransit) this.IsTransit = data.IsTransit;
        if (this.SubtreeEditorCode != data.SubtreeEditorCode) this.SubtreeEditorCode = data.SubtreeEditorCode;
        if (this.NodeEditorCode != data.NodeEditorCode) this.NodeEditorCode = data.NodeEditorCode;
        if (this.RemoveComment != data.RemoveComment) this.RemoveComment = data.RemoveComment;
        if (this.Comment!= data.Comment) this.Comment = data.Comment;

        // The folders are reconciled as a pair of optional values. If both are present, this
        // folder is merged in place. If only this one is present, it is dropped. If only the
        // source has one, the source's folder is cloned. If neither has one, nothing happens.
        if (this.UploadFolder != null)
        {
            if (data.UploadFolder == null)
            {
                this.UploadFolder = null;
            }
            else
            {
                this.UploadFolder.Merge(data.UploadFolder);
            }
        }
        else
        {
            if (data.UploadFolder == null)
            {
            }
            else
            {
                this.UploadFolder = data.UploadFolder.Clone();
            }
        }

        // Same reconciliation for the download folder.
        if (this.DownloadFolder != null)
        {
            if (data.DownloadFolder == null)
            {
                this.DownloadFolder = null;
            }
            else
            {
                this.DownloadFolder.Merge(data.DownloadFolder);
            }
        }
        else
        {
            if (data.DownloadFolder == null)
            {
            }
            else
            {
                this.DownloadFolder = data.DownloadFolder.Clone();
            }
        }
    }

    /// <summary>
    /// Disposes depth-first: each child is disposed before the collection is cleared and then set
    /// to null, which detaches the CollectionChanged handler and drops ChildrenView. After this,
    /// the instance methods that walk Children expect a collection the node no longer has.
    /// </summary>
    public void Dispose()
    {
        if (this._isDisposed) throw new InvalidOperationException("Alredy disposed");
        if (this.Children != null)
        {
            foreach (var n in Children)
                n.Dispose();
            // Clear raises a Reset, which the handler ignores; the children's Parent links were
            // already cleared by their own Dispose calls.
            Children.Clear();
            Children = null;
        }

        Parent = null;

        this._isDisposed = true;
    }

    // всем элементам, не входящим в список exceptIds, присваивает IsChecked = param:isChecked
    public void SetChecked(bool isChecked, Guid[] exceptIds)
    {
        // Writes the field directly: no level or removal rules and no AlertManager events. A node
        // listed in exceptIds keeps its state, but its descendants are still visited. Example: for
        // A→B→C with exceptIds = {B} and isChecked = true, A and C are checked and B stays as it
        // was. Each Id is parsed as a Guid.
        if (!exceptIds.Contains(new Guid(this.Id)))
        {
            this._isChecked = isChecked;
            RaisePropertyChanged("IsChecked");
        }

        foreach (var c in this.Children)
            c.SetChecked(isChecked, exceptIds);
    }

    /// <summary>
    /// Single-node form of the method above: it sets the field and notifies, with no rules and no
    /// events.
    /// </summary>
    public void SetChecked(bool isChecked)
    {
        this._isChecked = isChecked;
        RaisePropertyChanged("IsChecked");
    }

    /// <summary>
    /// Builds a BaseUser that describes this organization; Id must hold valid Guid text.
    /// </summary>
    public BaseUser GetUser()
    {
        var u = new BaseUser()
        {
            AppLevel = this.AppLevel,
            Code = this.Code,
            IdOrganization = new Guid(this.Id),
            OrganizationName = this.Name
        };
        return u;
    }

    /// <summary>
    /// Pre-order walk: the action runs on this node, then on each child subtree in collection
    /// order. A null action does nothing at any level.
    /// </summary>
    public void Execute(Action<Member> action)
    {
        if (action == null) return;
        action.Invoke(this);
        foreach (var c in Children) c.Execute(action);
    }

    /// <summary>
    /// Expands this node and, recursively, every descendant that has children; leaf nodes keep
    /// their IsExpanded value.
    /// </summary>
    public void ExpandAll()
    {
        this.IsExpanded = true;
        foreach (var c in this.Children)
        {
            if (c.Children.Count > 0)
                c.ExpandAll();
        }
    }

    /// <summary>
    /// Обходим дерево вверх - от родителя к корню дерева с помощью значения поля Parent.
    /// При этом вызываем check на каждом элементе. Если check вернул true, элемент возвращается
    /// вызвавшей функции, иначе продолжаем обход дерева вверх. Если в результате обхода
    /// до корня дерева такого элемента не найдено, возвращаем null.
    /// </summary>
    /// <param name="check"></param>
    /// <returns></returns>
    public Member FindUpToRoot(Func<Member, bool> check)
    {
        // Unlike the other null checks, this one throws InvalidOperationException. The walk starts
        // at Parent, so this node itself is never tested, and a root node yields null.
        if (check == null) throw new InvalidOperationException("Predicate is null");
        var m = this.Parent;
        while (m != null)
        {
            if (!check.Invoke(m))
            {
                m = m.Parent;
            }
            else
                break;
        }
        return m;
    }

    /// <summary>
    /// Pre-order list of this node and its descendants with the given level, retired nodes
    /// included.
    /// </summary>
    public IEnumerable<Member> FindByAppLevel(AppLevelEnum appLevel)
    {
        var lst = new List<Member>();
        if (this.AppLevel == appLevel) lst.Add(this);
        foreach (var m in this.Children)
            lst.AddRange(m.FindByAppLevel(appLevel));
        return lst;
    }

    /// <summary>
    /// Same traversal, matching the checked state.
    /// </summary>
    public IEnumerable<Member> FindIsChecked(bool isChecked)
    {
        var lst = new List<Member>();
        if (this.IsChecked == isChecked) lst.Add(this);
        foreach (var m in this.Children)
            lst.AddRange(m.FindIsChecked(isChecked));
        return lst;
    }

    /// <summary>
    /// Exact, case-sensitive match. Retired nodes with the code are returned too, so callers that
    /// want one live unit filter on IsRemoved or count the results.
    /// </summary>
    public IEnumerable<Member> FindCode(string code)
    {
        var lst = new List<Member>();
        if (this.Code == code) lst.Add(this);
        foreach (var m in this.Children)
            lst.AddRange(m.FindCode(code));
        return lst;
    }

    /// <summary>
    /// General form of the searches above. check must not be null, and it is called once for each
    /// node.
    /// </summary>
    public IEnumerable<Member> Find(Func<Member, bool> check)
    {
        var lst = new List<Member>();
        if (check(this)) lst.Add(this);
        foreach (var m in this.Children)
            lst.AddRange(m.Find(check));
        return lst;
    }

    /// <summary>
    /// Вернуть родителя элемента с id, вызывается обычно для объекта корня дерева.
    /// Если вернул null, это значит, что id в корне дерева
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public Member GetParent(Guid id)
    {
        // Only an active child counts as a match here, but the recursion below also walks through
        // retired children. This node's own Id is never tested, so asking a node for its own id
        // returns null unless that id also occurs below it.
        var m = this.Children.FirstOrDefault(a => new Guid(a.Id) == id && !a.IsRemoved);
        if (m != null) return this;

        // Depth-first; the first subtree that contains the id wins.
        foreach (var c in this.Children)
        {
            var p = c.GetParent(id);
            if (p != null) return p;
        }
        return null;
    }

    /// <summary>
    /// Code counterpart of GetParent, except that retired children match too. When an active node
    /// and a retired node share a code, the first parent found holding either one is returned.
    /// </summary>
    public Member GetParentByCode(string code)
    {
        var m = this.Children.FirstOrDefault(a => a.Code == code);
        if (m != null) return this;

        foreach (var c in this.Children)
        {
            var p = c.GetParentByCode(code);
            if (p != null) return p;
        }
        return null;
    }
    #endregion

    #region static

    // обновляет дерево из одного файла из другого файла
    public static bool MergeTreeFiles(string currFileName, string newFileName, bool updateTreeFull = false)
    {
        // Replaces the tree in currFileName with the one in newFileName. The current unit's local
        // subtree is kept when that unit may edit its subtree and no full update is requested.
        // Returns true when the tree was rewritten or the user chose to install the new file, and
        // false when nothing differed or the user declined. Several branches reload and save
        // through ConfigHelper.TreeFullFileName rather than currFileName.
        lock (__locker) 
        {
            if (!File.Exists(currFileName)) throw new FileNotFoundException(String.Format("Файл {0} не найден", currFileName));
            if (!File.Exists(newFileName)) throw new FileNotFoundException(String.Format("Файл {0} не найден", newFileName));

            var treeItemsCurrent = LoadCollection(currFileName);
            var treeItemsNew = LoadCollection(newFileName);

            // The current unit must appear exactly once as an active node in the new tree; codes
            // are compared case-sensitively.
            var completedNewTree = Find(treeItemsNew, a => a.Code == CurrentUser.Instance.Code && !a.IsRemoved).ToList();
            if (completedNewTree.Count == 0)
            {
                var msg = String.Format("В поставляемом файле дерева организаций\r\n(\"{0}\") не найдена организация с шифром \"{1}\" (шифр текущей организации).", newFileName, CurrentUser.Instance.Code);
                Logger.Instance.Save(msg);
                // With zero matches the user decides. Yes replaces the tree file outright,
                // switches the next start to setup mode and shuts the application down. No keeps
                // the old tree and returns false.
                var rm = MessageBox.Show(String.Format("{0}\r\n\r\nЕсли Вы уверены, что файл дерева организаций \"{1}\" корректный, то нажмите \"Да(Yes)\" для установки нового дерева.\r\nДля сохранения старого дерева нажмите \"Нет(No)\"", msg, newFileName), "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (rm == MessageBoxResult.Yes)
                {
                    if (File.Exists(currFileName))
                    {
                        File.SetAttributes(currFileName, FileAttributes.Normal);
                        File.Delete(currFileName);
                        File.Copy(newFileName, currFileName);
                        MessageBox.Show("Файл дерева был заменен.", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    MessageBox.Show("Программа будет остановлена и после перезапуска начнет работать в режиме настройки.\r\nПерезапустите программу.", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Saved before the shutdown so that the restarted program opens in setup mode.
                    Settings.Instance.OnAppStart.Action = StartAppActionEnum.Setup;
                    Settings.Instance.Save();
                    // Suppresses the exit confirmation so that Shutdown proceeds without asking.
                    EntryPointHelper.IsIgnoreQuestionOnExit = true;
                    EntryPointHelper.IsShutDown = true;
                    Application.Current.Shutdown();
                    return true;
                }

                return false;
            }
            else if (completedNewTree.Count > 1)
                throw new InvalidOperationException(String.Format("В файле \"{0}\" найдена организаций с шифром \"{1}\": {2}", newFileName, CurrentUser.Instance.Code, completedNewTree.Count));

            var newFileCurrItem = completedNewTree[0];

            // Single throws unless the current tree also holds exactly one active node with the
            // current code.
            var currentItem = Find(treeItemsCurrent, a => a.Code == CurrentUser.Instance.Code && !a.IsRemoved).Single();

            // если текущая организация в одном из деревьев корневая, то просто переносим файл на место старого
            // дерева, устанавливаем IsChecked = true и выходим
            if (newFileCurrItem.Parent == null || currentItem.Parent == null)
            {
                // If the current unit is a root in either tree, there is no parent to graft a
                // subtree under. The new file then replaces the old one with no comparison and no
                // backup.
                if (File.Exists(currFileName))
                {
                    File.SetAttributes(currFileName, FileAttributes.Normal);
                    File.Delete(currFileName);
                }
                File.Copy(newFileName, currFileName);

                // After the copy, the tree is reloaded from the configured tree file, every node
                // is unchecked through the IsChecked setter, only the current unit is checked, and
                // the result is saved back.
                treeItemsCurrent = LoadCollection();
                newFileCurrItem = Find(treeItemsCurrent, a => a.Code == CurrentUser.Instance.Code && !a.IsRemoved).Single();
                Execute(treeItemsCurrent, a => a.IsChecked = false);
                newFileCurrItem.IsChecked = true;
                SaveTreeItemsToFile(treeItemsCurrent);
                return true;
            }

            // Parents of the current unit in the current tree and in the new tree; neither is null
            // once past the root check above.
            var sourceParent = currentItem.Parent;
            var newCollectionParent = newFileCurrItem.Parent;

            // используется в различных ветках, поэтому выносим из фигурных скобок
            Func<bool> trySaveAll = new Func<bool>(() => 
            {
                // trySaveAll replaces the whole tree with the new file. It returns false without
                // touching any file when the active roots of both trees compare equal under
                // IsMemberDifferentRecursive. SingleOrDefault also throws when a tree has more
                // than one active top-level node. The lambda assigns the captured treeItemsCurrent
                // and newFileCurrItem, so code that runs after a call sees the reloaded tree
                // through those same variables.
                var treeRootCurr = treeItemsCurrent.SingleOrDefault(a => !a.IsRemoved);
                if (treeRootCurr == null) throw new InvalidOperationException("Не найден корневой элемент дерева в исходном файле");

                    var treeRootNew = treeItemsNew.SingleOrDefault(a => !a.IsRemoved);
                    if (treeRootNew == null) throw new InvalidOperationException(String.Format("Не найден корневой элемент дерева в файле \"{0}\"", newFileName));
                    
                    if (!IsMemberDifferentRecursive(treeRootCurr, treeRootNew))
                    {
                        return false;
                    }

                    // резервная копия создается, только если такого бекап-файла еще нет
                    var backupFile = BackupRestoreHelper.Instance.GenerateBackupFileName();
                    // The backup is taken from currFileName before that file is deleted below.
                    if (!File.Exists(backupFile)) BackupRestoreHelper.Instance.MakeBackup(backupFile, "System", currFileName);

                    if (File.Exists(currFileName))
                    {
                        File.SetAttributes(currFileName, FileAttributes.Normal);
                        File.Delete(currFileName);
                    }
                    File.Copy(newFileName, currFileName);

                    // Same reload, recheck and save sequence as in the root branch.
                    treeItemsCurrent = LoadCollection();
                    newFileCurrItem = Find(treeItemsCurrent, a => a.Code == CurrentUser.Instance.Code && !a.IsRemoved).Single();
                    Execute(treeItemsCurrent, a => a.IsChecked = false);
                    newFileCurrItem.IsChecked = true;
                    SaveTreeItemsToFile(treeItemsCurrent);
                    return true;
            });
            
            // A partial update happens only when the current unit may edit its own subtree and the
            // caller did not ask for a full update. Otherwise the new file replaces the tree as a
            // whole through trySaveAll.
            if (currentItem.CanEditSubtree && !updateTreeFull)
            {
                if(sourceParent == null) throw new InvalidOperationException(String.Format("В файле \"{0}\" для элемента с шифром \"{1}\" предок не определен.", currFileName, currentItem.Code));
                if(newCollectionParent== null) throw new InvalidOperationException(String.Format("В файле \"{0}\" для элемента с шифром \"{1}\" предок не определен.", newFileName, newFileCurrItem.Code));

                // Different parent codes mean the unit sits under another node in the new tree.
                // The new tree is installed first, and then the unit's local subtree is grafted
                // under its new parent.
                if (sourceParent.Code != newCollectionParent.Code)
                {
                    // копия текущего элемента со всеми дочерними элементами
                    var sourceMemberClone = currentItem.Clone(true);
                    // Its boolean result is not used; the steps below run on whatever
                    // treeItemsCurrent holds after the call.
                    trySaveAll();
                    
                    // поиск заново, т.к. после перечитывания файла дерева все элементы теряются.
                    currentItem = Find(treeItemsCurrent, a => a.Code == CurrentUser.Instance.Code && !a.IsRemoved).Single();
                    // The copy of the unit that came with the new tree is retired rather than
                    // deleted, so the file keeps a dated record of it.
                    currentItem.RetroDate = DateTime.Now;
                    currentItem.RemoveComment = "Перенос организации под другой узл дерева";

                    // The new parent is looked up by code among active nodes. Every other active
                    // child there with the unit's code is retired as well, which leaves the
                    // grafted clone as the only active one.
                    var parentItem = Find(treeItemsCurrent, a => a.Code == newCollectionParent.Code && !a.IsRemoved).FirstOrDefault();
                    var actualMembers = parentItem.Children.Where(a => a.Code == sourceMemberClone.Code && !a.IsRemoved).ToList();
                    foreach (var m in actualMembers)
                    {
                        m.RetroDate = DateTime.Now;
                        m.RemoveComment = "Обновление дерева организаций";
                    }


                    // The clone keeps the local Id, fields and descendants. The explicit Parent
                    // assignment repeats what the Children handler has already done.
                    parentItem.Children.Add(sourceMemberClone);
                    sourceMemberClone.Parent = parentItem;
                    SaveTreeItemsToFile(treeItemsCurrent);
                    return true;
                }
                else
                {
                    // здесь проверяется еще количество дочерних элементов, т.к. если их нет,
                    // то сохранять существующий элемент нет смысла
                    if (currentItem.Children.Count(a => !a.IsRemoved) > 0)
                    {
                        // Same parent and a non-empty active subtree: the unit is detached from
                        // both trees, so the comparison below covers only everything outside it.
                        // Example: if the two files differ only inside this unit's subtree,
                        // IsMemberDifferentRecursive returns false and the method returns false
                        // without writing anything.
                        sourceParent.Children.Remove(currentItem);
                        newCollectionParent.Children.Remove(newFileCurrItem);

                        var treeRootCurr = treeItemsCurrent.SingleOrDefault(a => !a.IsRemoved);
                        if (treeRootCurr == null) throw new InvalidOperationException("Не найден корневой элемент дерева в исходной файле");

                        var treeRootNew = treeItemsNew.SingleOrDefault(a => !a.IsRemoved);
                        if (treeRootNew == null) throw new InvalidOperationException(String.Format("Не найден корневой элемент дерева в файле \"{0}\"", newFileName));

                        if (!IsMemberDifferentRecursive(treeRootCurr, treeRootNew))
                            return false;
                        
                        // перед перезаписью дерева вышестоящего уровня сначала делаем резервную копию
                        var backupFile = BackupRestoreHelper.Instance.GenerateBackupFileName();
                        try
                        {
                            // резервная копия создается только в случае отсутствия такого бекап-файла
                            if(!File.Exists(backupFile)) BackupRestoreHelper.Instance.MakeBackup(backupFile, "System", currFileName);
                            
                            // элемент остается тот же (с тем же ID и дочерними элементами), заменяем только свойства,
                            // и переносим его в новое дерево
                            currentItem.SubtreeEditorCode = newFileCurrItem.SubtreeEditorCode;
                            // The local node keeps its Id, Code, children and folders; only the
                            // editor codes, the level, the name and RetroDate are taken from the
                            // new tree. Its Parent still points into the current tree until the
                            // Add below, whose handler resets it.
                            currentItem.AppLevel = newFileCurrItem.AppLevel;
                            currentItem.Name = newFileCurrItem.Name;
                            currentItem.RetroDate = newFileCurrItem.RetroDate;
                            currentItem.NodeEditorCode = newFileCurrItem.NodeEditorCode;
                            // Unchecking runs on the new tree, because that is the tree saved
                            // below, with the local unit grafted into it.
                            Execute(treeItemsNew, a => a.IsChecked = false);
                            currentItem.IsChecked = true;
                            newCollectionParent.Children.Add(currentItem);
                            // Saved to the configured tree file, not to currFileName or
                            // newFileName.
                            SaveTreeItemsToFile(treeItemsNew);
                            return true;
                        }
                        catch (Exception ex)
                        {
                            // A failure inside this block restores the backup, logs the error,
                            // informs the user and returns false instead of rethrowing.
                            BackupRestoreHelper.Instance.MakeRestore(backupFile, false);
                            Logger.Instance.Save(ex);
                            MessageBox.Show(String.Format("При обновлении файла дерева организаций из файла \"{0}\" произошла ошибка.\r\n\r\nОбратитесь к разработчикам.\r\n{1}", newFileName, ex.Message), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }
                    }

                    // A unit without active children has nothing local to keep, so the new tree
                    // simply replaces the old one.
                    return trySaveAll();
                }
            }
            else // и если updateTreeFull == true
            {
                // Units that may not edit their subtree, and all full updates, take the new tree
                // as a whole whenever it differs.
                return trySaveAll();
            }
        }
    }

    /// <summary>
    /// Returns true as soon as any difference is found. For each node it compares identity and
    /// structure fields, but not Comment, RemoveComment, IsChecked, IsEditable or the folders. For
    /// retirement it checks only whether a RetroDate is set; the child-level MemberComparer does
    /// compare the RetroDate values.
    /// </summary>
    public static bool IsMemberDifferentRecursive(Member m1, Member m2)
    {
        // функция используется из MergeTreeFiles, который использует __locker,
        // но т.к. эти функции public, то могут быть вызваны откуда-то напрямую.
        // поэтому для public также добавляем __locker
        lock (__locker)
        {
            var b = (m1.Id != m2.Id) || (m1.Code != m2.Code) || (m1.Name != m2.Name) ||
                (m1.AppLevel != m2.AppLevel) || (m1.IsTransit != m2.IsTransit) ||
                m1.NodeEditorCode != m2.NodeEditorCode ||
                m1.SubtreeEditorCode != m2.SubtreeEditorCode ||
                m1.IsRemoved != m2.IsRemoved;
            if (b)
                return b;

            // Different child counts settle the result without further work.
            if (m1.Children.Count != m2.Children.Count) return true;

            // Except uses MemberComparer: it compares hashes (built from Name, Code, Id and
            // AppLevel) and then calls Equals. Example: for children [A] and [A'] where A' differs
            // only in Name, the hashes differ, A is left over, and the result is true. Children
            // that pass this step are field-equal to some child on the other side.
            var notIntersectItems1 = m1.Children.Except(m2.Children, new MemberComparer());
            var notIntersectItems2 = m2.Children.Except(m1.Children, new MemberComparer());
            if (notIntersectItems1.Any() || notIntersectItems2.Any()) return true;

            // Only then are the children paired by Key and compared recursively, which reaches the
            // grandchildren. Duplicate Keys on either side pair every combination.
            var items = from e1 in m1.Children
                        join e2 in m2.Children on e1.Key equals e2.Key
                        select new { e1, e2 };

            foreach (var item in items)
                if (IsMemberDifferentRecursive(item.e1, item.e2)) return true;

            return false;
        }
    }
   
    /// <summary>
    /// Ensures that the initial tree (ConfigHelper.InitTree) contains the current unit. If the unit
    /// is missing, the method finds the nearest ancestor of the unit in the working tree whose code
    /// is active in the initial tree, and replaces that node in the initial tree with a deep clone
    /// of the working subtree. Example: with working R→M→U, U current, and initial R→M, M is the
    /// first match, so the initial M is replaced by the working M with U under it.
    /// </summary>
    public static void TryUpdateInitTreeFromWorkTree() 
    { 
        lock (__locker)
        {
            // оригинальное дерево, находящееся в InitFiles
            var initTreeCollection = LoadCollection(ConfigHelper.InitTree);

            // Active nodes only, compared case-sensitively; if a match exists there is nothing to
            // do.
            var currUserItem = Find(initTreeCollection, a => a.Code == CurrentUser.Instance.Code && !a.IsRemoved);
            // шифр уже есть - обновлять не нужно
            if (currUserItem.Any()) return;

            // рабочее дерево
            var workTreeCollection = LoadCollection();

            // The working tree must contain the current unit.
            var currUserWorkItem = Find(workTreeCollection, a => a.Code == CurrentUser.Instance.Code && !a.IsRemoved).FirstOrDefault();
            if(currUserWorkItem == null) throw new InvalidOperationException(String.Format("В дереве не найден текущий пользователь с шифром {0}", CurrentUser.Instance.Code));
            // найти совпадающий элемент, отсчитывая вверх от элемента с шифром CurrentUser
            var item = currUserWorkItem;
            // The walk starts at the unit itself, which the check above has already shown to be
            // absent, so any match found is an ancestor. The walk ends with null when no
            // ancestor's code is active in the initial tree.
            while (item != null)
            {
                var init = Find(initTreeCollection, a => a.Code == item.Code && !a.IsRemoved);
                if (init.Any())
                {
                    break;
                }
                item = item.Parent;
            }

            if (item != null)
            {
                // заменяем в InitTree найденный узел поддеревом из рабочего дерева
                var initItem = Find(initTreeCollection, a => a.Code == item.Code && !a.IsRemoved).FirstOrDefault();
                var workItem = Find(workTreeCollection, a => a.Code == item.Code && !a.IsRemoved).FirstOrDefault();
                // A match at the initial tree's root has no parent to replace it under, and is
                // rejected with an exception.
                if (initItem.Parent != null)
                {
                    var parent = initItem.Parent;
                    // The replaced node is removed, not retired, and the clone is appended; the
                    // clone's Parent is set by the Children handler. The initial tree file is then
                    // rewritten in place.
                    parent.Children.Remove(initItem);
                    parent.Children.Add(workItem.Clone(true));
                    SaveTreeItemsToFile(initTreeCollection, ConfigHelper.InitTree);
                }
                else
                {
                    // первым совпадающим элементом оказался корень дерева
                    throw new InvalidOperationException("Корневой элемент дерева является первым совпадающим элементом. Слияние деревьев в этом режиме не поддерживается.");
                }
            }
            else
            {
                throw new InvalidOperationException(String.Format("В дереве InitTree.xml нет общих с файлом Tree.xml элементов, содержащих элемент с шифром: {0}", CurrentUser.Instance.Code));
            }
        }
    }

    /// <summary>
    /// Splits Code into the parent's path prefix and the local part. Example: for R ("R") → P ("P")
    /// → C with Code "R;P;X", the prefix of P is "R;P"; removing it leaves ";X", and removing the
    /// semicolons gives "X". A root node keeps its Code and gets a null prefix.
    /// </summary>
    public static MemberCodePrefixInfo GetCodePrefixInfo(Member member)
    {
        lock (__locker)
        {
            var info = new MemberCodePrefixInfo();
            var parent = member.Parent;
            var currCodePrefix = GetCodePrefix(member);

            if (parent != null)
            {
                var codePrefix = GetCodePrefix(parent);
                info.CodePrefix = codePrefix;
                info.Code = member.Code;
                // GetCodePrefix returns null when the current user's code equals APRF. In that
                // case only the semicolons are removed, so "R;P;X" becomes "RPX".
                if (codePrefix != null)
                {
                    // Replace removes every occurrence of the prefix, not only a leading one.
                    if (info.Code != null) info.Code = info.Code.Replace(codePrefix, "");
                }
                if (info.Code!= null)info.Code = info.Code.Replace(";", "");
            }
            else
            {
                info.CodePrefix = null;
                info.Code = member.Code;
            }
            return info;
        }
    }

    /// <summary>
    /// Rebuilds a full code from a prefix and a local part: ("R;P", "X") gives "R;P;X"; a null or
    /// empty prefix returns "X" unchanged.
    /// </summary>
    public static string GetCodeWithPrefix(string codePrefix, string code)
    {
        lock (__locker)
        {
            return String.Format("{0}{1}", String.IsNullOrEmpty(codePrefix) ? "" : String.Format("{0};", codePrefix), code);
        }
    }
    
    /// <summary>
    /// Joins the codes from the root down to this member with semicolons, the member's own code
    /// included: R → P → C gives "R;P;C". This APRF comparison is case-sensitive, unlike the one in
    /// CanEditNode.
    /// </summary>
    public static string GetCodePrefix(Member member)
    {
        lock (__locker)
        {
            if (CurrentUser.Instance.Code == Member.APRF) return null;

            var m = member;
            var codePrefix = m.Code;
            // A null code adds an empty segment, as in "R;;C".
            while (m.Parent != null)
            {
                m = m.Parent;
                codePrefix = String.Format("{0};{1}", m.Code, codePrefix);
            }

            return codePrefix;
        }
    }

    /// <summary>
    /// Обновляет состояние sourceItem в соответствии с состоянием newItem.
    /// void Merge не справляется. т.к. не реализована обработка дочерних элементов.
    /// Метод рекурсивный.
    /// </summary>
    public static Member MergeMembersRecursive(Member sourceItem, Member newItem)
    {
        // Builds a merged copy of sourceItem and leaves both arguments unchanged. Every field that
        // differs is taken from newItem and flagged through Status and the matching Is...Changed
        // property. Children are then added, retired or merged recursively by Key.
        lock (__locker)
        {
            // The deep clone lets the whole subtree be edited and re-marked; the clone's Status
            // starts as NotChanged.
            var res = sourceItem.Clone(true);
            res.Status = ItemStatusEnum.NotChanged;
            // Codes may differ only in case; the merge never updates Code itself.
            if (res.Code.ToLower() != newItem.Code.ToLower()) throw new InvalidOperationException("У элементов, которые нужно объединить, различные шифры.");

            if (res.Id != newItem.Id)
            {
                res.Status = ItemStatusEnum.Changed;
                res.Id = newItem.Id;
                res.IsIdChanged = true;
            }
            if (res.Name != newItem.Name)
            {
                res.Status = ItemStatusEnum.Changed;
                res.Name = newItem.Name;
                res.IsNameChanged = true;
            }
            if (res.AppLevel != newItem.AppLevel)
            {
                res.Status = ItemStatusEnum.Changed;
                res.AppLevel = newItem.AppLevel;
                res.IsAppLevelChanged = true;
            }
            if (res.IsTransit != newItem.IsTransit)
            {
                res.Status = ItemStatusEnum.Changed;
                res.IsTransit = newItem.IsTransit;
                res.IsTransitChanged = true;
            }
            if (res.NodeEditorCode != newItem.NodeEditorCode)
            {
                res.Status = ItemStatusEnum.Changed;
                res.NodeEditorCode = newItem.NodeEditorCode;
                res.IsNodeEditorCodeChanged = true;
            }
            if (res.SubtreeEditorCode != newItem.SubtreeEditorCode)
            {
                res.Status = ItemStatusEnum.Changed;
                res.SubtreeEditorCode = newItem.SubtreeEditorCode;
                res.IsSubtreeEditorCodeChanged = true;
            }
            // Only retirement carries over. A node that is active here and retired in newItem gets
            // the new RetroDate and Status Removed, which overrides an earlier Changed. A node
            // that is retired here and active in newItem stays retired.
            if (res.IsRemoved != newItem.IsRemoved)
            {
                if (newItem.IsRemoved)
                {
                    res.Status = ItemStatusEnum.Removed;
                    res.RetroDate = newItem.RetroDate;
                    res.IsRetroDateChanged = true;
                }
            }

            // новый элемент - это такой, который нужно добавить,
            // поэтому выполняем клонирование с childrens
            var lstAddMembers = newItem.Children.Where(a => !a.IsRemoved).Except(res.Children.Where(a => !a.IsRemoved), new MemberKeyComparer()).ToList();
            // совпадающие элементы - для них функция вызывается рекурсивно
            var lstMergeMembers = (from s in res.Children
                                   join n in newItem.Children
                                   on s.Key equals n.Key
                                   select new { s, n }).ToList();
            // удаленные элементы - нам нужно только свойство RetroDate
            // An active child is retired when newItem holds a retired member of its code and no
            // active one of its Key (that one is merged below); a retired child keeps its date.
            var lstRemoveMembers = (from s in res.Children
                                   join n in newItem.Children
                                   on s.Code.ToLower() equals n.Code.ToLower()
                                   where !s.IsRemoved && n.IsRemoved && !lstMergeMembers.Any(a => a.s == s)
                                   select new { s, n }).ToList();

            // Active children of newItem with no active child of res of the same Key are added as
            // deep clones with Status New. The others are merged below, so a child whose fields
            // changed is not added a second time.
            foreach (var item in lstAddMembers)
            {
                // Each added node is a deep clone of newItem's child. Only that node's own Status
                // is set to New; the Status of its descendants is not set here.
                var o = item.Clone(true);
                o.Status = ItemStatusEnum.New;
                res.Children.Add(o);
            }

            // Retirement is written directly onto res's children. All three lists were
            // materialized with ToList before any of these loops, so nodes added or retired here
            // do not move between lists.
            foreach (var item in lstRemoveMembers)
            {
                item.s.RetroDate = item.n.RetroDate;
                item.s.Status = ItemStatusEnum.Removed;
            }
            
            foreach (var item in lstMergeMembers)
            {
                // Single throws if two children of res share a Key. The old child is replaced by
                // the result of the recursive call, which itself starts from a fresh clone; the
                // Children handler sets the new child's Parent to res.
                var sourceItemChild = res.Children.Single(a => a.Key == item.s.Key);
                res.Children.Remove(sourceItemChild);
                var res1 = MergeMembersRecursive(item.s, item.n);
                res.Children.Add(res1);
                    
            }
            return res;
        }
    }

    /// <summary>
    /// Builds a node from one Member element and, recursively, from its Children. The Id and Name
    /// attributes are required, and reading a missing one throws; every other attribute is optional
    /// and leaves its default. Properties are set through their setters, so a checked node raises
    /// the AlertManager selected event during parsing, which needs Id to be assigned first.
    /// </summary>
    public static Member Parse(XElement e, Member parent = null)
    {
        lock (__locker)
        {
            var m = new Member();
            m.Parent = parent;
            m.Id = e.Attribute("Id").Value;
            m.Name = e.Attribute("Name").Value;
            if (e.Element("Folders") != null)
            {
                var ue = e.Element("Folders").Element("UploadFolder");
                if (ue != null) m.UploadFolder = new UploadFolder() { Name = ue.Attribute("Name").Value };

                var de = e.Element("Folders").Element("DownloadFolder");
                if (de != null) m.DownloadFolder = new DownloadFolder() { Name = de.Attribute("Name").Value };
            }
            if (e.Attribute("IsChecked") != null) m.IsChecked = Boolean.Parse(e.Attribute("IsChecked").Value);
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            // not an AppLevelEnum member. Bool values go through Boolean.Parse, which throws
            // FormatException on any other text.
            if (e.Attribute("AppLevel") != null) m.AppLevel = (AppLevelEnum)Enum.Parse(typeof(AppLevelEnum), e.Attribute("AppLevel").Value);
            if (e.Attribute("IsEditable") != null) m.IsEditable = Boolean.Parse(e.Attribute("IsEditable").Value);
            if (e.Attribute("Code") != null) m.Code = e.Attribute("Code").Value;
            // DateTime.Parse uses the current culture.
            if (e.Attribute("RetroDate") != null) m.RetroDate = DateTime.Parse(e.Attribute("RetroDate").Value);
            if (e.Attribute("IsTransit") != null) m.IsTransit = Boolean.Parse(e.Attribute("IsTransit").Value);
            if (e.Attribute("SubtreeEditorCode") != null) m.SubtreeEditorCode = e.Attribute("SubtreeEditorCode").Value;
            if (e.Attribute("NodeEditorCode") != null) m.NodeEditorCode = e.Attribute("NodeEditorCode").Value;
            if (e.Attribute("RemoveComment") != null) m.RemoveComment = e.Attribute("RemoveComment").Value;
            if (e.Attribute("Comment") != null) m.Comment = e.Attribute("Comment").Value;
            if (e.Element("Children") != null)
            {
                if (m.Children == null) m.Children = new ObservableCollection<Member>();
                var lst = e.Element("Children").Elements("Member");
                foreach (var ie in lst)
                {
                    // The child gets its parent from the argument, from the explicit assignment
                    // below and from the Add handler; all three set the same node.
                    var member = Parse(ie, m);
                    member.Parent = m;
                    m.Children.Add(member);
                }
            }

            return m;
        }
    }

    /// <summary>
    /// Loads the working tree from ConfigHelper.TreeFullFileName. Many operations here reload the
    /// tree this way, so nodes from earlier loads are separate objects.
    /// </summary>
    public static ObservableCollection<Member> LoadCollection()
    {
        lock (__locker)
        {
            return LoadCollection(ConfigHelper.TreeFullFileName);
        }
    }

    /// <summary>
    /// Reads the whole file through Converter.Utils.ReadFile and parses it; malformed XML throws
    /// from XElement.Parse.
    /// </summary>
    public static ObservableCollection<Member> LoadCollection(string fileName)
    {
        lock (__locker)
        {
            var txt = Converter.Utils.ReadFile(fileName);
            var e = XElement.Parse(txt);

            return ParseCollection(e);
        }
    }
    
    // создает коллекцию из объекта XElement
    public static ObservableCollection<Member> ParseCollection(XElement e)
    {
        lock (__locker)
        {
            // Each direct Member child of the wrapper element becomes a top-level node with a null
            // Parent; other elements are ignored. Both the Members wrapper from ToXElement and the
            // Root wrapper of the distribution file have this shape.
            var items = new ObservableCollection<Member>();

            var roots = e.Elements("Member");
            foreach (var ie in roots) items.Add(Parse(ie));
            return items;
        }
    }

    // преобразует всю коллекцию в дерево XML
    public static XElement ToXElement(ObservableCollection<Member> items)
    {
        // Inverse of ParseCollection: wraps each top-level node, with its full subtree, in a
        // Members element.
        lock (__locker)
        {
            var e = new XElement("Members");
            foreach (var item in items)
                e.Add(item.ToXElement(true));

            return e;
        }
    }

    /// <summary>
    /// Finds the collection that directly holds an active node with the given id. It checks the
    /// top-level items first, then searches each subtree depth-first, and returns null when the id
    /// is absent.
    /// </summary>
    [Obsolete]
    public static ObservableCollection<Member> GetCollection(ObservableCollection<Member> items, string id)
    {
        lock (__locker)
        {
            var m = items.FirstOrDefault(a => a.Id == id && !a.IsRemoved);

            if (m != null)
                return items;
            else
            {
                foreach (var m1 in items)
                {
                    var res = GetCollection(m1.Children, id);
                    if (res != null) return res;
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Same search with a predicate. The predicate alone decides, so retired nodes can match.
    /// </summary>
    public static ObservableCollection<Member> GetCollection(ObservableCollection<Member> items, Func<Member, bool> check)
    {
        lock (__locker)
        {
            var m = items.FirstOrDefault(check);

            if (m != null)
                return items;
            else
            {
                foreach (var m1 in items)
                {
                    var res = GetCollection(m1.Children, check);
                    if (res != null) return res;
                }
                return null;
            }
        }
    }

    // всем элементам, не входящим в список exceptIds, присваивает IsChecked = param:isChecked
    public static void SetChecked(ObservableCollection<Member> items, bool isChecked, Guid[] exceptIds)
    {
        // Applies the exceptIds form of SetChecked to every top-level node and its subtree.
        lock (__locker)
        {
            foreach (var c in items)
                c.SetChecked(isChecked, exceptIds);
        }
    }

    /// <summary>
    /// A null collection is ignored. Each node is disposed, but the collection itself is not
    /// cleared, so it still lists the disposed nodes.
    /// </summary>
    public static void DisposeCollection(ObservableCollection<Member> items)
    {
        lock (__locker)
        {
            if (items == null) return;
            foreach (var c in items)
                c.Dispose();
        }
    }

    /// <summary>
    /// Возвращает цепочку элементов от верхнего уровня коллекции до элемента с указанным id.
    /// </summary>
    public static IEnumerable<Member> FindParentsSeries(ObservableCollection<Member> items, string id)
    {
        // Example: with roots [R] and R → P → C, searching for C's id fails at R, recurses into
        // [P] and then into [C], where it matches; the chain is built on the way back as [R, P,
        // C]. The target comes last, only an active node matches, and an empty list means the id
        // was not found.
        lock (__locker)
        {
            var res = new List<Member>();
            var m = items.FirstOrDefault(a => a.Id == id && !a.IsRemoved);
            if (m != null) res.Add(m);
            else
            {
                // если итем не найден, ищем среди вложенных
                foreach (var m1 in items)
                {
                    var res1 = FindParentsSeries(m1.Children, id);
                    // если среди вложенных найден, то добавляем текущий элемент и найденную цепочку
                    if (res1.Any())
                    {
                        res.Add(m1);
                        res.AddRange(res1);
                        break;
                    }
                }
            }

            return res;
        }
    }

    /// <summary>
    /// Find All members by app level from collection
    /// </summary>
    /// <param name="items"></param>
    /// <param name="appLevel"></param>
    /// <returns></returns>
    public static IEnumerable<Member> FindByAppLevel(ObservableCollection<Member> items, AppLevelEnum appLevel)
    {
        // Flattens the per-node searches over every top-level node, in pre-order, retired nodes
        // included.
        lock (__locker)
        {
            var lst = new List<Member>();
            foreach (var item in items)
                lst.AddRange(item.FindByAppLevel(appLevel));

            return lst;
        }
    }

    /// <summary>
    /// Find All Members with the selected/notSelected
    /// </summary>
    /// <param name="items"></param>
    /// <param name="isChecked"></param>
    /// <returns></returns>
    public static IEnumerable<Member> FindIsChecked(ObservableCollection<Member> items, bool isChecked)
    {
        // Same flattening for the checked state.
        lock (__locker)
        {
            var lst = new List<Member>();
            foreach (var item in items)
                lst.AddRange(item.FindIsChecked(isChecked));

            return lst;
        }
    }

    /// <summary>
    /// Same flattening for an exact, case-sensitive code match.
    /// </summary>
    public static IEnumerable<Member> FindCode(ObservableCollection<Member> items, string code)
    {
        lock (__locker)
        {
            var lst = new List<Member>();
            foreach (var item in items)
                lst.AddRange(item.FindCode(code));

            return lst;
        }
    }

    /// <summary>
    /// Pre-order search over the whole forest. Unlike the instance searches, it skips a node whose
    /// Children is null, so disposed nodes do not stop it.
    /// </summary>
    public static IEnumerable<Member> Find(ObservableCollection<Member> items, Func<Member, bool> check)
    {
        lock (__locker)
        {
            var lst = new List<Member>();

            foreach (var item in items)
            {
                if (check(item)) lst.Add(item);
                if (item.Children != null && item.Children.Count > 0)
                    lst.AddRange(Find(item.Children, check));
            }

            return lst;
        }
    }

    /// <summary>
    /// Runs the action in pre-order on every node; the instance Execute ignores a null action.
    /// </summary>
    public static void Execute(ObservableCollection<Member> items, Action<Member> action)
    {
        lock (__locker)
        {
            foreach (var item in items)
                item.Execute(action);
        }
    }

    /// <summary>
    /// Вернуть родителя элемента с id, вызывается обычно для корня дерева.
    /// Если возвращает нулл, значит, этот id - в корне дерева
    /// </summary>
    /// <param name="items"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    public static Member GetParent(ObservableCollection<Member> items, Guid id)
    {
        // Returns null both when the id belongs to an active top-level node and when it is not
        // found at all, so callers cannot tell these cases apart from the result.
        lock (__locker)
        {
            foreach (var c in items)
            {
                if (new Guid(c.Id) == id && !c.IsRemoved) return null;
                var p = c.GetParent(id);
                if (p != null) return p;
            }
            return null;
        }
    }

    /// <summary>
    /// Code form. Here a top-level node matches whether or not it is retired, and the search below
    /// includes retired children too.
    /// </summary>
    public static Member GetParent(ObservableCollection<Member> items, string code)
    {
        lock (__locker)
        {
            foreach (var c in items)
            {
                if (c.Code == code) return null;
                var p = c.GetParentByCode(code);
                if (p != null) return p;
            }
            return null;
        }
    }

    /// <summary>
    /// Раскрыть всё
    /// </summary>
    /// <param name="items"></param>
    public static void ExpandAll(ObservableCollection<Member> items)
    {
        lock (__locker)
        {
            // Every top-level member with children is expanded, down to its last level.
            foreach (var item in items)
                if (item.Children.Count > 0) item.ExpandAll();
        }
    }

    /// <summary>
    /// Same pre-order walk as Execute, but with no null check on the action, and it needs every
    /// Children collection to be non-null.
    /// </summary>
    public static void UpdateCollectionItems(ObservableCollection<Member> items, Action<Member> execAction)
    {
        lock (__locker)
        {
            foreach (var item in items)
            {
                execAction.Invoke(item);
                UpdateCollectionItems(item.Children, execAction);
            }
        }
    }

    /// <summary>
    /// Формирование файла распределения для нижележащего уровня дерева
    /// из текущего узла. Транзитные узлы заменяются их первыми нетранзитными
    /// нижележащими узлами.
    /// </summary>
    public static void CreateDistributionFile(ObservableCollection<Member> items)
    {
        // Writes the distribution file for the level below: one element for each active
        // non-transit descendant reached through transit nodes, without that descendant's
        // children. Exceptions are shown and logged but not rethrown, so the caller continues
        // either way.
        lock (__locker)
        {
        try
        {
            var selfMemberCode = CurrentUser.Instance.Code;
            var list = Find(items, a => a.Code == selfMemberCode && !a.IsRemoved).ToList();
            // The current unit must appear exactly once among the active nodes.
            if (list.Count != 1) throw new InvalidOperationException(String.Format("Файл {0} не может быть сформирован, не определен текущий пользователь.", ConfigHelper.DistributionFullFileName));
            var member = list[0];

            // The wrapper is named Root; ParseCollection reads it the same way as the Members
            // wrapper.
            var rootItem = new XElement("Root");

            // транзитные узлы заменяются нетранзитными вложенными
            // удаленные элементы исключаем
            foreach (var item in GetNotTransitChildren(member).Where(a => !a.IsRemoved).ToList())
            {
                if (item.IsRemoved) continue;  // для загружаемого файла такой элемент не нужен

                var o = item.ToXElement(false);  // для загружаемого файла дочерние элементы не нужны
                rootItem.Add(o);
            }

            // если файл был, то удаляем его
            if (File.Exists(ConfigHelper.DistributionFullFileName))
                File.Delete(ConfigHelper.DistributionFullFileName);

            Converter.Utils.WriteFile(ConfigHelper.DistributionFullFileName, rootItem.ToString());

            // After the file is written, the configuration's member collection and folders are
            // initialised again.
            ConfigHelper.InitMemberCollection();
            ConfigHelper.InitFolders();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Error);
            Logger.Instance.Save(ex);
        }
        }
    }
    
    /// <summary>
    /// Example: U with children [T (transit) → [A, T2 (transit) → [B]], C] gives [A, B, C]. The
    /// order follows the Children collection, not the sorted view. Retired nodes are returned too,
    /// and callers filter them out. A transit branch with no non-transit node below it adds
    /// nothing.
    /// </summary>
    public static IEnumerable<Member> GetNotTransitChildren(Member member)
    {
        lock (__locker)
        {
        var all = new List<Member>();

        foreach (var item in member.Children)
        {
            // не добавляем транзитные.
            // найти, возможно для него есть нетранзитные вложенные ветви.
            if (item.IsTransit)
            {
                var next = GetNotTransitChildren(item);
                // добавляем все элементы из next в список
                foreach (var i in next)
                    all.Add(i);
            }
            else
            {
                // добавляем нетранзитные
                all.Add(item);
            }
        }
        return all;
        }
    }

    public static Member GetNotTransitParent(string selfCode)
    {
        lock (__locker)
        {
        // Reloads the working tree from the file on every call, so the returned node is separate
        // from any tree already in memory.
        var tree = LoadCollection();
        var selfMember = Find(tree, a => a.Code == selfCode && !a.IsRemoved).FirstOrDefault();
        if (selfMember == null)
            throw new InvalidOperationException(String.Format("Для текущего пользователя с шифром \"{0}\" в дереве организаций (файл Tree.xml) не найден соотв. элемент.\r\n\r\nОбратитесь к разработчикам.", selfCode));

        var parent = selfMember;
        // Climbs past transit ancestors and returns the first non-transit one. Returns null when
        // the unit is a root or every ancestor is transit.
        while (parent.Parent != null)
        {
            parent = parent.Parent;
            if (!parent.IsTransit)
                return parent;
        }
        return null;
        }
    }

    public static Member ParentHasChild(string codeParent, string codeChild, ObservableCollection<Member> members = null) 
    {
        lock (__locker)
        {
        // Uses the supplied tree when one is given, and otherwise reloads the working tree.
        var tree = members == null ? LoadCollection() : members;

        var parent = Find(tree, a => a.Code == codeParent && !a.IsRemoved).FirstOrDefault();
        if (parent == null)
            throw new InvalidOperationException(String.Format("Для текущего пользователя с шифром \"{0}\" в дереве организаций (файл Tree.xml) не найден соотв. элемент.\r\n\r\nОбратитесь к разработчикам.", CurrentUser.Instance.Code));

        // The candidates are the parent's active non-transit children, as GetNotTransitChildren
        // resolves them. Find also descends into each candidate's own children, so a match can lie
        // below them. Null means codeChild cannot be reached this way.
        var lst = GetNotTransitChildren(parent).Where(a => !a.IsRemoved).ToCollection();
        var child = Find(lst, a => a.Code == codeChild && !a.IsRemoved).FirstOrDefault();
        return child;
        }
    }

    public static void Exec(ObservableCollection<Member> members, Script changeData)
    {
        lock (__locker)
        {
        // Applies a script to an in-memory tree without saving it. Only scripts that target
        // OrganizationTree are accepted.
        if (changeData.TargetType != "OrganizationTree")
            throw new InvalidOperationException(String.Format("Тип изменения данных \"{0}\" для дерева организаций не подерживается.", changeData.TargetType));

        var actions = new Dictionary<Type, Action<ObservableCollection<Member>, OrganizationScriptItem>>();
        actions.Add(typeof(OrganizationAdd), execOrgAdd);
        actions.Add(typeof(OrganizationEdit), execOrgEdit);
        actions.Add(typeof(OrganizationDelete), execOrgDelete);

        foreach (var e in changeData.OrganizationScriptItemList)
        {
            // Dispatch uses the item's exact runtime type; any other type, including a subclass,
            // throws KeyNotFoundException from the dictionary indexer. Items run in script order,
            // so a later item sees the effects of the earlier ones.
            var action = actions[e.GetType()];
            action(members, e);
        }
        }
    }
    

    private static void execOrgAdd(ObservableCollection<Member> members, OrganizationScriptItem e)
    {
        lock (__locker)
        {
        // Adds each listed organization through orgAdd, the same helper that ChangeMembersTree
        // uses.
        var add = e as OrganizationAdd;
        foreach (var org in add.OrganizationList)
            orgAdd(org, members);
        }
    }

    private static void execOrgEdit(ObservableCollection<Member> members, OrganizationScriptItem e)
    {
        lock (__locker)
        {
        var edit = e as OrganizationEdit;
        foreach (var pair in edit.OrganizationPairList)
        {
            // Stricter than orgEdit: a missing or duplicated code throws. Matching includes
            // retired nodes and is case-sensitive. Only Name and AppLevel change; Code stays as it
            // is and the user settings are not touched.
            var lst = FindCode(members, pair.OrganizationFrom.Code).ToList();
            if (lst.Count == 0) throw new InvalidOperationException(String.Format("В дереве организаций не найдена организация с кодом \"{0}\"", pair.OrganizationFrom.Code));
            if (lst.Count > 1) throw new InvalidOperationException(String.Format("В дереве организаций найдено более одной организации с кодом \"{0}\"", pair.OrganizationFrom.Code));
            var m = lst[0];
            m.Name = pair.OrganizationTo.Name;
            // Enum.Parse throws for an unknown level name, after Name has already been changed on
            // this node.
            m.AppLevel = (AppLevelEnum)Enum.Parse(typeof(AppLevelEnum), pair.OrganizationTo.AppLevel);
        }
        }
    }

    private static void execOrgDelete(ObservableCollection<Member> members, OrganizationScriptItem e)
    {
        lock (__locker)
        {
        var delete = e as OrganizationDelete;
        foreach (var org in delete.OrganizationList)
        {
            // GetParent returns null both for a top-level organization and for an unknown code,
            // and both are skipped. A found child is removed outright, not retired, and
            // FirstOrDefault may pick a retired node with the same code.
            var parent = GetParent(members, org.Code);
            if (parent == null) continue;

            var child = parent.Children.FirstOrDefault(a => a.Code == org.Code);
            if (child == null) throw new InvalidOperationException(String.Format("У элемента дерева с кодом \"{0}\" не найден элемент с кодом \"{1}\"", parent.Code, org.Code));
            parent.Children.Remove(child);
        }
        }
    }

    /// <summary>
    /// Builds a node and its subtree from an organization record. Both folders are named after the
    /// code, the level text is parsed with Enum.Parse, and each child gets its Parent from the
    /// Children handler.
    /// </summary>
    public static Member CreateFromOrg(Organization org)
    {
        lock (__locker)
        {
            var m = new Member()
            {
                Id = org.Id.ToString(),
                Name = org.Name,
                Code = org.Code,
                AppLevel = (AppLevelEnum)Enum.Parse(typeof(AppLevelEnum), org.AppLevel)
            };
            m.DownloadFolder = new DownloadFolder() { Name = m.Code };
            m.UploadFolder = new UploadFolder() { Name = m.Code };
            if (org.Children != null)
            {
                foreach (var child in org.Children)
                    m.Children.Add(CreateFromOrg(child));
            }
            return m;
        }
    }

    /// <summary>
    /// Deletes ConfigHelper.TreeFullFileName and then writes it again with the Members XML; between
    /// the delete and the write, no tree file exists.
    /// </summary>
    public static void SaveTreeItemsToFile(ObservableCollection<Member> treeItems)
    {
        lock (__locker)
        {
            if (File.Exists(ConfigHelper.TreeFullFileName)) File.Delete(ConfigHelper.TreeFullFileName);
            var e = ToXElement(treeItems);
            Converter.Utils.WriteFile(ConfigHelper.TreeFullFileName, e.ToString());
        }
    }

    /// <summary>
    /// Same as the overload above, for an explicit path.
    /// </summary>
    public static void SaveTreeItemsToFile(ObservableCollection<Member> treeItems, string fileName)
    {
        lock (__locker)
        {
            if (File.Exists(fileName)) File.Delete(fileName);
            var e = ToXElement(treeItems);
            Converter.Utils.WriteFile(fileName, e.ToString());
        }
    }

    /// <summary>
    /// Выполнение сценария изменения структуры дерева организаций
    /// с предварительным резервным копированием данных.
    /// </summary>
    public static void ChangeMembersTree(Script script, string scriptFileName, Window owner, bool isShowMessage, bool isExecuteCheck, bool isShutdownAfterChange, bool isThrow)
    {
        // The order of steps matters. The backup comes first, then the optional checks. After
        // that, the script is applied to the reloaded tree and saved, the distribution file is
        // rebuilt, the outgoing folders are cleared and the configuration is reloaded. Finally,
        // the script is passed down, recorded in local storage and archived. Any exception after
        // the backup restores it.
        lock (__locker)
        {
            // Stays null if the backup itself fails; that path returns before anything else runs.
            string backupFileName = null;
            try
            {
                try
                {
                    backupFileName = BackupRestoreHelper.Instance.MakeBackup(null, true);
                    if (isShowMessage) MessageBox.Show(String.Format("Выполнено резервное копирование данных системы в файл \"{0}\".\r\nПри необходимости Вы можете восстановить данные системы из указанного файлы с помощью пункта меню \"Резервные копии\\Восстановить из резервной копии\"", backupFileName), "MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Save(ex);
                    if (isShowMessage) MessageBox.Show(String.Format("Произошла ошибка при выполнении резервного копирования данных: {0}", ex.Message), "MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // When these checks fail, the method returns quietly after the backup has already
                // been taken. Messages appear only when isShowMessage is set and an owner window
                // is given.
                if (isExecuteCheck)
                {
                    // необработанные входящие файлы
                    var notProcessedFiles = Directory.GetFiles(ConfigHelper.IncomingRootFolder, "*", SearchOption.AllDirectories).Where(a => Path.GetExtension(a).ToLower() != ".mdata");
                    // Any incoming file whose extension, compared in lower case, is not .mdata
                    // blocks the change.
                    if (notProcessedFiles.Any())
                    {
                        var fileNames = String.Join("\r\n", notProcessedFiles.Select(a => Path.GetFileName(a)).ToArray());
                        if (isShowMessage && owner != null) MessageBoxWindow.Show(owner, String.Format("В каталоге {0} находятся не обработанные файлы:\r\n{1}\r\nПеред тем, как выполнить сценарий изменения структуры данных дерева, Вы должны обработать указанные файлы.", ConfigHelper.IncomingRootFolder, fileNames), "MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    // неотправленные исходящие файлы
                    var outgoingFiles = Directory.GetFiles(ConfigHelper.OutgoingRootFolder, "*", SearchOption.AllDirectories);
                    // Any file at all in the outgoing tree also blocks it, because those folders
                    // are deleted further down.
                    if (outgoingFiles.Any())
                    {
                        var fileNames = String.Join("\r\n", outgoingFiles.ToArray());
                        if (isShowMessage && owner != null) MessageBoxWindow.Show(owner, String.Format("Найдены файлы:\r\n{0}\r\n\r\nЭти файлы должны быть отправлены на соответствующий нижележащий уровню.\r\nЕсли Вы уверены, что эти файлы отправлены, то удалите их.\r\nЕсли эти файлы не отправлены, то отправьте их и удалите.\r\nПосле еще раз выполните обработку файла \"изменения данных\"", fileNames), "MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                }

                // Handlers are keyed by exact item type. An unknown type throws
                // KeyNotFoundException, which the general catch turns into a restore.
                var actions = new Dictionary<Type, Action<OrganizationScriptItem, ObservableCollection<Member>>>();
                actions.Add(typeof(OrganizationAdd), MemberOrgAdd);
                actions.Add(typeof(OrganizationEdit), MemberOrgEdit);
                actions.Add(typeof(OrganizationDelete), MemberOrgDelete);

                if (!File.Exists(ConfigHelper.TreeFullFileName)) throw new InvalidOperationException(String.Format("Файл \"{0}\" хранения организаций не найден", ConfigHelper.TreeFullFileName));

                // The tree is reloaded from the file, so a tree shown on screen is not updated by
                // this method.
                var treeItems = LoadCollection();
                foreach (var item in script.OrganizationScriptItemList)
                {
                    var action = actions[item.GetType()];
                    action(item, treeItems);
                }
                SaveTreeItemsToFile(treeItems);

                // Removed members are skipped, as in every other lookup of the current unit, so a
                // retired copy with the current code does not count. When the current unit is
                // absent, no distribution file is built.
                var currItems = Find(treeItems, a => a.Code == CurrentUser.Instance.Code && !a.IsRemoved).ToList();
                if (currItems.Count > 1) throw new MembersTreeException(String.Format("В структуре дерева организаций найдено организаций:{0} с шифром \"{1}\"", currItems.Count, CurrentUser.Instance.Code));
                if (currItems.Count == 1)
                {
                    // Only the current unit stays checked before the distribution file is written.
                    Execute(treeItems, a => a.IsChecked = false);
                    currItems[0].IsChecked = true;
                    CreateDistributionFile(treeItems);
                }

                // Every subfolder of the outgoing root is deleted together with its contents.
                var outgoingFolders = Directory.GetDirectories(ConfigHelper.OutgoingRootFolder);
                if (outgoingFolders.Any())
                {
                    foreach (var folder in outgoingFolders)
                        Directory.Delete(folder, true);
                }

                ConfigHelper.InitMemberCollection();
                ConfigHelper.InitFolders();

                // сценарий передается на нижележащий уровень
                if (CurrentUser.Instance.AppLevel != AppLevelEnum.Down && CurrentUser.Instance.ChildrenListWithUnderTransit.Any())
                {
                    // For a unit above the lowest level that has children, the script file is
                    // copied once into the down-level outgoing folder. If a copy already exists,
                    // it is kept and no message is shown.
                    var destFileName = Path.Combine(ConfigHelper.OutgoingDownLevelFolder, Path.GetFileName(scriptFileName));
                    if (!File.Exists(destFileName))
                    {
                        File.Copy(scriptFileName, destFileName);
                        if (isShowMessage && owner != null) MessageBoxWindow.Show(owner, String.Format("Файл \"{0}\" сценария изменения данных скопирован в каталог \"{1}\".\r\nДля завершения операции отправьте файл в соответствующие организации.", Path.GetFileName(destFileName), ConfigHelper.OutgoingDownLevelFolder), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, destFileName);
                    }
                }

                // Local storage is initialised on demand before the script is recorded as
                // received.
                if (LocalStorage.Storage.Instance == null) EntryPointHelper.InitLocalStorage();
                LocalStorage.Storage.Instance.Scripts.Receive.Add(script);
                LocalStorage.Storage.Instance.Save();

                // The source script file is moved to the archive only after every earlier step has
                // succeeded.
                ArcHelper.MoveFileToArcFolder(scriptFileName);

                if (isShowMessage) MessageBox.Show("Выполнено изменение данных. Перезапустите программу.", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                if (isShutdownAfterChange)
                {
                    // Shuts down without the exit confirmation.
                    EntryPointHelper.IsIgnoreQuestionOnExit = true;
                    Application.Current.Shutdown();
                }
            }
            catch (MembersTreeException ex)
            {
                Logger.Instance.Save(ex);
                try
                {
                    // Both handlers restore the backup taken at the start, log the error and show
                    // it. They rethrow only when isThrow is set; the rethrown error passes the inner
                    // catch, which is for a failed restore.
                    BackupRestoreHelper.Instance.MakeRestore(backupFileName, false);
                    MessageBox.Show(String.Format("В процессе изменения данных произошла ошибка:\r\n\"{0}\r\n\r\nИзменения данных были отменены.", ex.Message), "MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    if (isThrow) throw ex;
                }
                catch (Exception restoreEx) when (restoreEx != ex)
                {
                    Logger.Instance.Save(restoreEx);
                    MessageBox.Show(String.Format("В процессе восстановления данных с резервной копии произошла ошибка:\r\n\"{0}\"", restoreEx.Message), "MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Error);
                    if (isThrow) throw ex;
                }
            }
            catch (Exception ex)
            {
                // Any other exception is handled the same way, with the stack trace added to the
                // message.
                Logger.Instance.Save(ex);
                try
                {
                    BackupRestoreHelper.Instance.MakeRestore(backupFileName, false);
                    MessageBox.Show(String.Format("В процессе изменения данных произошла ошибка:\r\n\"{0}\r\nStackTrace:{1}\"\r\n\r\nИзменения данных были отменены.", ex.Message, ex.StackTrace), "MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Error);
                    if (isThrow) throw ex;
                }
                catch (Exception restoreEx) when (restoreEx != ex)
                {
                    Logger.Instance.Save(restoreEx);
                    MessageBox.Show(String.Format("В процессе восстановления данных с резервной копии произошла ошибка:\r\n\"{0}\"", restoreEx.Message), "MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Error);
                    if (isThrow) throw ex;
                }
            }
        }
    }

    /// <summary>
    /// Adapter with the argument order that ChangeMembersTree's dispatch table expects.
    /// </summary>
    private static void MemberOrgAdd(OrganizationScriptItem script, ObservableCollection<Member> memberTreeItems)
    {
        lock (__locker)
        {
            var add = script as OrganizationAdd;
            foreach (var org in add.OrganizationList)
                orgAdd(org, memberTreeItems);
        }
    }

    /// <summary>
    /// Adapter that edits each pair through orgEdit.
    /// </summary>
    private static void MemberOrgEdit(OrganizationScriptItem script, ObservableCollection<Member> memberTreeItems)
    {
        lock (__locker)
        {
            var edit = script as OrganizationEdit;
            foreach (var pair in edit.OrganizationPairList)
                orgEdit(pair, memberTreeItems);
        }
    }

    /// <summary>
    /// Adapter that deletes each listed organization through orgDelete.
    /// </summary>
    private static void MemberOrgDelete(OrganizationScriptItem script, ObservableCollection<Member> memberTreeItems)
    {
        lock (__locker)
        {
            var delete = script as OrganizationDelete;
            foreach (var org in delete.OrganizationList)
                orgDelete(org, memberTreeItems);
        }
    }

    /// <summary>
    /// Функция добавления организации в дерево организаций
    /// выполняется из функций MemberOrgAdd и execOrgAdd
    /// </summary>
    private static void orgAdd(Organization org, ObservableCollection<Member> orgTreeItems)
    {
        // There are two cases. With no ParentCode, the organization becomes a new top-level node,
        // but only if neither its Id nor its Code exists anywhere in the tree, retired nodes
        // included. With a ParentCode, it is added under the single node that has that code. The
        // child path does not check for duplicate Ids or codes.
        lock (__locker)
        {
        if (String.IsNullOrEmpty(org.ParentCode))
        {
            // MembersTreeException is the type that ChangeMembersTree catches separately, and it
            // restores the backup there.
            var orgExistingById = Find(orgTreeItems, a => a.Id == org.Id.ToString());
            if (orgExistingById.Any())
                throw new MembersTreeException(String.Format("В дереве организаций уже существует организация с идентификатором: {0}",
                    org.Id));
            var orgExistingByCode = Find(orgTreeItems, a => a.Code == org.Code);
            if (orgExistingByCode.Any())
                throw new MembersTreeException(String.Format("В дереве организаций уже существует организация с кодом: {0}", org.Code));

            var newMember = Member.CreateFromOrg(org);
            orgTreeItems.Add(newMember);
        }
        else
        {
            // The parent lookup is exact and case-sensitive and includes retired nodes. Several
            // matches throw.
            var items = FindCode(orgTreeItems, org.ParentCode).ToList();
            // дочерний добавляем в родительский ТОЛЬКО, если родительский есть
            // если родительского нет, то функция дальше не выполняется и завершается
            if (items.Count == 0) return;
            // если found >1 - ошибка
            if (items.Count > 1)
                throw new MembersTreeException(String.Format("В дереве найдено организаций {0} с шифром \"{1}\"", items.Count, org.ParentCode));

            var item = items.Single();
            item.Children.Add(Member.CreateFromOrg(org));
        }
        }
    }

    /// <summary>
    /// Функция редактирования организации в дереве организаций
    /// выполняется из функции MemberOrgEdit()
    /// </summary>
    private static void orgEdit(OrganizationPair pair, ObservableCollection<Member> orgTreeItems)
    {
        // Unlike execOrgEdit, an unknown code is skipped silently. AppLevel is parsed first, so an
        // invalid level throws before Code or Name change.
        lock (__locker)
        {
        var orgFrom = pair.OrganizationFrom;
        var orgTo = pair.OrganizationTo;
            
        var item = FindCode(orgTreeItems, orgFrom.Code);
        var length = item.ToList().Count;
        if(length == 0) return;
        if(length > 1) throw new MembersTreeException(String.Format("В дереве организаций с кодом \"{0}\" найдено организаций:{1}", orgFrom.Code, length));
        var foundedItem = item.Single();
        foundedItem.AppLevel = (AppLevelEnum)Enum.Parse(typeof(AppLevelEnum), orgTo.AppLevel);
        foundedItem.Code = orgTo.Code;
        foundedItem.Name = orgTo.Name;

        // If the edited organization is the current unit or its upper-level unit, matched by code
        // or Id, those settings are rewritten with the new data and the next start switches to
        // setup mode.
        var needChangeState = false;

        // ревизия UpLevelUser
        if (isEqualUpLevelUser(orgFrom))
        {
            needChangeState = true;
            changeUpLevelUser(orgTo);
        }

        // ревизия CurrentUser
        if (isEqualCurrUser(orgFrom))
        {
            needChangeState = true;
            changeCurrentUser(orgTo);
        }

        if (needChangeState)
        {
            Settings.Instance.OnAppStart.Action = StartAppActionEnum.Setup;
            Settings.Instance.Save();
        }
        }
    }

    /// <summary>
    /// Функция удаления организации из дерева организаций.
    /// выполняется из функции MemberOrgDelete()
    /// </summary>
    private static void orgDelete(Organization org, ObservableCollection<Member> memberTreeItems)
    {
        // The organization is removed outright, not retired. A top-level node is removed from the
        // collection itself; a nested node is removed from its parent, which is found by code.
        lock (__locker)
        {
        var foundedItems = FindCode(memberTreeItems, org.Code);
        var length = foundedItems.ToList().Count;
        if (length == 0) return;
        if (length > 1) throw new MembersTreeException(String.Format("В дереве организаций с кодом \"{0}\" найдено организаций:{1}", org.Code, length));

        var needChangeState = false;
        
        Member memberToRemove = foundedItems.Single();
        // Single finds the one node, because the count above is exactly one across the whole tree.
        if (memberTreeItems.Any(a => a.Code == memberToRemove.Code))
        {
            var member = memberTreeItems.Single(a => a.Code == memberToRemove.Code);
            memberTreeItems.Remove(member);
        }
        else
        {
            Member parent = GetParent(memberTreeItems, org.Code);
            if (parent != null) parent.Children.Remove(memberToRemove);
        }

        // When the deleted organization is the current or upper-level unit, those settings are
        // overwritten with the deleted organization's own data from the script, and the next start
        // switches to setup mode.
        if (isEqualUpLevelUser(org))
        {
            needChangeState = true;
            changeUpLevelUser(org);
        }

        if (isEqualCurrUser(org))
        {
            needChangeState = true;
            changeCurrentUser(org);
        }

        if (needChangeState)
        {
            Settings.Instance.OnAppStart.Action = StartAppActionEnum.Setup;
            Settings.Instance.Save();
        }
        }
    }
    
    #endregion
    #region private

    /// <summary>
    /// Matches by code or by organization Id, so a unit whose code has changed still matches
    /// through its Id.
    /// </summary>
    private static bool isEqualCurrUser(Organization org)
    {
        lock (__locker)
        {
        return CurrentUser.Instance.Code == org.Code || CurrentUser.Instance.IdOrganization == org.Id;
        }
    }

    /// <summary>
    /// Same test against the upper-level unit.
    /// </summary>
    private static bool isEqualUpLevelUser(Organization org)
    {
        lock (__locker)
        {
        return UpLevelUser.Instance.Code == org.Code || UpLevelUser.Instance.IdOrganization == org.Id;
        }
    }
    
    /// <summary>
    /// Overwrites every field of the current user from the organization record and saves it.
    /// AppLevel is parsed first, so an invalid level changes nothing.
    /// </summary>
    private static void changeCurrentUser(Organization org)
    {
        lock (__locker)
        {
        CurrentUser.Instance.AppLevel = (AppLevelEnum)Enum.Parse(typeof(AppLevelEnum), org.AppLevel);
        CurrentUser.Instance.Code = org.Code;
        CurrentUser.Instance.IdOrganization = org.Id;
        CurrentUser.Instance.OrganizationName = org.Name;
        CurrentUser.Instance.Save();
        }
    }

    /// <summary>
    /// Same as changeCurrentUser, for the upper-level unit.
    /// </summary>
    private static void changeUpLevelUser(Organization org)
    {
        lock (__locker)
        {
        UpLevelUser.Instance.AppLevel = (AppLevelEnum)Enum.Parse(typeof(AppLevelEnum), org.AppLevel);
        UpLevelUser.Instance.Code = org.Code;
        UpLevelUser.Instance.IdOrganization = org.Id;
        UpLevelUser.Instance.OrganizationName = org.Name;
        UpLevelUser.Instance.Save();
        }
    }
    #endregion
}

#region MemberComparer
/// <summary>
/// Equality over the identity, structure and retirement fields plus the child count. The children's
/// contents are not compared, so IsMemberDifferentRecursive recurses separately.
/// </summary>
public class MemberComparer : IEqualityComparer<Member> 
{ 
    public bool Equals(Member x, Member y) 
    {
        // Example: two members that are equal except for IsTransit get the same hash, but Equals
        // returns false, so Except keeps both.
        var b = x.Id != y.Id || x.Code != y.Code || x.Name != y.Name || x.Children.Count != y.Children.Count ||
            x.IsTransit != y.IsTransit ||
            x.NodeEditorCode != y.NodeEditorCode||
            x.SubtreeEditorCode != y.SubtreeEditorCode||
            x.AppLevel != y.AppLevel ||
            x.IsRemoved != y.IsRemoved ||
            x.RetroDate != y.RetroDate;
        return !b;
    }

    public int GetHashCode(Member z) 
    {
        // Hash over Name, Code, Id and AppLevel, all of which Equals also compares, so equal
        // members always get equal hashes. Name, Code and Id must be non-null.
        return z.Name.GetHashCode() ^ z.Code.GetHashCode() ^ z.Id.GetHashCode() ^ z.AppLevel.GetHashCode();
    } 
}
#endregion
}
