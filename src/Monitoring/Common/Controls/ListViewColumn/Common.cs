using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System.Windows.Documents;
using Microsoft.Win32;
using Shared.Event;
using Shared.Command;
using Shared.Base;


namespace Monitoring.Common.Controls.ListViewColumn
{
  // Класс для колонки
  public class GridViewColumnHeaderFiltered : GridViewColumnHeader
  {
    private Window _owner;

    #region Filters
    /// <summary>
    /// Окончание редактирования фильтра - выбраны фильтры и нажата кнопка ОК в окне фильтра
    /// </summary>
    public event EventHandler<ColFilterArg> FilterAccepted;
    private void raiseFilterAccepted(IEnumerable<FilterColItem> filterColItems)
    {
      if (FilterAccepted != null)
        FilterAccepted(this, new ColFilterArg { PathFilter = this.PathFilter, FilterColItems = filterColItems });
    }

    /// <summary>
    /// Очистка фильтра
    /// </summary>
    public event EventHandler<TEventArgs<String>> FilterCleared;
    private void raiseFilterCleared()
    {
      if (FilterCleared != null)
        FilterCleared(this, new TEventArgs<String>(this.PathFilter));
    }

    private List<FilterColItem> _checkedList = new List<FilterColItem>();

    public Boolean IsFiltersSelected
    {
      get { return (Boolean)GetValue(IsFiltersSelectedProperty); }
      set { SetValue(IsFiltersSelectedProperty, value); }
    }
    public static readonly DependencyProperty IsFiltersSelectedProperty = DependencyProperty.Register("IsFiltersSelected", typeof(Boolean), typeof(GridViewColumnHeaderFiltered));

    public ListCollectionView ItemsSourceView
    {
      get { return (ListCollectionView)GetValue(ItemsSourceViewProperty); }
      set { SetValue(ItemsSourceViewProperty, value); }
    }
    public static readonly DependencyProperty ItemsSourceViewProperty = DependencyProperty.Register("ItemsSourceView", typeof(ListCollectionView), typeof(GridViewColumnHeaderFiltered));

    public String PathFilter
    {
      get { return (String)GetValue(PathFilterProperty); }
      set { SetValue(PathFilterProperty, value); }
    }
    public static readonly DependencyProperty PathFilterProperty = DependencyProperty.Register("PathFilter", typeof(String), typeof(GridViewColumnHeaderFiltered));

    public String TitleFilterWindow
    {
      get { return (String)GetValue(TitleFilterWindowProperty); }
      set { SetValue(TitleFilterWindowProperty, value); }
    }
    public static readonly DependencyProperty TitleFilterWindowProperty = DependencyProperty.Register("TitleFilterWindow", typeof(String), typeof(GridViewColumnHeaderFiltered));

    /// <summary>
    /// Показ окна фильтра
    /// </summary>
    public DelegateCommand ShowFilterPanelCommand { get; set; }
    private void onShowFilterPanelCommand(Object data)
    {
      IEnumerable<FilterColItem> sortColItems = null;
      // The first open builds items from the current values in the view; later opens hand the
      // window copies of the stored items, so earlier check marks come back and a Cancel leaves
      // the stored list as it was.
      if (!_checkedList.Any())
      {
        // Если список отобранных фильтров пуст, то берем из таблицы уникальные значения, создаем список FilterColItem и отображаем их в окне фильтров
        sortColItems = getUniqValueList().Select(item => new FilterColItem { Data = item, IsChecked = false }).ToList();
      }
      else
      {
        sortColItems = _checkedList.Select(item => item.Clone()).ToList();
      }
      ColumnFilterWindow window = new ColumnFilterWindow();
      // The owner is found on Loaded; if the dialog opens before that, or no Window is found up
      // the visual tree, the owner stays null.
      window.Owner = _owner;            
      ColumnFilterViewModel columnFilterViewModel = new ColumnFilterViewModel(window, sortColItems, this.TitleFilterWindow);
      window.ViewModel = columnFilterViewModel;
      window.ShowDialog();
      if (columnFilterViewModel.Result == MessageBoxResult.Cancel)
        return;
      // Stored items are clones, so edits made in the dialog never touch the list until OK is
      // pressed; after Cancel the previous selection stays as it was.
      _checkedList.Clear();
      foreach (var item in columnFilterViewModel.SortColItemCollection)
        _checkedList.Add(item.Clone());
      // Генерюим событие, что фильтры выбраны
      raiseFilterAccepted(columnFilterViewModel.SortColItemCollection);
      // Меняем статус "Фильтры в выбраны  / Фильтры не выбраны"
      this.ClearFiltersCommand.RaiseCanExecuteChanged();
      // After OK the flag is set to true even when no item is checked; only clearing recomputes it
      // from the list.
      this.setFilterSelectedStatus(true);
    }

