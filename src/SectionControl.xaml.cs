/*
 * Hosts one named section as a WPF user control, holding SubjectControl rows in the grid
 * mVoiceGrid and passing save, status, file-name, filter and view calls on to each subject in
 * child order. Adding, copying, removing, moving in and reordering subjects keep grid rows, row
 * definitions and the alternating grey backgrounds in step, with child index expected to equal
 * row. Section-level actions such as delete and move go to the enclosing SubjectCollectionControl,
 * found by walking up the visual parents. Name and description are edited in overlaid text boxes
 * opened by double-click, and the property setters only reach the labels once the control is
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Windows.Threading;

namespace Voicehandler
{
    public partial class SectionControl : UserControl
    {
        /// <summary>
        /// Backing value for SectionName; it can be set before the XAML parts exist, so it holds
        /// the name until the Loaded handler pushes it to the label.
        /// </summary>
        string _SectionName = "";
        public string SectionName
        {
            get
            {
                return _SectionName;
            }
            set
            {
                // Input is trimmed, so "  Intro " is stored and shown as "Intro".
                _SectionName = value.Trim();
                // Before loading, mTitle may not exist yet, so only the field is updated here.
                if (!IsLoaded)
                    return;
                mTitle.Content = _SectionName;
            }
        }

        string _SectionDesc = "";
        public string SectionDesc
        {
            get
            {
                return _SectionDesc;
            }
            set
            {
                // Stored trimmed; an empty result is kept and shown as the double-click
                // placeholder rather than a blank label.
                _SectionDesc = value.Trim();
                if (!IsLoaded)
                    return;
                if (_SectionDesc.Length == 0)
                    mDesc.Content = "<Double-click to set description.>";
                else
                    mDesc.Content = _SectionDesc;
            }
        }

        /// <summary>
        /// Even-numbered rows get this light grey (234, 234, 234) and odd rows no background,
        /// giving the striped look that every reorder recomputes.
        /// </summary>
        SolidColorBrush GreyBrush = new SolidColorBrush(GetGrey(234));

        static Color GetGrey(byte alVal) { return new Color() { A = 0xff, R = alVal, G = alVal, B = alVal }; }

        /// <summary>
        /// AddSubject reads this to pick the subject that a copy is based on and placed after.
        /// </summary>
        public object OldFocus = null;

        public SectionControl(string sName)
        {
            // Set before InitializeComponent, which works because the setter stops at the IsLoaded
            // check and leaves the label to the Loaded handler.
            SectionName = sName;
            InitializeComponent();
        }
        /// <summary>
        /// Counts only SubjectControl children and skips anything else in the grid.
        /// </summary>
        public int GetSubjectCount()
        {
            int nCount = 0;
            foreach (var item in mVoiceGrid.Children)
                if (item is SubjectControl)
                    ++nCount;
            return nCount;
        }
        /// <summary>
        /// Returns the zero-based lIndex-th subject in child order; e.g. with subjects A, B, C and
        /// lIndex 1, A moves the counter to 0 and B matches. An index past the end, or a negative
        /// one, returns the last subject, and null comes back only when there are no subjects.
        /// </summary>
        public SubjectControl GetSubject(int lIndex)
        {
            SubjectControl pVoice = null;
            foreach (var item in mVoiceGrid.Children)
            {
                if (item is SubjectControl)
                {
                    pVoice = item as SubjectControl;
                    if (lIndex-- == 0)
                        break;
                }
            }
            return pVoice;
        }
        /// <summary>
        /// Each subject appends its own events under apParent, in grid child order.
        /// </summary>
        public void SaveEvents(XmlElement apParent, XmlDocument apDoc)
        {
            foreach (var item in mVoiceGrid.Children)
                if (item is SubjectControl)
                    (item as SubjectControl).SaveEvents(apParent, apDoc);
        }
        public void MakeAudioStatusFinal()
        {
            foreach (var item in mVoiceGrid.Children)
                if (item is SubjectControl)
                    (item as SubjectControl).MakeAudioStatusFinal();
        }

        public void MakeTextStatusShippable()
        {
            foreach (var item in mVoiceGrid.Children)
                if (item is SubjectControl)
                    (item as SubjectControl).MakeTextStatusShippable();
        }
        
        public void MakeTextStatusToTranslators()
        {
            foreach (var item in mVoiceGrid.Children)
                if (item is SubjectControl)
                    (item as SubjectControl).MakeTextStatusToTranslators();
        }

        public void Save(XmlElement apParent, XmlDocument apDoc)
        {
            foreach (var item in mVoiceGrid.Children)
                if (item is SubjectControl)
                    (item as SubjectControl).Save(apParent, apDoc);
        }

        /// <summary>
        /// Gathers the file name of every sound on every line of every subject; the HashSet keeps a
        /// name shared by several sounds only once.
        /// </summary>
        public HashSet<string> GetFileNames()
        {
            HashSet<string> voicelist = new HashSet<string>();

            foreach (var item in mVoiceGrid.Children)
            {
                if (item is SubjectControl)
                {
                    SubjectControl pSubj = item as SubjectControl;
                    int lLineCount = pSubj.GetLineNum();
                    for (int n = 0; n < lLineCount; ++n)
                    {
                        VoiceControl pLine = pSubj.GetLine(n);
                        int lSoundCount = pLine.GetSoundNum(false);
                        for (int l = 0; l < lSoundCount; ++l)
                        {
                            voicelist.Add(pLine.GetSound(l).GetFileName());
                        }
                    }
                }
            }
            return voicelist;
        }
        /// <summary>
        /// Walks the same subject, line and sound nesting as GetFileNames and has each sound
        /// rebuild its own file name.
        /// </summary>
        public void AutogenerateFileNames()
        {
            foreach (var item in mVoiceGrid.Children)
            {
                if (item is SubjectControl)
                {
                    SubjectControl pSubj = item as SubjectControl;
                    int lLineCount = pSubj.GetLineNum();
                    for (int n = 0; n < lLineCount; ++n)
                    {
                        VoiceControl pLine = pSubj.GetLine(n);
                        int lSoundCount = pLine.GetSoundNum(false);
                        for (int l = 0; l < lSoundCount; ++l)
                        {
                            pLine.GetSound(l).AutoGenerateFilename();
                        }
                    }
                }
            }
        }

        public void LoadSubject(XmlNode pNode)
        {
            // Loaded subjects are always appended at the end, since abCopy is false.
            SubjectControl pSubj = AddSubject(false);
            pSubj.Load(pNode);
        }
        /// <summary>
        /// Returns the first subject whose name equals asOutput exactly, or null when none does.
        /// </summary>
        public SubjectControl GetSubject(string asOutput)
        {
            foreach (var item in mVoiceGrid.Children)
                if (item is SubjectControl)
                    if ((item as SubjectControl).GetSubjectName() == asOutput)
                        return item as SubjectControl;
            return null;
        }
        /// <summary>
        /// abSyncData is passed unchanged to each subject's UpdateComboBoxes.
        /// </summary>
        public void UpdateComboBoxes(bool abSyncData = false)
        {
            foreach (var item in mVoiceGrid.Children)
                if (item is SubjectControl)
                    (item as SubjectControl).UpdateComboBoxes(abSyncData);
        }
        public void UpdateSectionList(List<string> sectionList)
        {
            foreach (var item in mVoiceGrid.Children)
                if (item is SubjectControl)
                    (item as SubjectControl).UpdateSectionList(sectionList);
        }

        public void ShowAllOptions()
        {
            foreach (var item in mVoiceGrid.Children)
            {
                SubjectControl sc = item as SubjectControl;
                sc.ShowOptions = true;
                sc.UpdateView();
            }
        }
        public void HideAllOptions()
        {
            foreach (var item in mVoiceGrid.Children)
            {
                SubjectControl sc = item as SubjectControl;
                sc.ShowOptions = false;
                sc.UpdateView();
            }
        }
        public void UpdateView()
        {
            foreach (var item in mVoiceGrid.Children)
                if (item is SubjectControl)
                    (item as SubjectControl).UpdateView();
        }

        /// <summary>
        /// Closes the gap left by apRemove: every child below its row moves up one row and
        /// UserControls are restriped by their new row. E.g. removing row 2 of rows 0 to 4 moves
        /// rows 3 and 4 to 2 and 3, then the last row definition is dropped, leaving four.
        /// </summary>
        public void Remove( SubjectControl apRemove)
        {
            int lVal = Grid.GetRow(apRemove);

            foreach (var item in mVoiceGrid.Children)
            {
                int lRow = Grid.GetRow(item as UIElement);
                if (lRow > lVal)
                    Grid.SetRow(item as UIElement, lRow - 1);
                var subjctrl = item as UserControl;
                if (subjctrl != null)
                {
                    lRow = Grid.GetRow(item as UIElement);
                    // Restriping uses the row just set, so the parity matches the child's new
                    // position.
                    subjctrl.Background = lRow % 2 == 0 ? GreyBrush : null;
                }
            }

            mVoiceGrid.Children.Remove(apRemove);

            mVoiceGrid.RowDefinitions.RemoveAt(mVoiceGrid.RowDefinitions.Count - 1);
        }
        /// <summary>
        /// Adds a row definition first, so RowDefinitions.Count - 1 is the row for an appended
        /// subject and copies have room to shift the rows below down.
        /// </summary>
        public SubjectControl AddSubject( bool abCopy)
        {
            RowDefinition pRow = new RowDefinition();
            pRow.Height = GridLength.Auto;
            mVoiceGrid.RowDefinitions.Add(pRow);

            SubjectControl pSubject=null;

            // A subject containing the last focused element is preferred as the copy source.
            if (OldFocus is FrameworkElement)
                pSubject = App.GetFirstParentOfType(OldFocus as FrameworkElement, typeof(SubjectControl)) as SubjectControl;

            // Without a focused subject, the last SubjectControl in the children is used.
            if (pSubject == null)
            {
                //Find the desired subject to copy, return the last one found
                foreach (var item in mVoiceGrid.Children)
                    if (item is SubjectControl)
                        pSubject = item as SubjectControl;
            }

            SubjectControl ctrl = new SubjectControl();
            ctrl.HorizontalAlignment = HorizontalAlignment.Stretch;
            ctrl.VerticalAlignment = VerticalAlignment.Top;
            ctrl.Visibility = Visibility.Visible;

            // Without a source subject or without abCopy, an empty subject is appended instead of
            // a copy.
            if (pSubject != null & abCopy)
            {
                ctrl.Copy(pSubject);

                //Insert the new subject after the pSubject, this is horribly UI thread bound and slow
                int lVal = Grid.GetRow(pSubject);
                foreach (var item in mVoiceGrid.Children)
                {
                    int lRow = Grid.GetRow(item as UIElement);
                    if (lRow > lVal)
                        Grid.SetRow(item as UIElement, lRow + 1);
                    var subjctrl = item as UserControl;
                    if (subjctrl != null)
                    {
                        lRow = Grid.GetRow(item as UIElement);
                        subjctrl.Background = lRow % 2 == 0 ? GreyBrush : null;
                    }
                }

                // The row number is also used as the child index here, which relies on children
                // being kept in row order, as SwapSubjects ensures.
                mVoiceGrid.Children.Insert(lVal + 1, ctrl);
                Grid.SetRow(ctrl, lVal + 1);

                //Color the subject appropriately
                ctrl.Background = (lVal+1) % 2 == 0 ? GreyBrush : null;
            }
            else
            {
                //Create a new subject
                mVoiceGrid.Children.Add(ctrl);
                Grid.SetRow(ctrl, mVoiceGrid.RowDefinitions.Count - 1);
                ctrl.Background = (mVoiceGrid.RowDefinitions.Count - 1) % 2 == 0 ? GreyBrush : null;
            }
            return ctrl;
        }
        /// <summary>
        /// Each list collects values from the subjects that match every criterion except the one
        /// that list selects: characters ignore the character name, scenes ignore the scene name
        /// and subjects ignore the subject name. This lets each box still offer the alternatives to
        /// its current choice.
        /// </summary>
        public void UpdateSortBoxes(string sSceneName, string sCharacterName, string sDialogSearch, string sFilter, List<Character> vCharacters, List<Scene> vScenes, List<string> vSubjects)
        {
            //We don't take into account sort order or section, so always come from All
            foreach (var item in mVoiceGrid.Children)
            {
                if (item is SubjectControl)
                {
                    SubjectControl pCtrl = item as SubjectControl;
                    if (pCtrl.MeetsCriteria(sSceneName, "", "", sDialogSearch, sFilter))
                        pCtrl.AppendCharacters(vCharacters);
                    if (pCtrl.MeetsCriteria("", sCharacterName, "", sDialogSearch, sFilter))
                        pCtrl.AppendScenes(vScenes);
                    if (pCtrl.MeetsCriteria(sSceneName, sCharacterName, "", sDialogSearch, sFilter))
                        pCtrl.AppendSubjects(vSubjects);
                }
            }
        }
        public void UpdateButtonBar()
        {
            // The section's own row in the parent grid is compared with the section count, so with
            // 3 sections, row 0 disables Up and Top, and row 2 disables Down and Bottom.
            int lRow = Grid.GetRow(this);
            int lCount = GetSubjectCollectionControl().GetSectionCount();
            mBtnDown.IsEnabled = mBtnToBottom.IsEnabled = lRow < (lCount - 1);
            mBtnUp.IsEnabled = mBtnToTop.IsEnabled = lRow > 0;

            //Also update those inside
            foreach (var item in mVoiceGrid.Children)
            {
                if (item is SubjectControl)
                    (item as SubjectControl).UpdateButtonBar();
            }
        }
        public void RefreshFiltering(string sSectionName, string sSceneName, string sCharacterName, string sSubjectName, string sDialogSearch, string sFilter)
        {
            // An empty section name matches every section; otherwise only the section with this
            // exact name shows subjects.
            bool isEntireSectionVisible = (sSectionName == "" || sSectionName == SectionName);
            foreach (var item in mVoiceGrid.Children)
            {
                // In a non-matching section each subject is collapsed regardless of the other
                // criteria.
                if (item is SubjectControl)
                    if (!isEntireSectionVisible)
                        (item as UIElement).Visibility = Visibility.Collapsed;
                    else
                        (item as UIElement).Visibility = ( (item as SubjectControl).MeetsCriteria
                            (sSceneName, sCharacterName, sSubjectName, sDialogSearch, sFilter)) ? 
                            Visibility.Visible: Visibility.Collapsed;
            }
            // The indicator shows only when the whole section is filtered out.
            HiddenIndicator.Visibility = isEntireSectionVisible ? Visibility.Collapsed : Visibility.Visible;

            //Update button bar, only the in-bound buttons bounce back
            UpdateButtonBar();
        }

        /// <summary>
        /// Walks up the parents to the first SubjectCollectionControl, which owns the list of
        /// sections.
        /// </summary>
        SubjectCollectionControl GetSubjectCollectionControl()
        {
            return App.GetFirstParentOfType(this, typeof(SubjectCollectionControl)) as SubjectCollectionControl;
        }

        private void mBtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Removal goes through the collection by name rather than acting on this control
            // directly.
            GetSubjectCollectionControl().AskRemoveSection(SectionName);
        }

        private void mTitle_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditName();
        }
        /// <summary>
        /// Shows the title box filled with the current name; focus and select-all happen on the
        /// first tick of a 0.1-second timer, after the dispatcher has had a chance to process the
        /// newly visible box.
        /// </summary>
        public void EditName()
        {
            mTxtTitle.Visibility = Visibility.Visible;
            mTxtTitle.Text = SectionName;

            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Interval = TimeSpan.FromSeconds(0.1);
            dispatcherTimer.Start();
            dispatcherTimer.Tick += new EventHandler((object s, EventArgs args) =>
            {
                // The timer stops on its first tick, so focus is set just once.
                dispatcherTimer.Stop();
                Keyboard.Focus(mTxtTitle);
                mTxtTitle.Focus();
                mTxtTitle.SelectAll();
            });
        }

        private void mTxtTitle_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void mTxtTitle_LostFocus(object sender, RoutedEventArgs e)
        {
            mTxtTitle_Close();
        }
        /// <summary>
        /// Commits the edited name and hides the box; text that trims to empty returns early,
        /// leaving the box open and the name unchanged.
        /// </summary>
        private void mTxtTitle_Close()
        {
            string txt = mTxtTitle.Text.Trim();
            if (txt.Trim().Length == 0)
                return;
            SectionName = txt;
            mTxtTitle.Visibility = Visibility.Hidden;
            // The collection is told after the rename so that section lists reflect the new name.
            GetSubjectCollectionControl().UpdateSectionLists();
        }

        private void mTxtTitle_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape hides the box without changing SectionName.
            if (e.Key == Key.Escape)
            {
                mTxtTitle.Visibility = Visibility.Hidden;
            }
            else
            if (e.Key == Key.Return)
                mTxtTitle_Close();
        }

        private void mBtnDown_Click(object sender, RoutedEventArgs e)
        {
            GetSubjectCollectionControl().MoveSectionDown(this);
        }
        private void mBtnUp_Click(object sender, RoutedEventArgs e)
        {
            GetSubjectCollectionControl().MoveSectionUp(this);
        }

        /// <summary>
        /// Moves a subject up one row, or to row 0 when bTop is set; a subject already in row 0
        /// stays put.
        /// </summary>
        public void MoveSubjectUp(SubjectControl subject, bool bTop = false)
        {
            int lSourceRow = Grid.GetRow(subject);
            if (lSourceRow == 0)
                return;
            int lDestRow = lSourceRow - 1;
            if (bTop)
                lDestRow = 0;
            SwapSubjects(lSourceRow, lDestRow);
        }
        public void MoveSubjectDown(SubjectControl subject, bool bBottom = false)
        {
            int lSourceRow = Grid.GetRow(subject);
            // The last row is taken as Children.Count - 1, so a subject at the bottom stays put.
            if (lSourceRow == mVoiceGrid.Children.Count - 1)
                return;
            int lDestRow = lSourceRow + 1;
            if (bBottom)
                lDestRow = mVoiceGrid.Children.Count-1;
            SwapSubjects(lSourceRow, lDestRow);
        }
        /// <summary>
        /// Despite the name, this moves one subject rather than swapping two; e.g. children A, B, C
        /// with nSource 0 and nDest 2 become B, C, A. nSource is used as a child index, relying on
        /// child index equaling row.
        /// </summary>
        void SwapSubjects(int nSource, int nDest)
        {
            SubjectControl source = mVoiceGrid.Children[nSource] as SubjectControl;

            //Instead of swapping, we are removing and reinserting elements.
            mVoiceGrid.Children.Remove(source);
            mVoiceGrid.Children.Insert(nDest, source);

            //We no longer need to touch the row.  Instead loop through and sync all rows with position
            //that way there's never an issue with whether or not we are dropping the element
            //in the middle of a dragdrop event
            for (int i = 0; i < mVoiceGrid.Children.Count; i++)
            {
                SubjectControl sbj = mVoiceGrid.Children[i] as SubjectControl;
                Grid.SetRow(sbj, i);
                sbj.Background = i % 2 == 0 ? GreyBrush : null;
                sbj.UpdateButtonBar();
            }
            // Scrolls so the moved subject stays in view.
            source.BringIntoView();
        }
        public void MoveSubjectToSection(SubjectControl subject, string newSectionName)
        {
            // The collection carries out the move across sections, given both the subject and this
            // source section.
            GetSubjectCollectionControl().MoveSubjectToSection(subject, this, newSectionName);
        }

        /// <summary>
        /// Appends a subject at the bottom: a new auto-height row definition, the last row index,
        /// and stripe color by that row's parity.
        /// </summary>
        public void MoveInSubject(SubjectControl subject)
        {
            RowDefinition pRow = new RowDefinition();
            pRow.Height = GridLength.Auto;
            mVoiceGrid.RowDefinitions.Add(pRow);
            Grid.SetRow(subject, mVoiceGrid.RowDefinitions.Count - 1);
            subject.Background = (mVoiceGrid.RowDefinitions.Count - 1) % 2 == 0 ? GreyBrush : null;
            mVoiceGrid.Children.Add(subject);
        }

        private void mDesc_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditDesc();
        }
        private void mTxtDesc_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void mTxtDesc_LostFocus(object sender, RoutedEventArgs e)
        {
            mTxtDesc_Close();
        }
        private void mTxtDesc_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                mTxtDesc.Visibility = Visibility.Hidden;
            }
            else
            if (e.Key == Key.Return)
            {
                // Ctrl+Return appends a newline at the end of the text instead of committing,
                // allowing multi-line descriptions.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) | Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    mTxtDesc.AppendText(Environment.NewLine);
                }
                else
                    mTxtDesc_Close();
            }
        }
        /// <summary>
        /// Unlike the title, an empty description is accepted; the setter then shows the
        /// placeholder text.
        /// </summary>
        private void mTxtDesc_Close()
        {
            SectionDesc = mTxtDesc.Text.Trim();
            mTxtDesc.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Same timer-based focus as EditName, but the caret is placed after the existing text
        /// instead of selecting it.
        /// </summary>
        public void EditDesc()
        {
            mTxtDesc.Visibility = Visibility.Visible;
            mTxtDesc.Text = SectionDesc;

            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Interval = TimeSpan.FromSeconds(0.1);
            dispatcherTimer.Start();
            dispatcherTimer.Tick += new EventHandler((object s, EventArgs args) =>
            {
                dispatcherTimer.Stop();
                Keyboard.Focus(mTxtDesc);
                mTxtDesc.Focus();
                // The box was just filled with SectionDesc, so its length puts the caret at the
                // end.
                mTxtDesc.Select(SectionDesc.Length, 0);
            });
        }

        //When we load we might have been set to a new section name, refresh ourselves
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Reassigning the stored values goes through the setters again, now past the IsLoaded
            // check, so the labels finally show them.
            SectionName = _SectionName;
            SectionDesc = _SectionDesc;
        }

        private void mTxtDesc_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void mTxtTitle_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void mBtnToTop_Click(object sender, RoutedEventArgs e)
        {
            // The true flag asks the collection to move this section all the way to the top rather
            // than up one place.
            GetSubjectCollectionControl().MoveSectionUp(this, true);
        }
        private void mBtnToBottom_Click(object sender, RoutedEventArgs e)
        {
            // The true flag moves this section all the way to the bottom rather than down one
            // place.
            GetSubjectCollectionControl().MoveSectionDown(this, true);
        }
    }
}
