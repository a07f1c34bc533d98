/*
 * Backs the column filter window. The column's values sit in an observable collection, shown
 * through its default ListCollectionView and sorted by one property at a time. The header check is
 * written to the highlighted values, or to all values when none are highlighted, and is read back
 * from them when the highlight changes. A text search highlights the matching values and steps
 * through them with wrap-around. Several setters and commands use the owner window's named
 * controls, so the owner must be non-null and have its controls created.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Data;
using Shared.Command;
using Shared.Base;

namespace Monitoring.Common.Controls.ListViewColumn
{
	/// <summary>
	/// Description of ColumnFilterViewModel.
	/// </summary>
	public class ColumnFilterViewModel : BasePropertyChanged
	{
		private ColumnFilterWindow _owner;
		
		/// <summary>
		/// Swaps which close button answers Escape (IsCancel): the search panel's button while the
		/// panel is shown, and the window's button otherwise. Hiding also empties SearchValue,
		/// which does not run search(), so the last matches stay highlighted.
		/// </summary>
		public bool IsSearchWindowVisible
		{
			get { return _isSearchWindowVisible; }
			set
			{
				_isSearchWindowVisible = value;
				RaisePropertyChanged("IsSearchWindowVisible");
				if (IsSearchWindowVisible)
				{
					_owner.btnCloseSearchWindow.IsCancel = true;
					_owner.btnCloseWindow.IsCancel = false;
				}
				else
				{
					_owner.btnCloseSearchWindow.IsCancel = false;
					_owner.btnCloseWindow.IsCancel = true;
					SearchValue = "";
				}
			}
		}
		bool _isSearchWindowVisible = false;
		
		public ObservableCollection<FilterColItem> SortColItemCollection
		{
			get { return _sortColItemCollection; }
			set
			{
				_sortColItemCollection = value;
				RaisePropertyChanged("SortColItemCollection");
			}
		}
		ObservableCollection<FilterColItem> _sortColItemCollection;
		
		public ListCollectionView SortColItemCollectionView
		{
			get { return _sortColItemCollectionView; }
			set
			{
				_sortColItemCollectionView = value;
				RaisePropertyChanged("SortColItemCollectionView");
			}
		}
		ListCollectionView _sortColItemCollectionView;
		
		/// <summary>
		/// Setting this pushes the value into the items through checkSelectedItem.
		/// ActualColCheckedStatus writes the backing field instead, so reading the items back does
		/// not overwrite them.
		/// </summary>
		public bool IsColChecked
		{
			get { return _isColChecked; }
			set
			{
				_isColChecked = value;
				RaisePropertyChanged("IsColChecked");
				checkSelectedItem(IsColChecked);
			}
		}
		bool _isColChecked;
		
		public string Title
		{
			get { return _title; }
			set
			{
				_title = value;
				RaisePropertyChanged("Title");
			}
		}
		string _title;
		
		/// <summary>
		/// Every non-empty value reruns search(); an empty or null value leaves the earlier results
		/// and highlights as they are.
		/// </summary>
		public string SearchValue
		{
			get { return _searchValue; }
			set
			{
				_searchValue = value;
				RaisePropertyChanged("SearchValue");
				if (!string.IsNullOrEmpty(SearchValue))
					search();
			}
		}
		string _searchValue;
		
		/// <summary>
		/// The navigation commands depend on this collection, so their CanExecute is refreshed
		/// here. search() usually clears and refills the existing instance, which bypasses this
		/// setter.
		/// </summary>
		public ObservableCollection<FilterColItem> SearchResultCollection
		{
			get { return _searchResultCollection; }
			set
			{
				_searchResultCollection = value;
				RaisePropertyChanged("SearchResultCollection");
				NextSearchItemCommand.RaiseCanExecuteChanged();
				PrevSearchItemCommand.RaiseCanExecuteChanged();
			}
		}
		ObservableCollection<FilterColItem> _searchResultCollection;
		
		/// <summary>
		/// Also notifies SearchNavigationInfo, which is derived from this item. The scroll is
		/// queued on the window's dispatcher, so it runs after the setter returns.
		/// </summary>
		public FilterColItem SelectedSearchItem
		{
			get { return _selectedSearchItem; }
			set
			{
				_selectedSearchItem = value;
				RaisePropertyChanged("SelectedSearchItem", "SearchNavigationInfo");
				NextSearchItemCommand.RaiseCanExecuteChanged();
				PrevSearchItemCommand.RaiseCanExecuteChanged();
				if (SelectedSearchItem == null)
					return;
				_owner.Dispatcher.BeginInvoke(new Action(()=>
				                                         	{
				                                         		_owner.lwvFilterItems.ScrollIntoView(SelectedSearchItem);
				                                         	}));
			}
		}
		FilterColItem _selectedSearchItem;
		
		/// <summary>
		/// Gives the one-based position of the current match and the match count; the third of five
		/// matches gives "3 из 5". With no results or no current match it gives "0 из 0".
		/// </summary>
		public string SearchNavigationInfo
		{
			get
			{
				if (SearchResultCollection == null || (SearchResultCollection != null && !SearchResultCollection.Any())
				    || SelectedSearchItem == null)
					return "0 из 0";
				return string.Format("{0} из {1}",
				                     SearchResultCollection.IndexOf(SelectedSearchItem) + 1,
				                     SearchResultCollection.Count);
			}
		}
		
		/// <summary>
		/// The constructor sets this to Cancel, so closing the window any way other than OkCommand
		/// reports Cancel.
		/// </summary>
		public MessageBoxResult Result { get; private set; }
		public DelegateCommand OkCommand { get; set; }
		void onOkCommand(object data)
		{
			Result = MessageBoxResult.OK;
			_owner.Close();
		}
		bool canOkCommand(object data)
		{
			return true;
		}

		public DelegateCommand CancelCommand { get; set; }
		void onCancelCommand(object data)
		{
			Result = MessageBoxResult.Cancel;
			_owner.Close();
		}
		
		bool canCancelCommand(object data)
		{
			return true;
		}
		
		public DelegateCommand ShowSearchWindowCommand { get; set; }
		void onShowSearchWindowCommand(object data)
		{
			IsSearchWindowVisible = true;
			_owner.Dispatcher.BeginInvoke(new Action(()=>
			                                         	{
			                                         		_owner.tbSearchValue.Focus();
			                                         	}));
		}
		bool canShowSearchWindowCommand(object data)
		{
			return true;
		}
		
		public DelegateCommand HideSearchWindowCommand { get; set; }
		void onHideSearchWindowCommand(object data)
		{
			IsSearchWindowVisible = false;
		}
		bool canHideSearchWindowCommand(object data)
		{
			return true;
		}
		
		public DelegateCommand PrevSearchItemCommand { get; set; }
		/// <summary>
		/// Moves to the previous match and wraps from the first to the last: with three matches and
		/// index 0 current, the item at index 2 becomes current.
		/// </summary>
		void onPrevSearchItemCommand(object data)
		{
			if (SelectedSearchItem == null || (SearchResultCollection == null || SearchResultCollection != null && !SearchResultCollection.Any()))
				return;
			var index = SearchResultCollection.IndexOf(SelectedSearchItem);
			if (index > 0)
			{
				index -= 1;
				SelectedSearchItem = SearchResultCollection[index];
			}
			else
			{
				SelectedSearchItem = SearchResultCollection[SearchResultCollection.Count - 1];
			}
		}
		bool canPrevSearchItemCommand(object data)
		{
			if (SelectedSearchItem == null || (SearchResultCollection == null || SearchResultCollection != null && !SearchResultCollection.Any()))
				return false;
			return true;
		}
		
		public DelegateCommand NextSearchItemCommand { get; set; }
		/// <summary>
		/// Moves to the next match and wraps from the last to the first: with three matches and
		/// index 2 current, index 0 becomes current.
		/// </summary>
		void onNextSearchItemCommand(object data)
		{
			if (SelectedSearchItem == null || (SearchResultCollection == null || SearchResultCollection != null && !SearchResultCollection.Any()))
				return;
			var index = SearchResultCollection.IndexOf(SelectedSearchItem);
			if (index < SearchResultCollection.Count - 1)
			{
				index += 1;
				SelectedSearchItem = SearchResultCollection[index];
			}
			else
			{
				SelectedSearchItem = SearchResultCollection[0];
			}
		}
		bool canNextSearchItemCommand(object data)
		{
			if (SelectedSearchItem == null || (SearchResultCollection == null || SearchResultCollection != null && !SearchResultCollection.Any()))
				return false;
			return true;
		}
		
		/// <summary>
		/// Enumerates uniqValueList once into a new collection, so the list's membership is fixed
		/// here.
		/// </summary>
		public ColumnFilterViewModel(ColumnFilterWindow owner, IEnumerable<FilterColItem> uniqValueList, string title)
		{
			_owner = owner;
			Result = MessageBoxResult.Cancel;
			Title = title;
			
			SortColItemCollection = new ObservableCollection<FilterColItem>();
			foreach (var item in uniqValueList)
				SortColItemCollection.Add(item);
			SortColItemCollectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(SortColItemCollection);
			
			OkCommand = new DelegateCommand(onOkCommand, canOkCommand);
			CancelCommand = new DelegateCommand(onCancelCommand, canCancelCommand);
			
			HideSearchWindowCommand = new DelegateCommand(onHideSearchWindowCommand, canHideSearchWindowCommand);
			PrevSearchItemCommand = new DelegateCommand(onPrevSearchItemCommand, canPrevSearchItemCommand);
			NextSearchItemCommand = new DelegateCommand(onNextSearchItemCommand, canNextSearchItemCommand);
			
			ShowSearchWindowCommand = new DelegateCommand(onShowSearchWindowCommand, canShowSearchWindowCommand);
			
			// No sort descriptions exist yet, so this sets Data ascending.
			AddSortDescription("Data");
		}
		
		/// <summary>
		/// Keeps exactly one sort key. Passing the current key flips its direction; a different
		/// key, or a count other than one, replaces the sort with that key ascending. For example,
		/// Data ascending then "Data" gives Data descending, and then "IsChecked" gives IsChecked
		/// ascending.
		/// </summary>
		public void AddSortDescription(string propertyName)
		{
			if (SortColItemCollectionView.SortDescriptions.Count != 1)
			{
				SortColItemCollectionView.SortDescriptions.Clear();
				SortColItemCollectionView.SortDescriptions.Add(new SortDescription(propertyName, ListSortDirection.Ascending));
			}
			else
			{
				var item = SortColItemCollectionView.SortDescriptions[0];
				if (item.PropertyName == propertyName)
				{
					ListSortDirection lsd = (item.Direction == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending);
					SortColItemCollectionView.SortDescriptions.Clear();
					SortColItemCollectionView.SortDescriptions.Add(new SortDescription(propertyName, lsd));
				}
				else
				{
					SortColItemCollectionView.SortDescriptions.Clear();
					SortColItemCollectionView.SortDescriptions.Add(new SortDescription(propertyName, ListSortDirection.Ascending));
				}
			}
		}
		
		/// <summary>
		/// Applies isChecked only to the highlighted items when at least one is highlighted, and
		/// otherwise to every item. After a search the highlighted items are the matches, so the
		/// header check then affects only them.
		/// </summary>
		void checkSelectedItem(bool isChecked)
		{
			var selectedItems = SortColItemCollection.Where(a => a.IsSelected).ToList();
			if (selectedItems.Count != 0)
			{
				foreach (var item in selectedItems)
					item.IsChecked = isChecked;
			}
			else
			{
				foreach (var item in SortColItemCollection)
					item.IsChecked = isChecked;
			}
		}
		
		/// <summary>
		/// Derives the header check from the highlighted items: true when all are checked, false
		/// when any is unchecked. With nothing highlighted the field keeps its value, but the
		/// notice is still raised so the binding rereads it.
		/// </summary>
		public void ActualColCheckedStatus()
		{
			var selectedItems = SortColItemCollection.Where(a => a.IsSelected).ToList();
			if (selectedItems.Any(a => a.IsChecked) && !selectedItems.Any(a => !a.IsChecked))
			{
				_isColChecked = true;
			}
			else if (selectedItems.Any(a => !a.IsChecked) && !selectedItems.Any(a => a.IsChecked))
			{
				_isColChecked = false;
			}
			else if (selectedItems.Any(a=>!a.IsChecked) && selectedItems.Any(a=>a.IsChecked))
			{
				_isColChecked = false;
			}
			RaisePropertyChanged("IsColChecked");
		}
		
		/// <summary>
		/// Clears every highlight and rebuilds the match list, creating the collection through the
		/// setter only the first time. It then highlights the matches and makes the first one
		/// current.
		/// </summary>
		void search()
		{
			foreach (var item in SortColItemCollection)
				item.IsSelected = false;
			if (SearchResultCollection == null)
				SearchResultCollection = new ObservableCollection<FilterColItem>();
			else
				SearchResultCollection.Clear();
			// Case-insensitive substring match on the text of each value, so numbers and dates are
			// searched as they are shown.
			var res = SortColItemCollection.Where(a=>a.Data.ToString().ToLower().Contains(SearchValue.ToLower()));
			foreach (var item in res)
				SearchResultCollection.Add(item);
			foreach (var item in SearchResultCollection)
				item.IsSelected = true;
			
			// Cleared first so that no earlier item stays current when there are no matches.
			SelectedSearchItem = null;
			// With no matches, the setter calls below do not run and the collection was only
			// cleared, so the command states are refreshed here by hand.
			if (!SearchResultCollection.Any())
			{
				NextSearchItemCommand.RaiseCanExecuteChanged();
				PrevSearchItemCommand.RaiseCanExecuteChanged();
				return;
			}
			SelectedSearchItem = SearchResultCollection.FirstOrDefault();
		}
	}
}
