// Stand-in for the UIWidgets asset's list views: an item list with a selected index and an OnSelect event.
// ListViewCustomHeight makes one item component per data item (a copy of DefaultItem, a child of the list)
// and fills it through SetData. Nothing is laid out or drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UIWidgets
{
    public interface IItemHeight { float Height { get; set; } }
    public interface IListViewItemHeight { float Height { get; } }

    public class ListViewItem : MonoBehaviour { public int Index = -1; }

    public class ListViewEvent : UnityEvent<int, ListViewItem> { }

    /// <summary>
    /// A plain list here, with no change event: unlike UIWidgets, editing a DataSource in place
    /// does not rebuild a list view's items, and only assigning DataSource does.
    /// </summary>
    public class ObservableList<T> : List<T>
    {
        public ObservableList() { }
        public ObservableList(IEnumerable<T> items) : base(items) { }
    }

    public class ListViewBase : MonoBehaviour
    {
        public ListViewEvent OnSelect = new ListViewEvent();
        public int SelectedIndex = -1;
        /// <summary>
        /// ListView and ListViewIcons keep this, so OnSelect gets a null item from them, where
        /// UIWidgets passes the selected item's component.
        /// </summary>
        protected virtual ListViewItem ItemAt(int index) { return null; }
        protected virtual int ItemCount { get { return 0; } }
        public void Select(int index)
        {
            if (index < 0 || index >= ItemCount) return;
            SelectedIndex = index;
            OnSelect.Invoke(index, ItemAt(index));
        }
    }

    public class ListView : ListViewBase
    {
        public ObservableList<string> DataSource = new ObservableList<string>();
        protected override int ItemCount { get { return DataSource.Count; } }
        public void Clear() { DataSource.Clear(); SelectedIndex = -1; }
        public int Add(string item) { DataSource.Add(item); return DataSource.Count - 1; }
    }

    public class ListViewIconsItemDescription
    {
        public Sprite Icon;
        public string Name;
        public string LocalizedName;
        public int Value;
    }

    public class ListViewIcons : ListViewBase
    {
        public ObservableList<ListViewIconsItemDescription> DataSource = new ObservableList<ListViewIconsItemDescription>();
        protected override int ItemCount { get { return DataSource.Count; } }
        public void Clear() { DataSource.Clear(); SelectedIndex = -1; }
        public int Add(ListViewIconsItemDescription item) { DataSource.Add(item); return DataSource.Count - 1; }
    }

    public class ListViewCustomHeight<TComponent, TItem> : ListViewBase where TComponent : ListViewItem
    {
        public TComponent DefaultItem;
        ObservableList<TItem> data = new ObservableList<TItem>();
        readonly List<TComponent> components = new List<TComponent>();

        public ObservableList<TItem> DataSource
        {
            get { return data; }
            set { data = value ?? new ObservableList<TItem>(); SelectedIndex = -1; Refresh(); }
        }
        public TItem SelectedItem { get { return SelectedIndex >= 0 && SelectedIndex < data.Count ? data[SelectedIndex] : default(TItem); } }
        protected override int ItemCount { get { return data.Count; } }
        protected override ListViewItem ItemAt(int index) { return index < components.Count ? components[index] : null; }

        void Refresh()
        {
            foreach (var c in components) if (c != null) Destroy(c.gameObject);
            components.Clear();
            if (DefaultItem == null) return;
            for (int i = 0; i < data.Count; i++)
            {
                var c = Instantiate(DefaultItem, transform);
                c.gameObject.SetActive(true);
                c.Index = i;
                components.Add(c);
                SetData(c, data[i]);
            }
        }
        protected virtual void SetData(TComponent component, TItem item) { }
    }
}
