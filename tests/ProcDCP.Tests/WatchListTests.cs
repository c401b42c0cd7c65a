/*
 * Tests how VariableBindingList passes on changes of its items with the item's index, finds items
 * by name or address, and sorts them by short name with numbers in order of value.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xunit;

namespace ProcDCP.Tests
{
    public class WatchListTests
    {
        /// <summary>
        /// Addresses count up from 0 in argument order, so the third name gets address 2.
        /// </summary>
        static VariableBindingList Watch(params string[] names)
        {
            VariableBindingList list = new VariableBindingList();
            uint address = 0;
            foreach (string name in names)
            {
                list.Add(new Variable(name, "INT", address++));
            }
            return list;
        }

        [Fact]
        public void ReportsChangesWithTheItemsIndex()
        {
            VariableBindingList list = Watch("PROG.A", "PROG.B");
            Variable b = list[1];
            List<int> indexes = new List<int>();
            List<string> properties = new List<string>();
            int valueChanges = 0;
            list.ItemChanged += (s, e) => indexes.Add(e.Index);
            b.PropertyChanged += (s, e) => properties.Add(e.PropertyName);
            b.ValueChanged += (s, e) => valueChanges++;

            b.Value = "5";
            // Assigning the same value again raises nothing. The first assignment raises
            // PropertyChanged for Value and then DisplayValue, and raises ItemChanged once for
            // each, both with index 1.
            b.Value = "5";

            Assert.Equal(1, valueChanges);
            Assert.Equal(new[] { "Value", "DisplayValue" }, properties);
            Assert.Equal(new[] { 1, 1 }, indexes);

            Variable c = new Variable("PROG.C", "INT", 9);
            list[1] = c;
            b.Value = "6";
            c.Value = "7";
            // After c replaces b, four entries are expected in all, each with index 1.
            Assert.Equal(new[] { 1, 1, 1, 1 }, indexes);
        }

        [Fact]
        public void FindsAndSortsNaturally()
        {
            VariableBindingList list = Watch("PROG.Var10", "PROG.Var2", "PROG.Var1");

            Assert.Same(list[1], list.FindByName("var2", true));
            // With false, a name with more qualification and different case still finds
            // PROG.Var10.
            Assert.Same(list[0], list.FindByName("MAIN.prog.var10", false));
            Assert.Null(list.FindByName("Var3", true));
            Assert.Same(list[2], list.FindByAddress(2));

            List<ListChangedType> changes = new List<ListChangedType>();
            list.ListChanged += (s, e) => changes.Add(e.ListChangedType);
            ((IBindingList)list).ApplySort(null, ListSortDirection.Ascending);
            // ApplySort with no property orders by short name, with numbers by value so Var2 comes
            // before Var10, and raises a single Reset.
            Assert.Equal(new[] { ListChangedType.Reset }, changes);
            Assert.Equal(new[] { "Var1", "Var2", "Var10" }, list.Select(v => v.ShortName));
            ((IBindingList)list).ApplySort(null, ListSortDirection.Descending);
            Assert.Equal(new[] { "Var10", "Var2", "Var1" }, list.Select(v => v.ShortName));
        }
    }
}
