/*
 * Manages the sections of the Subjects tab: each SectionControl sits in its own Auto-height row of
 * mSectionGrid, and every add, remove or move renumbers rows so child index, row and save order
 * agree. LoadSections creates sections with their descriptions, and Load routes each subject
 * element to its section by name, creating any section not yet present. The filter boxes and
 * search box drive UpdateSortBoxes, which gathers options from every section and then has each
 * hide or show its subjects, guarded by mbUpdatingSortBoxes against the change events its own
 * refills raise. A preview focus handler remembers the last section and subject touched, and the
 * add-subject and Make... actions use them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace Voicehandler
{
    /// <summary>
    /// Holds the sections of the Subjects tab, each in its own row of mSectionGrid; child order
    /// is kept equal to row order.
    /// </summary>
    public partial class SubjectCollectionControl : UserControl
    {
        /// <summary>
        /// Set by mSectionGrid_PreviewGotKeyboardFocus; mLastSubject changes only when focus lands
        /// inside a subject, so it can point at a subject outside mLastSection.
        /// </summary>
        SectionControl mLastSection = null;
        SubjectControl mLastSubject = null;
        /// <summary>
        /// True while this class itself changes the filter boxes or search text, so the events
        /// those changes raise return from UpdateSortBoxes at once.
        /// </summary>
        bool mbUpdatingSortBoxes = false;

        public SubjectCollectionControl()
        {
            InitializeComponent();
        }

        public void Clear()
        {
            // Clearing the boxes, the search text and the filter index each fire change events;
            // with the flag set they do nothing, so no filtering runs over the emptied grid.
            mbUpdatingSortBoxes = true;
            mSectionGrid.Children.Clear();
            mSectionGrid.RowDefinitions.Clear();
            mLastSection = null;
            mLastSubject = null;
            mSortSection.Items.Clear();
            mSortScene.Items.Clear();
            mSortCharacter.Items.Clear();
            mSortSubject.Items.Clear();
            mTxtSearch.Text = "";
            // The fixed filter box only has its selection reset; its items are kept, unlike the
            // four boxes above.
            mSortFilter.SelectedIndex = 0;
            mbUpdatingSortBoxes = false;
        }

        public int GetSectionCount()
        {
            return mSectionGrid.Children.Count;
        }

        SectionControl GetSection(string asName)
        {
            // Linear scan in row order, so with duplicate names the upper section wins; every
            // child is a SectionControl because AddSection is the only place one is created.
            foreach (SectionControl section in mSectionGrid.Children)
                if (section.SectionName == asName)
                    return section;
            return null;
        }

        /// <summary>
        /// Appends without refreshing section lists or button bars; callers that need those call
        /// UpdateSectionLists and SyncRows.
        /// </summary>
        SectionControl AddSection(string asName)
        {
            RowDefinition pRow = new RowDefinition();
            pRow.Height = GridLength.Auto;
            mSectionGrid.RowDefinitions.Add(pRow);

            SectionControl section = new SectionControl(asName);
            // The row is the child count before the add, so the section goes at the end: with two
            // sections it lands in row 2 of three rows.
            Grid.SetRow(section, mSectionGrid.Children.Count);
            mSectionGrid.Children.Add(section);
            return section;
        }

        SectionControl FindOrAddSection(string asName)
        {
            SectionControl section = GetSection(asName);
            if (section == null)
                section = AddSection(asName);
            return section;
        }

        public void LoadSections(XmlNode apNode)
        {
            foreach (XmlNode node in apNode.ChildNodes)
            {
                if (node is XmlElement)
                {
                    XmlElement element = node as XmlElement;
                    // A missing Name maps to "Default"; a repeated name reuses the existing
                    // section, so the later element's Desc replaces the earlier.
                    SectionControl section = FindOrAddSection(element.HasAttribute("Name") ? element.GetAttribute("Name") : "Default");
                    section.SectionDesc = element.GetAttribute("Desc");
                }
            }
        }

        /// <summary>
        /// Subjects join sections in document order, so a subject naming a section that does not
        /// exist yet gets a new section at the bottom.
        /// </summary>
        public void Load(XmlNode apNode)
        {
            foreach (XmlNode node in apNode.ChildNodes)
            {
                if (node is XmlElement)
                {
                    XmlElement element = node as XmlElement;
                    // SubjectControl.Save leaves the attribute out for the Default section.
                    FindOrAddSection(element.HasAttribute("Section") ? element.GetAttribute("Section") : "Default").LoadSubject(node);
                }
            }
            // Runs once after all subjects are placed, so each section receives the full list of
            // names, including sections created above.
            UpdateSectionLists();
        }

        public void SaveSections(XmlElement apParent, XmlDocument apDoc)
        {
            // Child order equals row order, so sections are saved in the order shown, and
            // LoadSections recreates them in that order.
            foreach (SectionControl section in mSectionGrid.Children)
            {
                XmlElement lEl = apDoc.CreateElement("Section");
                lEl.SetAttribute("Name", section.SectionName);
                lEl.SetAttribute("Desc", section.SectionDesc);
                apParent.AppendChild(lEl);
            }
        }

        public void Save(XmlElement apParent, XmlDocument apDoc)
        {
            foreach (SectionControl section in mSectionGrid.Children)
                section.Save(apParent, apDoc);
        }

        public int GetSubjectCount()
        {
            int nCount = 0;
            foreach (SectionControl section in mSectionGrid.Children)
                nCount += section.GetSubjectCount();
            return nCount;
        }

        /// <summary>
        /// Treats all subjects as one list in row order. Example: with sections of 3 and 2
        /// subjects, index 4 passes the first (4 &gt;= 3, leaving 1) and returns subject 1 of the
        /// second; an index at or past the total returns null.
        /// </summary>
        public SubjectControl GetSubject(int lIndex)
        {
            foreach (SectionControl section in mSectionGrid.Children)
            {
                int nCount = section.GetSubjectCount();
                if (lIndex < nCount)
                    return section.GetSubject(lIndex);
                lIndex -= nCount;
            }
            return null;
        }

        /// <summary>
        /// Returns the first match in row order, so a name used in two sections finds only the
        /// upper one.
        /// </summary>
        public SubjectControl GetSubject(string asName)
        {
            foreach (SectionControl section in mSectionGrid.Children)
            {
                SubjectControl subject = section.GetSubject(asName);
                if (subject != null)
                    return subject;
            }
            return null;
        }

        public void AskRemoveSection(string asName)
        {
            SectionControl section = GetSection(asName);
            if (section == null)
                return;
            // Nothing is removed unless the user answers Yes.
            if (MessageBox.Show("Are you sure you want to remove the section '" + asName + "' and all its subjects?", "Are you sure?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            mSectionGrid.Children.Remove(section);
            // All rows are Auto height, so dropping the last definition is enough; SyncRows below
            // renumbers the remaining sections to close the gap.
            mSectionGrid.RowDefinitions.RemoveAt(mSectionGrid.RowDefinitions.Count - 1);
            // The remembered references are dropped when they point at the removed section, so
            // later Make... calls do not act on a control no longer in the grid.
            if (mLastSection == section)
            {
                mLastSection = null;
                mLastSubject = null;
            }
            UpdateSectionLists();
            SyncRows();
        }

        public void MoveSectionUp(SectionControl section, bool bTop = false)
        {
            int lRow = Grid.GetRow(section);
            // Row 0 is already the top, so nothing moves; bTop sends the section to row 0 in one
            // step.
            if (lRow == 0)
                return;
            MoveSection(section, bTop ? 0 : lRow - 1);
        }

        public void MoveSectionDown(SectionControl section, bool bBottom = false)
        {
            int lRow = Grid.GetRow(section);
            if (lRow == GetSectionCount() - 1)
                return;
            MoveSection(section, bBottom ? GetSectionCount() - 1 : lRow + 1);
        }

        void MoveSection(SectionControl section, int lDestRow)
        {
            // The destination index applies to the list after removal. Example with four sections:
            // moving row 1 down removes it, leaving three, and inserting at 2 gives the order 0,
            // 2, 1, 3; moving to the bottom inserts at 3, the end.
            mSectionGrid.Children.Remove(section);
            mSectionGrid.Children.Insert(lDestRow, section);
            SyncRows();
            section.BringIntoView();
        }

        /// <summary>
        /// Puts every section in the row of its child index and refreshes the button bars, since
        /// the first and last sections may have changed.
        /// </summary>
        void SyncRows()
        {
            // Grid rows are attached values that do not follow child order, so after any insert or
            // remove every child is given its index again.
            for (int i = 0; i < mSectionGrid.Children.Count; i++)
                Grid.SetRow(mSectionGrid.Children[i], i);
            foreach (SectionControl section in mSectionGrid.Children)
                section.UpdateButtonBar();
        }

        public void MoveSubjectToSection(SubjectControl subject, SectionControl from, string newSectionName)
        {
            // An unknown target name leaves the subject where it is.
            SectionControl target = GetSection(newSectionName);
            if (target == null)
                return;
            from.Remove(subject);
            target.MoveInSubject(subject);
            UpdateSectionLists();
            SyncRows();
        }

        public void UpdateSectionLists()
        {
            // Names are gathered in a first pass because every section needs the complete list;
            // all sections receive the same List instance.
            List<string> sectionList = new List<string>();
            foreach (SectionControl section in mSectionGrid.Children)
                sectionList.Add(section.SectionName);
            foreach (SectionControl section in mSectionGrid.Children)
                section.UpdateSectionList(sectionList);
        }

        public void UpdateComboBoxes(bool abSyncData = false)
        {
            foreach (SectionControl section in mSectionGrid.Children)
                section.UpdateComboBoxes(abSyncData);
        }

        public void ShowAllOptions()
        {
            foreach (SectionControl section in mSectionGrid.Children)
                section.ShowAllOptions();
        }

        public void HideAllOptions()
        {
            foreach (SectionControl section in mSectionGrid.Children)
                section.HideAllOptions();
        }

        public void AutogenerateFileNames()
        {
            foreach (SectionControl section in mSectionGrid.Children)
                section.AutogenerateFileNames();
        }

        /// <summary>
        /// Lower-cased, as Clean Voice Files compares the lower-cased names found on disk.
        /// </summary>
        public HashSet<string> GetFileNames()
        {
            // Names that differ only in case collapse into one entry.
            HashSet<string> fileNames = new HashSet<string>();
            foreach (SectionControl section in mSectionGrid.Children)
                foreach (string sName in section.GetFileNames())
                    fileNames.Add(sName.ToLower());
            return fileNames;
        }

        static string GetFilterText(ComboBox apBox)
        {
            // An item may be a ComboBoxItem, whose text is its Content, or one of the plain
            // strings FillSortBox adds; no selection reads as "" (no filter).
            object item = apBox.SelectedItem is ComboBoxItem ? (apBox.SelectedItem as ComboBoxItem).Content : apBox.SelectedItem;
            return item == null ? "" : item.ToString();
        }

        /// <summary>
        /// Refills a filter box with an empty "no filter" item and the given names, keeping the
        /// current choice.
        /// </summary>
        static void FillSortBox(ComboBox apBox, IEnumerable<string> avNames, string asCurrent)
        {
            // Distinct keeps the first occurrence of each name, in the order the sections reported
            // them.
            List<string> vNames = avNames.Distinct().ToList();
            // A choice no subject offers any more is appended so the filter stays set: with names
            // A, B and current C, the box holds "", A, B, C with C selected.
            if (asCurrent != "" && !vNames.Contains(asCurrent))
                vNames.Add(asCurrent);
            // Clearing the items drops the selection and raises SelectionChanged, which
            // mbUpdatingSortBoxes turns into a no-op.
            apBox.Items.Clear();
            apBox.Items.Add("");
            foreach (string sName in vNames)
                apBox.Items.Add(sName);
            // A current value of "" selects the blank first item.
            apBox.SelectedItem = asCurrent;
        }

        /// <summary>
        /// Refills the filter boxes from the subjects that meet the other filters, then shows only
        /// the subjects that meet them all. "" means no filter.
        /// </summary>
        public void UpdateSortBoxes()
        {
            if (mbUpdatingSortBoxes)
                return;
            mbUpdatingSortBoxes = true;

            // All settings are read before any refill, since refilling clears each box's items and
            // selection.
            string sSection = GetFilterText(mSortSection);
            string sScene = GetFilterText(mSortScene);
            string sCharacter = GetFilterText(mSortCharacter);
            string sSubject = GetFilterText(mSortSubject);
            string sFilter = GetFilterText(mSortFilter);
            string sSearch = mTxtSearch.Text;

            List<Character> vCharacters = new List<Character>();
            List<Scene> vScenes = new List<Scene>();
            List<string> vSubjects = new List<string>();
            List<string> vSections = new List<string>();
            // Options are collected under the scene, character, search and filter settings only,
            // so the section and subject choices do not narrow the lists; vSections takes every
            // section regardless.
            foreach (SectionControl section in mSectionGrid.Children)
            {
                section.UpdateSortBoxes(sScene, sCharacter, sSearch, sFilter, vCharacters, vScenes, vSubjects);
                vSections.Add(section.SectionName);
            }

            FillSortBox(mSortSection, vSections, sSection);
            // Null scenes and characters are dropped before their names are taken.
            FillSortBox(mSortScene, vScenes.Where(x => x != null).Select(x => x.msName), sScene);
            FillSortBox(mSortCharacter, vCharacters.Where(x => x != null).Select(x => x.msName), sCharacter);
            FillSortBox(mSortSubject, vSubjects, sSubject);

            // Each section then shows or hides its subjects against all six settings.
            foreach (SectionControl section in mSectionGrid.Children)
                section.RefreshFiltering(sSection, sScene, sCharacter, sSubject, sSearch, sFilter);

            mbUpdatingSortBoxes = false;
        }

        private void Filter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Raised while the XAML is still loading, before the section grid exists.
            if (mSectionGrid == null)
                return;
            UpdateSortBoxes();
        }

        private void mTxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same load-time guard as Filter_SelectionChanged, for text set while the XAML is
            // loading.
            if (mSectionGrid == null)
                return;
            UpdateSortBoxes();
        }

        /// <summary>
        /// Remembers the last element focused inside a section, for SectionControl.AddSubject and
        /// the Tools menu; focus on the bar or the menu leaves it as it is.
        /// </summary>
        private void mSectionGrid_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // As a preview event on the grid this sees focus move to any element inside it; focus
            // that is not a FrameworkElement inside a SectionControl changes nothing.
            FrameworkElement element = e.NewFocus as FrameworkElement;
            if (element == null)
                return;
            SectionControl section = App.GetFirstParentOfType(element, typeof(SectionControl)) as SectionControl;
            if (section == null)
                return;
            section.OldFocus = element;
            mLastSection = section;
            // Focusing a section's own fields keeps the earlier subject, since mLastSubject
            // updates only inside a subject.
            SubjectControl subject = App.GetFirstParentOfType(element, typeof(SubjectControl)) as SubjectControl;
            if (subject != null)
                mLastSubject = subject;
        }

        /// <summary>
        /// These actions do nothing until focus has entered a subject or section.
        /// </summary>
        public void MakeLastSubjectSingleLineInOrder()
        {
            if (mLastSubject != null)
                mLastSubject.MakeSingleLineInOrder();
        }
        public void MakeLastSubjectSingleRandomLine()
        {
            if (mLastSubject != null)
                mLastSubject.MakeSingleRandomLine();
        }
        public void MakeLastSubjectAudioStatusFinal()
        {
            if (mLastSubject != null)
                mLastSubject.MakeAudioStatusFinal();
        }
        public void MakeLastSubjectTextStatusShippable()
        {
            if (mLastSubject != null)
                mLastSubject.MakeTextStatusShippable();
        }
        public void MakeLastSubjectTextStatusToTranslators()
        {
            if (mLastSubject != null)
                mLastSubject.MakeTextStatusToTranslators();
        }
        public void MakeLastSectionAudioStatusFinal()
        {
            if (mLastSection != null)
                mLastSection.MakeAudioStatusFinal();
        }
        public void MakeLastSectionTextStatusShippable()
        {
            if (mLastSection != null)
                mLastSection.MakeTextStatusShippable();
        }
        public void MakeLastSectionTextStatusToTranslators()
        {
            if (mLastSection != null)
                mLastSection.MakeTextStatusToTranslators();
        }

        private void mBtnAddSubject_Click(object sender, RoutedEventArgs e)
        {
            // Target choice: the remembered section, else the bottom one, else a new "Default"
            // section when the grid is empty.
            SectionControl section = mLastSection;
            if (section == null && GetSectionCount() > 0)
                section = mSectionGrid.Children[GetSectionCount() - 1] as SectionControl;
            if (section == null)
                section = AddSection("Default");
            section.AddSubject(true);
            // A section created here must appear in every name list, and the button bars must
            // match the new first and last rows.
            UpdateSectionLists();
            SyncRows();
        }

        private void mBtnAddSection_Click(object sender, RoutedEventArgs e)
        {
            // N starts one past the count and steps up while taken: with sections Default and
            // Section3, count 2 tries Section3, finds it used, and settles on Section4.
            int lNumber = GetSectionCount() + 1;
            while (GetSection("Section" + lNumber) != null)
                lNumber++;
            SectionControl section = AddSection("Section" + lNumber);
            UpdateSectionLists();
            SyncRows();
            section.EditName();
        }
    }
}