    /// <summary>
    /// With no argument the flag is derived from the stored list: true only when at least one item
    /// is checked. After Clear the list is empty, so the flag becomes false.
    /// </summary>
    private void setFilterSelectedStatus(Nullable<Boolean> isFiltersSelected = null)
    {
      // Если передан параметр isFiltersSelected, то устанавливаем IsFiltersSelected в false/true
      if (isFiltersSelected != null)
        this.IsFiltersSelected = (Boolean)isFiltersSelected;
      // Иначе проверяем список всех фильтров, если есть хоть один IsChecked = true, то устнавливаем isFiltersSelected  в true, иначе в false.
      else
        this.IsFiltersSelected = _checkedList.Any(a => a.IsChecked);
    }

    private Boolean canShowFilterPanelCommand(Object data)
    {
      return true;
    }

    /// <summary>
    /// Очистка фильтров
    /// </summary>
    public DelegateCommand ClearFiltersCommand { get; set; }
    private void onClearFiltersCommand(Object data)
    {
      _checkedList.Clear();
      raiseFilterCleared();
      this.setFilterSelectedStatus();
    }

    private Boolean canClearFiltersCommand(Object data)
    {
      return true;
    }

    /// <summary>
    /// Очистка фильтров снаружи
    /// </summary>
    public void ClearFilters()
    {
      if (ClearFiltersCommand.CanExecute(null))
        ClearFiltersCommand.Execute(null);
    }
    #endregion

    public GridViewColumnHeaderFiltered()
    {
      ShowFilterPanelCommand = new DelegateCommand(onShowFilterPanelCommand, canShowFilterPanelCommand);
      ClearFiltersCommand = new DelegateCommand(onClearFiltersCommand, canClearFiltersCommand);
      this.Loaded += new RoutedEventHandler(GridViewColumnHeaderFiltered_Loaded);
      // При запуске задаем статус "Фильтры в выбраны  / Фильтры не выбраны"
      this.setFilterSelectedStatus();
    }

    private void GridViewColumnHeaderFiltered_Loaded(object sender, RoutedEventArgs e)
    {
      _owner = this.findOwnerWindow();
    }

    /// <summary>
    /// Поиск родительского окна
    /// </summary>
    /// <returns></returns>
    private Window findOwnerWindow()
    {
      DependencyObject obj = this;
      while ((obj != null) && !(obj is Window))
      {
        obj = VisualTreeHelper.GetParent(obj);
      }
      return obj as Window;
    }

    /// <summary>
    /// Evaluates the PathFilter binding path on one row by binding a throwaway element's Tag to the
    /// row. A path that does not resolve yields null, and that row is left out of the value list.
    /// </summary>
    private Object getValue(Object item)
    {
      FrameworkElement f = new FrameworkElement();
      Binding b = new Binding(this.PathFilter);
      b.Source = item;
      f.SetBinding(FrameworkElement.TagProperty, b);
      return f.Tag;
    }

    /// <summary>
    /// Получение уникального списка значений из таблицы
    /// </summary>
    /// <returns></returns>
    private IEnumerable<Object> getUniqValueList()
    {
      // Null values are skipped. Duplicates are detected with Equals and GetHashCode, so boxed
      // equal values such as two equal integers count once.
      HashSet<Object> uniqValueList = new HashSet<Object>();
      foreach (Object item in ItemsSourceView)
      {
        Object value = getValue(item);
        if (value != null)
        {
          if (!uniqValueList.Contains(value))
            uniqValueList.Add(value);
        }
      }
      // The order follows the hash set and is not sorted.
      return uniqValueList.ToList();
    }
  }

  public class FilterColItem : BasePropertyChanged
  {
    public Boolean IsChecked
    {
      get { return _isChecked; }
      set
      {
        _isChecked = value;
        RaisePropertyChanged("IsChecked");
      }
    }
    private Boolean _isChecked;
    
    public Object Data
    {
      get { return _data; }
      set
      {
        _data = value;
        RaisePropertyChanged("Data");
      }
    }
    private Object _data = null;

    public Boolean IsSelected
    {
      get { return _isSelected; }
      set
      {
        _isSelected = value;
        RaisePropertyChanged("IsSelected");
      }
    }
    private Boolean _isSelected = false;

    /// <summary>
    /// Data is shared rather than duplicated; only the two flags are independent copies.
    /// </summary>
    public FilterColItem Clone()
    {
      return new FilterColItem { IsChecked = this.IsChecked, IsSelected = this.IsSelected, Data = this.Data };
    }
  }
}
