/*
 * A dialog that lets the user move strings from mBlacklist into mWhitelist and hands back the
 * mWhitelist contents. Show creates the window, fills mBlacklist through Set, runs it modally,
 * then reads the result with Get whether or not OK was pressed. Only the boolean return tells the
 * caller whether the OK button closed it. Add_Click and Remove_Click move the selected rows
 * between the two lists in opposite directions and keep both sorted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Voicehandler
{
    /// <summary>
    /// Interaction logic for CharacterFilter.xaml
    /// </summary>
    public partial class CharacterFilter : Window
    {
        public CharacterFilter()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true is what makes ShowDialog in Show return true. Closing
            // the window any other way leaves the result false.
            DialogResult = true;
            Close();
        }

        public void Set(string[] aInput)
        {
            // Extended selection lets several rows be selected and moved at once with Shift or
            // Ctrl.
            mBlacklist.SelectionMode = SelectionMode.Extended;
            mWhitelist.SelectionMode = SelectionMode.Extended;
            for (int i = 0; i < aInput.Length; i++)
            {
                mBlacklist.Items.Add(aInput[i]);
            }
            // An empty property name sorts by the items themselves, here the strings, in ascending
            // order.
            mBlacklist.Items.SortDescriptions.Add(new SortDescription("", ListSortDirection.Ascending));
            mWhitelist.Items.SortDescriptions.Add(new SortDescription("", ListSortDirection.Ascending));
        }

        public string[] Get()
        {
            var list = new string[mWhitelist.Items.Count];
            int i = 0;
            // Null rows are skipped without advancing i, so their slots at the end of the array
            // stay null.
            foreach (object row in mWhitelist.Items)
            {
                if (row != null)
                {
                    list[i++] = row.ToString();
                }
            }
            return list;
        }

        static public bool Show(Window owner, string[] aInput, out string[] aOutput)
        {
            var filter = new CharacterFilter();
            filter.Owner = owner;
            filter.Set(aInput);
            bool? okPressed = filter.ShowDialog();
            // The output is filled even after a cancel, so callers learn that the user cancelled
            // only from the return value.
            aOutput = filter.Get();

            return okPressed != null && (bool)okPressed;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            int index = mBlacklist.SelectedIndex;
            // Selected rows are copied first, because removing items while enumerating
            // SelectedItems would change that collection mid-loop.
            var temp = new List<object>();
            foreach (var row in mBlacklist.SelectedItems)
            {
                temp.Add(row);
            }
            foreach (var row in temp)
            {
                mBlacklist.Items.Remove(row);
                mWhitelist.Items.Add(row);
            }
            mBlacklist.Items.SortDescriptions.Add(new SortDescription("", ListSortDirection.Ascending));
            mWhitelist.Items.SortDescriptions.Add(new SortDescription("", ListSortDirection.Ascending));
            // This selects a row near the old position again. An index of -1, meaning nothing was
            // selected, becomes 0.
            mBlacklist.SelectedIndex = Math.Max(0, index);
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            int index = mWhitelist.SelectedIndex;
            var temp = new List<object>();
            foreach (var row in mWhitelist.SelectedItems)
            {
                temp.Add(row);
            }
            foreach (var row in temp)
            {
                mWhitelist.Items.Remove(row);
                mBlacklist.Items.Add(row);
            }
            mBlacklist.Items.SortDescriptions.Add(new SortDescription("", ListSortDirection.Ascending));
            mWhitelist.Items.SortDescriptions.Add(new SortDescription("", ListSortDirection.Ascending));
            mWhitelist.SelectedIndex = Math.Max(0, index);
        }
    }
}
