using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ProcDCP
{
    // Delegate to handle changes in watch
    public delegate void ItemChangedEventHandler(object sender, ItemChangedEventArgs e);

    // Event data holding the index of the changed item
    public class ItemChangedEventArgs : EventArgs
    {
        private int index;

        public ItemChangedEventArgs(int index)
        {
            this.index = index;
        }

        public int Index
        {
            get { return index; }
        }
    }

    // A BindingList extension that raises ItemChanged (a.k.a. Variable changed).
    // Variable raises its own event PropertyChanged. If some list item PropertyChanged, 
    // VariableBindingList raises event ItemChanged.
    public class VariableBindingList : BindingList<Variable>
    {

        #region Search helper functions ---------------------------------------
        public Variable FindByName(string name, bool isshortname)
        {
            try
            {
                // With isshortname, an item matches on a case-insensitive exact ShortName.
                // Otherwise the first item whose Name is a case-insensitive suffix of name wins,
                // so "Prog.Speed" finds an item named "Speed". Any exception yields null.
                foreach (Variable item in this)
                {
                    if (!isshortname)
                    {
                        if (item.Name == null) continue;
                    }
                    else
                    {
                        if (item.ShortName == null) continue;
                    }

                    if (isshortname) // Short name
                    {
                        if (string.Equals(item.ShortName, name, StringComparison.OrdinalIgnoreCase) == false) continue;

                        return item;
                    }

                    // Long name
                    if (name.EndsWith(item.Name, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        return item;
                    }

                }
            }
            catch
            {
                return null;
            }

            // Not found.
            return null; 
        }

        public Variable FindByAddress(uint address)
        {
            foreach (Variable CPvar in this)
            {
                if (CPvar.Address == address) return CPvar;
            }
            return null;
        }
        #endregion Search helper functions

        // Raised if PropertyChange detected in one of items.
        public event ItemChangedEventHandler ItemChanged;

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            // Don't raise unnecessary ListChanged event.
            if (e.ListChangedType != ListChangedType.ItemChanged)
            {
                base.OnListChanged(e);
            }
        }

        // When adding an item, subscribe to its PropertyChanged event.
        protected override void InsertItem(int index, Variable item)
        {
            item.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
            base.InsertItem(index, item);
        }

        // Raise the ItemChanged event, passing the source row.
        void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Equals is not overridden in Variable, so this is a reference search. It gives -1 if
            // the sender was already removed.
            int indx = this.Items.IndexOf((Variable)sender);
            OnItemChanged(new ItemChangedEventArgs(indx));
        }

        // When removing an item, unsubscribe from its PropertyChanged event.
        protected override void RemoveItem(int index)
        {
            // A new delegate instance unsubscribes correctly because delegate equality compares
            // target and method.
            this.Items[index].PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
            base.RemoveItem(index);
        }

        // When replacing an item, move the subscription from the old item to the new one.
        protected override void SetItem(int index, Variable item)
        {
            this.Items[index].PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
            item.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
            base.SetItem(index, item);
        }

        // When clearing the list, unsubscribe from every item.
        protected override void ClearItems()
        {
            foreach (Variable item in this.Items)
                item.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
            base.ClearItems();
        }

        // Raise the ItemChanged event.
        void OnItemChanged(ItemChangedEventArgs e)
        {
            if (ItemChanged != null)
            {
                ItemChanged(this, e);
            }
        }

        /// <summary>
        /// RemoveSortCore does nothing, so removing the sort keeps the current order.
        /// </summary>
        protected override bool SupportsSortingCore { get { return true; } }

        class VariableComparatorAsc : IComparer<Variable>
        {
            public int Compare(Variable x, Variable y)
            {
                return string.Compare(x.ShortName, y.ShortName, StringComparison.CurrentCultureIgnoreCase);
            }
        }

        class VariableComparatorDesc : IComparer<Variable>
        {
            public int Compare(Variable x, Variable y)
            {
                return -string.Compare(x.ShortName, y.ShortName, StringComparison.CurrentCultureIgnoreCase);
            }
        }

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {

            // prop is ignored, and the list always sorts naturally by ShortName. The inner Items
            // list is refilled without per-item events, then a single notification follows.
            List<Variable> items = new List<Variable>(this.Items);
            if (direction == ListSortDirection.Ascending)
                items.Sort(new NaturalComparer(false));
            else
                items.Sort(new NaturalComparer(true));

            this.Items.Clear();

            foreach (Variable c in items)
                this.Items.Add(c);

            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override void RemoveSortCore()
        {
        }
    }

}
