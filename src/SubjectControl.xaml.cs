/*
 * Edits one voice subject in a WPF user control: a name, a description, a scene, an effect and a
 * grid of VoiceControl line rows, each of which holds sounds. Load fills the controls from a
 * Subject XML element and Save writes them back, while HasChanged compares the name and
 * description with the baselines that Load captured. The filters, list builders and batch setters
 * all walk the VoiceControl children of mLineGrid. Test playback is a chain of DispatcherTimer
 * ticks: each tick resolves one sound file, decodes it through native Ogg Vorbis calls into 16-bit
 * PCM, mixes it with the tail of the previous clip, wraps it in a WAV header and plays it from
 * memory.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.IO;

namespace Voicehandler
{
    /// <summary>
    /// Interaction logic for SubjectControl.xaml
    /// </summary>
    public partial class SubjectControl : UserControl
    {
        /// <summary>
        /// Baseline name recorded by Load; HasChanged compares the name text box against it.
        /// </summary>
        public string msName;
        /// <summary>
        /// Connector shapes that CreateLines adds to mMainGrid. SetupLines removes every shape in
        /// this list from the grid and then empties it, so each connector that is placed must also
        /// be recorded here.
        /// </summary>
        List<Line> mvLines = new List<Line>();
        /// <summary>
        /// Backing value for Desc, already trimmed. It is kept even before the control loads, and
        /// UserControl_Loaded assigns it again so that the label shows it.
        /// </summary>
        private string _Desc = "";
        /// <summary>
        /// Description as it was loaded, used as the baseline for HasChanged.
        /// </summary>
        private string _SavedDesc = "";
        private List<string> mVoiceFiles = new List<string>();
        /// <summary>
        /// Samples are 16-bit throughout, so each sample takes two bytes; the value feeds byte
        /// offsets, durations and the WAV header's rates.
        /// </summary>
        private const int BYTES_PER_SAMPLE = 2;
        /// <summary>
        /// Backing flag for ShowOptions; it is kept before load and applied again by
        /// UserControl_Loaded.
        /// </summary>
        private bool _ShowOptions;
        public bool ShowOptions
        {
            get { return _ShowOptions; }
            // Before the control is loaded, only the flag is stored. Once loaded, the show and
            // hide buttons are kept opposite, so exactly one of them is visible, and UpdateView
            // pushes the flag into every line.
            set {
                _ShowOptions = value;
                if (!this.IsLoaded)
                    return;
                mBtnOptionsShow.Visibility = _ShowOptions ? Visibility.Collapsed : Visibility.Visible;
                mBtnOptionsHide.Visibility = _ShowOptions ? Visibility.Visible : Visibility.Collapsed;
                UpdateView();
            }
        }
        public string Desc
        {
            get { return _Desc; }
            // The value is trimmed, so "  Intro " is stored as "Intro". A null value throws
            // because Trim is called on it. An empty description shows a double-click prompt in
            // the label instead of blank text.
            set {
                _Desc = value.Trim();
                if (!IsLoaded)
                    return;
                if (_Desc.Length == 0)
                    mDesc.Content = "<Double-click to set description.>";
                else mDesc.Content = _Desc;
            }
        }

        /// <summary>
        /// True when the name box differs from msName or the description differs from _SavedDesc.
        /// Both baselines are captured in Load.
        /// </summary>
        public bool HasChanged()
        {
            return msName != mTxtName.Text || _Desc != _SavedDesc;
        }

        /// <summary>
        /// Because ShowOptions starts false, UpdateView collapses mSubjectOptions straight after
        /// the visual tree is built.
        /// </summary>
        public SubjectControl()
        {
            InitializeComponent();
            UpdateView();
        }
        /// <summary>
        /// Filters this subject. An empty string disables a criterion. Scene and subject are exact
        /// matches. The character, dialog text and filter are checked per line, and the subject
        /// passes when at least one line satisfies all of them.
        /// </summary>
        public bool MeetsCriteria(string asScene, string asCharacter, string asSubject, string asDialogSearch, string sFilter)
        {
            // This is the empty string when nothing is selected or when the selected item holds a
            // placeholder string rather than a Scene, so a non-empty asScene never matches such a
            // subject.
            string sScene = mScene.SelectedItem != null && (mScene.SelectedItem as ComboBoxItem).Content is Scene ? ((mScene.SelectedItem as ComboBoxItem).Content as Scene).msName : "";
            if (asScene != "" && sScene != asScene)
                return false;
            if (asSubject != "" && asSubject != mTxtName.Text)
                return false;
            // With no line-level criteria, the subject passes on scene and name alone, even if it
            // has no lines.
            if (asCharacter == "" && asDialogSearch == "" && sFilter == "")
                return true;
            string sDialogSearch = asDialogSearch.ToLower();
            // The search is case-insensitive. If "door" occurs in the subject name "OpenDoor" or
            // in its description, every line is then tested with an empty dialog search, so only
            // the character and the filter still apply. An empty search always sets this flag,
            // because every string contains "".
            bool bMatchAll = mTxtName.Text.ToLower().Contains(sDialogSearch) || Desc.ToLower().Contains(sDialogSearch);
            foreach (UIElement child in this.mLineGrid.Children)
            {
                if (child is VoiceControl)
                {
                    Character vchar = (child as VoiceControl).GetCharacter();
                    if ((vchar != null && vchar.msName == asCharacter) || asCharacter == "")
                    {
                        // An empty asCharacter accepts every line, including lines with no
                        // character.
                        if ((child as VoiceControl).MeetsDialogCriteria(bMatchAll ? "" : asDialogSearch, sFilter))
                            return true;
                    }
                }
            }
            // Reached when no line passes, which includes a subject with no lines.
            return false;
        }
        public void SaveEvents(XmlElement apParent, XmlDocument apDoc)
        {
        }
        /// <summary>
        /// Returns a new attribute with its value set but does not attach it; the caller must add
        /// it to an element.
        /// </summary>
        public XmlAttribute CreateAttribute(XmlDocument apDoc, string asName, string asContent)
        {
            XmlAttribute lAttribute = apDoc.CreateAttribute(asName);
            lAttribute.Value = asContent;
            return lAttribute;
        }
       
        /// <summary>
        /// Finds the nearest SectionControl ancestor. Save, UpdateSectionList, UpdateButtonBar and
        /// the move handlers use the result without a null check, so the control must be placed
        /// inside a section.
        /// </summary>
        SectionControl GetSectionControl()
        {
            return App.GetFirstParentOfType(this, typeof(SectionControl)) as SectionControl;
        }
        /// <summary>
        /// Appends one Subject element with its settings as attributes, then one child per line
        /// that each VoiceControl writes itself. Load reads the same attribute names and defaults
        /// back.
        /// </summary>
        public void Save(XmlElement apParent, XmlDocument apDoc)
        {
            XmlElement lEl = apDoc.CreateElement("Subject");
            apParent.AppendChild(lEl);
            // The value is -1 when nothing is selected or when the selected item is the
            // placeholder string; the effect id below follows the same rule.
            int lScene = mScene.SelectedItem != null && (mScene.SelectedItem as ComboBoxItem).Content is Scene ? ((mScene.SelectedItem as ComboBoxItem).Content as Scene).mlId : -1;
            int lEffect = mCbEffect.SelectedItem != null && (mCbEffect.SelectedItem as ComboBoxItem).Content is Effect ? ((mCbEffect.SelectedItem as ComboBoxItem).Content as Effect).mlId : -1;
            if (Desc != "")
                lEl.SetAttribute("Desc", Desc);
            lEl.SetAttribute("Name", mTxtName.Text);
            // Reading .Value requires that IsChecked is not null, so the checkbox must not be left
            // in an indeterminate state.
            lEl.SetAttribute("UseSingleRandomLine", mCbRandomizeOrder.IsChecked.Value.ToString());
            // Only an unchecked box is written. Load defaults this attribute to "true", so an
            // absent attribute and a checked box read back the same way.
            if (mCbSubtitleIfMissing.IsChecked != null)
                if (mCbSubtitleIfMissing.IsChecked == false)
                    lEl.SetAttribute("ShowSubtitlesIfMissing", "False");
            lEl.SetAttribute("SceneId", lScene.ToString());
            lEl.SetAttribute("EffectId", lEffect.ToString());
            SectionControl sectionControl = GetSectionControl();
            // Subjects in the section named "Default" get no Section attribute.
            if (sectionControl.SectionName != "Default")
                lEl.SetAttribute("Section", sectionControl.SectionName);
            // Lines are written in Children order, and Load refills rows in that same order.
            foreach (UIElement child in mLineGrid.Children)
            {
                if (child is VoiceControl)
                {
                    (child as VoiceControl).Save(lEl, apDoc);
                }
            }
        }
        /// <summary>
        /// Returns asDefault when the attribute is absent; for example, a missing "Desc" yields "".
        /// </summary>
        static string GetAttributeValue(XmlNode apNode, string name, string asDefault)
        {
            if (apNode.Attributes[name] == null)
                return asDefault;
            return apNode.Attributes[name].Value;
        }
        /// <summary>
        /// Restores the settings and records the name and description baselines for HasChanged.
        /// Then each child element loads into its own line row, and audio presence is checked last.
        /// </summary>
        public void Load(XmlNode apData)
        {
            
            mTxtName.Text = GetAttributeValue(apData, "Name", "");
            // The comparison ignores case, so "True" and "TRUE" check the box; any other text
            // unchecks it.
            mCbRandomizeOrder.IsChecked = (GetAttributeValue(apData, "UseSingleRandomLine", "false").ToLower() == "true");
            mCbSubtitleIfMissing.IsChecked = (GetAttributeValue(apData, "ShowSubtitlesIfMissing", "true").ToLower() == "true");
            msName = mTxtName.Text;
            // This assignment goes through the trimming setter, so the baseline captured next
            // holds the trimmed value that HasChanged compares against.
            Desc = GetAttributeValue(apData, "Desc", "");
            _SavedDesc = Desc;
            int lId;
            // The item is marked as selected before it is added, so it becomes the selection. When
            // the id lookup returns null, nothing is added and the combo keeps its current items.
            if (int.TryParse(GetAttributeValue(apData, "SceneId", "-1"), out lId))
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = GlobalData.GetVoiceScene(lId);
                cbi.IsSelected = true;
                if (cbi.Content != null)
                    mScene.Items.Add(cbi);
            }
            if (int.TryParse(GetAttributeValue(apData, "EffectId", "-1"), out lId))
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = GlobalData.GetEffect(lId);
                cbi.IsSelected = true;
                if (cbi.Content != null)
                    mCbEffect.Items.Add(cbi);
            }
            // The first element fills the voiceControl1 row. Each later element gets a new row
            // from AddLine(false), which skips copying so that only the loaded data fills it.
            // Non-element nodes such as comments are skipped.
            VoiceControl vControl = null;
            foreach (XmlNode node in apData.ChildNodes)
            {
                if (node is XmlElement)
                {
                    if (vControl == null)
                        vControl = voiceControl1;
                    else vControl = AddLine(false);
                    vControl.Load(node);
                }
            }
            // Runs only after all lines exist, so that every row receives its presence mark.
            CheckAudioFilesPresent();
        }
        public void LoadEvent(XmlNode apNode)
        {
        }
        /// <summary>
        /// Adds this subject's scene once. GetScene returns null when no Scene is selected, so null
        /// can be added.
        /// </summary>
        public void AppendScenes(List<Scene> apScenes)
        {
            if (!apScenes.Contains(GetScene()))
                apScenes.Add(GetScene());
        }
        public void AppendSubjects(List<string> apSubjects)
        {
            // Duplicate names are skipped because of the Contains check.
            if (!apSubjects.Contains(mTxtName.Text))
                apSubjects.Add(mTxtName.Text);
        }
        public void AppendCharacters(List<Character> apCharacters)
        {
            // Adds each line's character once; a line without a character contributes null.
            foreach (UIElement child in mLineGrid.Children)
            {
                if (child is VoiceControl)
                    if (!apCharacters.Contains((child as VoiceControl).GetCharacter()))
                        apCharacters.Add((child as VoiceControl).GetCharacter());
            }
        }
        public string GetName()
        {
            return mTxtName.Text;
        }
        /// <summary>
        /// Joins the scene combo's content text and the name with "_". With no selection and the
        /// name "Door", the result is "_Door"; with the placeholder selected, it is "Select
        /// Scene_Door".
        /// </summary>
        public string GetSubjectName()
        {
            string sName = mTxtName.Text;
            string sScene = mScene.SelectedItem == null ? "" : (mScene.SelectedItem as ComboBoxItem).Content.ToString();
            return sScene + "_" + sName;
        }
        /// <summary>
        /// Passes the options flag to every line and shows or hides the subject-level options panel
        /// to match.
        /// </summary>
        public void UpdateView()
        {
            foreach (UIElement child in mLineGrid.Children)
            {
                if (child is VoiceControl)
                    (child as VoiceControl).UpdateView(ShowOptions);
            }
            mSubjectOptions.Visibility = ShowOptions ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Copies the scene, effect and checkbox settings from apSrc. The scene and effect objects
        /// themselves are shared, not duplicated. The name becomes apSrc's name with its trailing
        /// number increased by one.
        /// </summary>
        public void Copy(SubjectControl apSrc)
        {
            if (apSrc.mScene.SelectedItem is ComboBoxItem)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.IsSelected = true;
                cbi.Content = (apSrc.mScene.SelectedItem as ComboBoxItem).Content;
                mScene.Items.Clear();
                mScene.Items.Add(cbi);
            }
            if (apSrc.mCbEffect.SelectedItem is ComboBoxItem)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.IsSelected = true;
                cbi.Content = (apSrc.mCbEffect.SelectedItem as ComboBoxItem).Content;
                mCbEffect.Items.Clear();
                mCbEffect.Items.Add(cbi);
            }
            mCbRandomizeOrder.IsChecked = apSrc.mCbRandomizeOrder.IsChecked;
            mCbSubtitleIfMissing.IsChecked = apSrc.mCbSubtitleIfMissing.IsChecked;
            string sOldName = apSrc.mTxtName.Text;
            int lOffset = sOldName.Length;
            // This scans back over the trailing digits. For "Line9", it stops at index 3 ('e'),
            // giving the prefix "Line" and the number 9, which becomes "Line10". For "007",
            // lOffset ends at -1, so the prefix is "" and the result is "8". For "Line", the
            // result is "Line1".
            while (lOffset-- > 0)
            {
                if (!Char.IsDigit(sOldName[lOffset]))
                    break;
            }
            string sPrefix = sOldName.Substring(0, lOffset + 1);
            int lNumber = 0;
            // Parsing happens only when trailing digits exist; Int32.Parse throws when the digit
            // run exceeds the int range.
            if (lOffset + 1 < sOldName.Length)
                lNumber = Int32.Parse(sOldName.Substring(lOffset + 1, (sOldName.Length - 1) - lOffset));
            mTxtName.Text = sPrefix + (++lNumber);
        }
        /// <summary>
        /// Without sync, this re-raises the selection of the current scene and effect items. With
        /// abSyncData, it swaps each selected Scene or Effect for the object that GlobalData
        /// currently holds under the same id. The same flag is then passed to every line.
        /// </summary>
        public void UpdateComboBoxes(bool abSyncData = false)
        {
            if (!abSyncData)
            {
                // Setting null and then the same item raises SelectionChanged twice, so
                // selection-change handling runs again for an unchanged choice.
                object lValue = mScene.SelectedItem;
                mScene.SelectedItem = null;
                mScene.SelectedItem = lValue;
                lValue = mCbEffect.SelectedItem;
                mCbEffect.SelectedItem = null;
                mCbEffect.SelectedItem = lValue;
            }
            else
            {
                // Only items holding a Scene are synced. A placeholder string fails the "as Scene"
                // cast and is left alone.
                if (mScene.SelectedItem != null)
                {
                    Scene vOld = (mScene.SelectedItem as ComboBoxItem).Content as Scene;
                    if (vOld != null)
                    {
                        Scene vNew = GlobalData.GetVoiceScene(vOld.mlId);
                        // The id no longer exists in GlobalData, so the old object stays selected
                        // and only the selection is re-raised.
                        if (vNew == null)
                        {
                            object lValue = mScene.SelectedItem;
                            mScene.SelectedItem = null;
                            mScene.SelectedItem = lValue;
                        }
                        else
                        {
                            // The list is reduced to the single fresh item, selected; it is
                            // rebuilt in full when the drop-down next opens.
                            mScene.Items.Clear();
                            ComboBoxItem cbi = new ComboBoxItem();
                            cbi.IsSelected = true;
                            cbi.Content = vNew;
                            mScene.Items.Clear();
                            mScene.Items.Add(cbi);
                        }
                    }
                }
                if (mCbEffect.SelectedItem != null)
                {
                    Effect vOld = (mCbEffect.SelectedItem as ComboBoxItem).Content as Effect;
                    if (vOld != null)
                    {
                        Effect vNew = GlobalData.GetEffect(vOld.mlId);
                        if (vNew == null)
                        {
                            object lValue = mCbEffect.SelectedItem;
                            mCbEffect.SelectedItem = null;
                            mCbEffect.SelectedItem = lValue;
                        }
                        else
                        {
                            mCbEffect.Items.Clear();
                            ComboBoxItem cbi = new ComboBoxItem();
                            cbi.IsSelected = true;
                            cbi.Content = vNew;
                            mCbEffect.Items.Clear();
                            mCbEffect.Items.Add(cbi);
                        }
                    }
                }
            }
            // Lines receive the same flag, so they follow the same choice between re-raising and
            // syncing.
            foreach (UIElement child in mLineGrid.Children)
            {
                if (child is VoiceControl)
                    (child as VoiceControl).UpdateComboBoxes(abSyncData);
            }
        }

        /// <summary>
        /// Rebuilds the move target list. A selected "Move to Section:" header always sits at index
        /// 0, followed by every listed section except the one that holds this subject.
        /// </summary>
        public void UpdateSectionList(List<string> sectionList)
        {
            mChangeSection.Items.Clear();
            ComboBoxItem selectItem = new ComboBoxItem();
            selectItem.IsSelected = true;
            selectItem.Content = "Move to Section:";
            mChangeSection.Items.Add(selectItem);
            // This needs a parent SectionControl, via GetSectionControl.
            string currentSection = GetSectionControl().SectionName;
            foreach (string sectionName in sectionList)
            {
                if (currentSection == sectionName) continue;
                selectItem = new ComboBoxItem();
                selectItem.Content = sectionName;
                mChangeSection.Items.Add(selectItem);
            }
        }

        /// <summary>
        /// Counts only VoiceControl children; other elements in mLineGrid are ignored.
        /// </summary>
        public int GetLineNum()
        {
            int lRes = 0;
            foreach (object child in mLineGrid.Children)
                if (child is VoiceControl)
                    lRes++;
            return lRes;
        }
        /// <summary>
        /// The index counts VoiceControl children in Children order, so index 1 is the second line
        /// even if non-line elements come between. An index past the end returns the last line, and
        /// no lines at all returns null.
        /// </summary>
        public VoiceControl GetLine(int lIndex)
        {
            VoiceControl vControl = null;
            foreach (UIElement child in mLineGrid.Children)
            {
                if (child is VoiceControl)
                {
                    vControl = child as VoiceControl;
                    if (lIndex-- == 0)
                        break;
                }
            }
            return vControl;
        }
        /// <summary>
        /// Allows any input that parses as a float, plus a lone ".", because TryParse rejects "."
        /// on its own. Letters and a lone "-" are rejected.
        /// </summary>
        private bool IsTextNumeric(string asText)
        {
            float result;
            return float.TryParse(asText, out result) || asText == ".";
        }
        private void mTxtPlaybacks_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event as handled cancels the typed text, so rejected characters never
            // reach the box.
            e.Handled = !IsTextNumeric(e.Text);
        }
        /// <summary>
        /// Runs SetupLines once, 10 ms later on the dispatcher, rather than immediately; TimerLines
        /// stops the timer after its first tick.
        /// </summary>
        void DispatchLineSetup()
        {
            DispatcherTimer aTimer = new DispatcherTimer();
            aTimer.Tick += new EventHandler(TimerLines);
            aTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            aTimer.Start();
        }
        /// <summary>
        /// Gives the element's top-left corner relative to this control. TransformToAncestor
        /// requires apElement to be a visual descendant of this control.
        /// </summary>
        double GetOffsetX(UIElement apElement)
        {
            return apElement.TransformToAncestor(this).Transform(new Point(0, 0)).X;
        }
        double GetOffsetY(UIElement apElement)
        {
            return apElement.TransformToAncestor(this).Transform(new Point(0, 0)).Y;
        }
        /// <summary>
        /// Draws a connector between two controls. If apFrom lies above apTo, it draws a vertical
        /// segment from 5 px below apFrom's horizontal centre down to apTo's vertical middle, then
        /// a horizontal segment to 5 px left of apTo. Otherwise it draws only a horizontal segment
        /// from 5 px right of apFrom. Explicit Width and Height values are used.
        /// </summary>
        void CreateLines(Control apFrom, Control apTo)
        {
            if (GetOffsetY(apFrom) < GetOffsetY(apTo))
            {
                Line lX = new Line();
                // Rounding and then adding 0.5 places a 1-px stroke on a pixel centre; for
                // example, 120.3 becomes 120.5.
                lX.X1 = Math.Round(GetOffsetX(apFrom) + apFrom.Width / 2) + 0.5;
                lX.Y1 = Math.Round(GetOffsetY(apFrom) + apFrom.Height + 5) + 0.5;
                lX.X2 = lX.X1;
                lX.Y2 = Math.Round(GetOffsetY(apTo) + apTo.Height / 2) + 0.5;
                lX.StrokeThickness = 1;
                lX.Stroke = Brushes.Black;
                mMainGrid.Children.Add(lX);
                mvLines.Add(lX);
                Line lY = new Line();
                lY.X1 = Math.Round(GetOffsetX(apFrom) + apFrom.Width / 2) + 0.5;
                lY.Y1 = Math.Round(GetOffsetY(apTo) + apTo.Height / 2) + 0.5;
                lY.X2 = Math.Round(GetOffsetX(apTo) - 5) + 0.5;
                lY.Y2 = lY.Y1;
                lY.StrokeThickness = 1;
                lY.Stroke = Brushes.Black;
                mMainGrid.Children.Add(lY);
                mvLines.Add(lY);
            }
            else
            {
                Line lY = new Line();
                lY.X1 = Math.Round(GetOffsetX(apFrom) + apFrom.Width + 5) + 0.5;
                lY.Y1 = Math.Round(GetOffsetY(apTo) + apTo.Height / 2) + 0.5;
                lY.X2 = Math.Round(GetOffsetX(apTo) - 5) + 0.5;
                lY.Y2 = lY.Y1;
                lY.StrokeThickness = 1;
                lY.Stroke = Brushes.Black;
                mMainGrid.Children.Add(lY);
                mvLines.Add(lY);
            }
        }
        /// <summary>
        /// Clears every connector from mMainGrid and empties mvLines.
        /// </summary>
        void SetupLines()
        {
            foreach (Line line in mvLines)
                mMainGrid.Children.Remove(line);
            mvLines.Clear();
        }
        void TimerLines(object sender, EventArgs e)
        {
            SetupLines();
            (sender as DispatcherTimer).Stop();
        }
        /// <summary>
        /// Removes one line row. If the grid has a single row, the user is asked first: Cancel
        /// aborts, while OK removes the whole subject from its section and then still removes the
        /// row.
        /// </summary>
        public void RemoveDialog(VoiceControl apControl)
        {
            if (mLineGrid.RowDefinitions.Count == 1)
            {
                if (System.Windows.MessageBox.Show("Are you sure you want to remove the Subject?", "Are you sure?", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The search starts at the direct parent rather than at this control.
                    SectionControl parentSection = App.GetFirstParentOfType(this.Parent as FrameworkElement, typeof(SectionControl)) as SectionControl;
                    parentSection.Remove(this);
                }
                else
                    return;
            }
            // Every child below the removed row moves up one row, so the grid has no gap.
            int lCurrRow = Grid.GetRow(apControl);
            foreach (UIElement child in mLineGrid.Children)
            {
                int lRow = Grid.GetRow(child);
                int lCol = Grid.GetColumn(child);
                // Children in column 0 at rows 0 and 1 keep their row even when they lie below the
                // removed line.
                if (lRow > lCurrRow)
                    if (!(lCol == 0 && lRow < 2))
                        Grid.SetRow(child, lRow - 1);
            }
            mLineGrid.Children.Remove(apControl);
            // After the shift, the final row definition is the empty one, so it is removed.
            mLineGrid.RowDefinitions.RemoveAt(mLineGrid.RowDefinitions.Count - 1);
            DispatchLineSetup();
        }
        void mBtnLine_Click(object sender, RoutedEventArgs e)
        {
            // A line added by the user copies the settings of the current last line.
            AddLine(true);
            DispatchLineSetup();
        }
        /// <summary>
        /// Appends an auto-height row and places a new VoiceControl in it, in column 1. Load passes
        /// false so that loaded data alone fills the row; the button passes true.
        /// </summary>
        VoiceControl AddLine(bool abCopy)
        {
            RowDefinition row = new RowDefinition();
            row.Height = GridLength.Auto;
            mLineGrid.RowDefinitions.Add(row);
            VoiceControl newDialog = new VoiceControl();
            // This lets the line trigger a presence check across every line of the subject.
            newDialog.RecheckAudioFiles += CheckAudioFilesPresent;
            VoiceControl lLastControl = null;
            foreach (UIElement child in this.mLineGrid.Children)
            {
                if (child is VoiceControl)
                    lLastControl = child as VoiceControl;
            }
            // The copy is made only when a previous line exists, so the first added line starts
            // blank.
            if (lLastControl != null && abCopy)
                newDialog.Copy(lLastControl);
            newDialog.HorizontalAlignment = HorizontalAlignment.Stretch;
            newDialog.VerticalAlignment = VerticalAlignment.Top;
            newDialog.Visibility = Visibility.Visible;
            // The new row is the last row definition, so lines stay in grid order.
            Grid.SetRow(newDialog, mLineGrid.RowDefinitions.Count - 1);
            Grid.SetColumn(newDialog, 1);
            mLineGrid.Children.Add(newDialog);
            // The new row matches the subject's current options visibility.
            newDialog.UpdateView(ShowOptions);
            return newDialog;
        }
        /// <summary>
        /// Returns null when nothing is selected or when the selection holds the placeholder string
        /// instead of a Scene.
        /// </summary>
        public Scene GetScene()
        {
            if (mScene.SelectedItem != null)
                return (mScene.SelectedItem as ComboBoxItem).Content as Scene;
            return null;
        }
        /// <summary>
        /// Refills the list from GlobalData each time it opens, so newly added or removed scenes
        /// appear. Any placeholder item is dropped.
        /// </summary>
        private void mScene_DropDownOpened(object sender, EventArgs e)
        {
            Scene vOldScene = null;
            if (mScene.SelectedItem != null && (mScene.SelectedItem as ComboBoxItem).Content is Scene)
                vOldScene = (mScene.SelectedItem as ComboBoxItem).Content as Scene;
            mScene.Items.Clear();
            for (int q = 0; q < GlobalData.GetVoiceSceneNum(); q++)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = GlobalData.GetVoiceSceneAt(q);
                // The match is by reference, so the previous Scene is reselected only if
                // GlobalData still holds that same object; otherwise nothing ends up selected.
                cbi.IsSelected = vOldScene == cbi.Content;
                mScene.Items.Add(cbi);
            }
        }
        /// <summary>
        /// Same refill as the scene list, using GlobalData's effects.
        /// </summary>
        private void mCbEffect_DropDownOpened(object sender, EventArgs e)
        {
            Effect vOldEffect = null;
            if (mCbEffect.SelectedItem != null && (mCbEffect.SelectedItem as ComboBoxItem).Content is Effect)
                vOldEffect = (mCbEffect.SelectedItem as ComboBoxItem).Content as Effect;
            mCbEffect.Items.Clear();
            for (int q = 0; q < GlobalData.GetEffectNum(); q++)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = GlobalData.GetEffectAt(q);
                cbi.IsSelected = vOldEffect == cbi.Content;
                mCbEffect.Items.Add(cbi);
            }
        }
        /// <summary>
        /// Assigns the stored description and options flag again, so the setters, which do nothing
        /// before load, now update the label and buttons.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateView();
            Desc = _Desc;
            ShowOptions = _ShowOptions;
        }

        /// <summary>
        /// When no scene or effect is selected, this appends a selected placeholder string. The
        /// placeholder is not a Scene or Effect, so Save writes -1 for it.
        /// </summary>
        private void mOwner_SelectionChanged(object sender, EventArgs e)
        {
            if (mScene.SelectedItem == null)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = "Select Scene";
                cbi.IsSelected = true;
                mScene.Items.Add(cbi);
            }
            if (mCbEffect.SelectedItem == null)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = "Select Effect";
                cbi.IsSelected = true;
                mCbEffect.Items.Add(cbi);
            }
        }

        private void mTxtTrigger_DropDownOpened(object sender, EventArgs e)
        {
            UpdateTriggerItems(true);
        }
        private void mTxtTrigger_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            UpdateTriggerItems(false);
        }
        private void UpdateTriggerItems(bool abClear)
        {
        }

        /// <summary>
        /// Gives the lines descending priorities in grid order (0, -1, -2 for three lines) and
        /// checks mCbPlayOnce on each.
        /// </summary>
        public void MakeSingleLineInOrder()
        {
            mCbRandomizeOrder.IsChecked = true;
            int ind = 0;
            foreach (UIElement line in mLineGrid.Children)
            {
                if (line is VoiceControl)
                {
                    (line as VoiceControl).mTxtPrio.Text = ind.ToString();
                    (line as VoiceControl).mCbPlayOnce.IsChecked = true;
                    ind--;
                }
            }
        }
        /// <summary>
        /// Sets the priority of every line to "0".
        /// </summary>
        public void MakeSingleRandomLine()
        {
            mCbRandomizeOrder.IsChecked = true;
            foreach (UIElement line in mLineGrid.Children)
            {
                if (line is VoiceControl)
                {
                    (line as VoiceControl).mTxtPrio.Text = "0";
                }
            }
        }
        /// <summary>
        /// Sets index 2 of the audio status combo on every line.
        /// </summary>
        public void MakeAudioStatusFinal()
        {
            foreach (UIElement line in mLineGrid.Children)
            {
                if (line is VoiceControl)
                {
                    (line as VoiceControl).mCBAudioStatus.SelectedIndex = 2;
                }
            }
        }
        /// <summary>
        /// Sets index 3 of the text status combo on every line.
        /// </summary>
        public void MakeTextStatusShippable()
        {
            foreach (UIElement line in mLineGrid.Children)
            {
                if (line is VoiceControl)
                {
                    (line as VoiceControl).mCBTextStatus.SelectedIndex = 3;
                }
            }
        }
        /// <summary>
        /// Sets index 4 of the text status combo on every line.
        /// </summary>
        public void MakeTextStatusToTranslators()
        {
            foreach (UIElement line in mLineGrid.Children)
            {
                if (line is VoiceControl)
                {
                    (line as VoiceControl).mCBTextStatus.SelectedIndex = 4;
                }
            }
        }
        /// <summary>
        /// Decodes a whole Ogg Vorbis file into 16-bit PCM bytes, keeping only the first channel
        /// and scaling by afVolume. It returns false for an empty file, for a broken page or
        /// header, or when a full 4096-byte chunk yields no page. Each pass of the outer loop
        /// handles one logical stream, so chained streams append to the same output.
        /// </summary>
        unsafe bool DecodeOggVorbis(string asSoundFile, out int alChannels, out int alRate, out List<byte> vData, float afVolume)
        {
            ogg_sync_state oy = new ogg_sync_state();
            ogg_stream_state os = new ogg_stream_state();
            ogg_page og = new ogg_page();
            ogg_packet op = new ogg_packet();
            vorbis_info vi = new vorbis_info();
            vorbis_comment vc = new vorbis_comment();
            vorbis_dsp_state vorbisDSPState = new vorbis_dsp_state();
            vorbis_block vb = new vorbis_block();
            vData = new List<byte>();

            IntPtr pOutData;
            int nReadByte;
            // The entire file is held in memory, and the sync layer is fed from this array 4096
            // bytes at a time through offset.
            byte[] pOggData = File.ReadAllBytes(asSoundFile);
            int offset = 0;
            alRate = 0;
            alChannels = 0;
            if (pOggData.Length == 0) return false;
            NativeMethods.ogg_sync_init(ref oy);
            while (true)
            {
                int eos = 0;
                pOutData = NativeMethods.ogg_sync_buffer(ref oy, 4096);

                // The last chunk is shorter; after the end of the file it is 0 bytes.
                nReadByte = Math.Min(4096, pOggData.Length - offset);
                Marshal.Copy(pOggData, offset, pOutData, nReadByte);
                offset += nReadByte;

                NativeMethods.ogg_sync_wrote(ref oy, nReadByte);
                // A short last chunk with no further page means the input is exhausted, which ends
                // decoding successfully. A full chunk without a page counts as a failure.
                if (NativeMethods.ogg_sync_pageout(ref oy, ref og) != 1)
                {
                    if (nReadByte < 4096)
                        break;
                    return false;
                }
                int i;
                // The stream state is keyed to the first page's serial number, which binds it to
                // one logical stream.
                NativeMethods.ogg_stream_init(ref os, NativeMethods.ogg_page_serialno(ref og));
                NativeMethods.vorbis_info_init(ref vi);
                NativeMethods.vorbis_comment_init(ref vc);
                if (NativeMethods.ogg_stream_pagein(ref os, ref og) < 0)
                {
                    return false;
                }
                if (NativeMethods.ogg_stream_packetout(ref os, ref op) != 1)
                {
                    return false;
                }

                // The first packet must be an identification header; it fills vi, including the
                // rate and channel count.
                if (NativeMethods.vorbis_synthesis_headerin(ref vi, ref vc, ref op) < 0)
                {
                    return false;
                }
                // alChannels is reported as 1 whatever vi.channels holds, because the output below
                // keeps only one channel.
                alChannels = 1;
                alRate = vi.rate;
                i = 0;
                // Reads exactly two further header packets, counted by i, pulling pages and then
                // more file data as needed. If the file ends before both arrive, the method fails.
                while (i < 2)
                {
                    int res;
                    while (i < 2)
                    {
                        res = NativeMethods.ogg_sync_pageout(ref oy, ref og);
                        if (res == 0)
                            break;
                        if (res == 1)
                        {
                            NativeMethods.ogg_stream_pagein(ref os, ref og);
                            while (i < 2)
                            {
                                res = NativeMethods.ogg_stream_packetout(ref os, ref op);
                                if (res == 0)
                                    break;
                                if (res < 0)
                                {
                                    return false;
                                }
                                res = NativeMethods.vorbis_synthesis_headerin(ref vi, ref vc, ref op);
                                if (res < 0)
                                {
                                    return false;
                                }
                                i++;
                            }
                        }
                    }
                    pOutData = NativeMethods.ogg_sync_buffer(ref oy, 4096);
                    nReadByte = Math.Min(4096, pOggData.Length - offset);
                    Marshal.Copy(pOggData, offset, pOutData, nReadByte);
                    offset += nReadByte;
                    if (nReadByte == 0 && i < 2)
                    {
                        return false;
                    }
                    NativeMethods.ogg_sync_wrote(ref oy, nReadByte);
                }
                // Caps the number of samples per channel copied in each round, so the interleaved
                // samples fit in the 4096-short buffer. Stereo, for example, gives 2048 × 2 =
                // 4096.
                int convsize = 4096 / vi.channels;
                int res2 = NativeMethods.vorbis_synthesis_init(ref  vorbisDSPState, ref vi);
                if (res2 == 0)
                {
                    NativeMethods.vorbis_block_init(ref vorbisDSPState, ref vb);
                    while (eos == 0)
                    {
                        int res;
                        while (eos == 0)
                        {
                            res = NativeMethods.ogg_sync_pageout(ref oy, ref og);
                            if (res == 0)
                                break;
                            if (res >= 0)
                            {
                                NativeMethods.ogg_stream_pagein(ref os, ref og);
                                for (;;)
                                {
                                    res = NativeMethods.ogg_stream_packetout(ref os, ref op);
                                    if (res == 0)
                                        break;
                                    if (res >= 0)
                                    {
                                        IntPtr pout = new IntPtr();
                                        // A packet is passed to the DSP state only if it
                                        // synthesizes successfully; otherwise it is skipped.
                                        if (NativeMethods.vorbis_synthesis(ref vb, ref op) == 0)
                                            NativeMethods.vorbis_synthesis_blockin(ref vorbisDSPState, ref vb);
                                        // pcmout returns how many samples per channel are ready
                                        // and points pout at a float array for each channel.
                                        while ((res = NativeMethods.vorbis_synthesis_pcmout(ref vorbisDSPState, ref pout)) > 0)
                                        {
                                            var pcm = (float**)pout.ToPointer();
                                            int samples = res < convsize ? res : convsize;
                                            short[] buffer = new short[4096];
                                            for (i = 0; i < vi.channels; i++)
                                            {
                                                var mono = pcm[i];
                                                for (int j = 0; j < samples; j++)
                                                {
                                                    // Scales, rounds half-up and clamps. A sample of 0.5
                                                    // at volume 1 gives floor(16383.5 + 0.5) = 16384,
                                                    // while 1.2 gives 39320, which clamps to 32767.
                                                    int S = (int)Math.Floor(mono[j] * 32767.0f * afVolume + 0.5f);
                                                    if (S > 32767) S = 32767;
                                                    if (S < -32768) S = -32768;
                                                    buffer[j * vi.channels + i] = (short)S;
                                                }
                                            }
                                            // The buffer is interleaved, and stepping q by the
                                            // channel count reads only channel 0. Each short is
                                            // appended as two bytes in BitConverter's machine byte
                                            // order.
                                            for (int q = 0; q < vi.channels * samples; q += vi.channels)
                                            {
                                                vData.Add(BitConverter.GetBytes(buffer[q])[0]);
                                                vData.Add(BitConverter.GetBytes(buffer[q])[1]);
                                            }
                                            // Tells the decoder how many samples were consumed, so
                                            // the next pcmout continues after them.
                                            NativeMethods.vorbis_synthesis_read(ref vorbisDSPState, samples);
                                        }
                                    }
                                }
                                // The stream's final page ends the decode loop for this logical
                                // stream.
                                if (NativeMethods.ogg_page_eos(ref og) == 1)
                                    eos = 1;
                            }
                        }
                        // When no page is ready, more file data is fed in. A zero-byte read means
                        // the file has ended, which also ends the loop.
                        if (eos == 0)
                        {
                            pOutData = NativeMethods.ogg_sync_buffer(ref oy, 4096);
                            nReadByte = Math.Min(4096, pOggData.Length - offset);
                            Marshal.Copy(pOggData, offset, pOutData, nReadByte);
                            offset += nReadByte;
                            NativeMethods.ogg_sync_wrote(ref oy, nReadByte);
                            if (nReadByte == 0)
                                eos = 1;
                        }
                    }
                    // The block and DSP state are released before the stream and header state; a
                    // later chained stream starts fresh.
                    NativeMethods.vorbis_block_clear(ref vb);
                    NativeMethods.vorbis_dsp_clear(ref vorbisDSPState);
                }
                NativeMethods.ogg_stream_clear(ref os);
                NativeMethods.vorbis_comment_clear(ref vc);
                NativeMethods.vorbis_info_clear(ref vi);
            }
            // Reached only after the outer loop ends on a short read with no page.
            NativeMethods.ogg_sync_clear(ref oy);
            return true;
        }
        /// <summary>
        /// Sets each line's audio mark to true only when every one of its sounds resolves through
        /// ApplicationSettings.FindAudioFile. A line with no sounds counts as complete.
        /// </summary>
        public void CheckAudioFilesPresent()
        {
            ApplicationSettings.CacheAudioFiles("");
            float fVolume = 0;
            for (int q = 0; q < GetLineNum(); q++)
            {
                VoiceControl vControl = GetLine(q);
                bool bAllFound = true;
                for (int q1 = 0; q1 < vControl.GetSoundNum(); q1++)
                {
                    // fVolume is an out parameter that this check does not use.
                    if (ApplicationSettings.FindAudioFile(GetSoundFileName(q, q1, out fVolume)) == "")
                    {
                        bAllFound = false;
                        break;
                    }
                }
                vControl.MarkAudioFilesPresent(bAllFound);
            }
        }
        public void mBtnVOTest_Click(object sender, RoutedEventArgs e)
        {
            if (mPlaybackTimer != null)
                mPlaybackTimer.Stop();
            mPlaybackTimer = new DispatcherTimer();
            ApplicationSettings.CacheAudioFiles("");
            mLastVoiceData.Clear();
            mfVoicePadding = 0;
            mfVoiceOffset = 0;
            mlPlaybackSound = 0;
            mlPlaybackLine = 0;
            mPlaybackTimer.Tick += new EventHandler(PlayVoiceOver);
            // The first tick comes almost at once. After that, PlayVoiceOver sets each interval to
            // the length of the clip it just played.
            mPlaybackTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);
            mPlaybackTimer.Start();
        }
        /// <summary>
        /// Resolves the file name for one sound and its playback volume. An explicit file name on
        /// the sound wins, taking only the scene volume. Otherwise, the name is generated from the
        /// scene, subject, 1-based line and sound numbers and the character (or "NULL"), and the
        /// volume multiplies the scene, character and sound factors.
        /// </summary>
        string GetSoundFileName(int alLine, int alSound, out float afVolume)
        {
            afVolume = 1.0f;
            string subjectName = mTxtName.Text;
            string sceneName = "";
            string charType = "NULL";
            if (GetScene() != null)
            {
                sceneName = GetScene().msName;
                afVolume *= GetScene().mfVolume;
            }
            if (alLine < GetLineNum())
            {
                VoiceControl vControl = GetLine(alLine);
                string fileName = vControl.GetSound(alSound).GetFileName();
                // This returns before the character and sound volumes are applied; with a scene
                // volume of 0.8, the result is 0.8.
                if (fileName != "")
                    return fileName + ".ogg";
                if (vControl.GetCharacter() != null)
                {
                    charType = vControl.GetCharacter().msName;
                    afVolume *= vControl.GetCharacter().mfVolume;
                }
                if (alSound < vControl.GetSoundNum())
                {
                    float fV = 0;
                    // With a scene at 0.8, a character at 0.5 and a sound text of "2", the volume
                    // becomes 0.8 × 0.5 × 2 = 0.8. Text that does not parse leaves the factor out.
                    if (float.TryParse(vControl.GetSound(alSound).mTxtVolume.Text, out fV))
                        afVolume *= fV;
                }
            }
            // The 1-based numbering means line index 0, sound index 0 produces numbers 1 and 1.
            return App.GenerateFileName(sceneName, subjectName, alLine + 1, charType, alSound + 1) + ".ogg";
        }
        /// <summary>
        /// Lead-in in seconds read from the next sound's mTxtVoiceOffset, which shortens the
        /// overlap.
        /// </summary>
        float mfVoiceOffset = 0.0f;
        /// <summary>
        /// Trailing overlap in seconds read from the just-played sound's mTxtPadding, used to start
        /// the next clip early and mix it in.
        /// </summary>
        float mfVoicePadding = 0.0f;
        /// <summary>
        /// The playback chain timer. Each tick plays one sound and then sets the delay before the
        /// next one.
        /// </summary>
        private DispatcherTimer mPlaybackTimer;
        /// <summary>
        /// Index of the sound within the current line that the next tick will play.
        /// </summary>
        private int mlPlaybackSound;
        /// <summary>
        /// Index of the line that the next tick will play; once it reaches the line count, the
        /// chain stops.
        /// </summary>
        private int mlPlaybackLine;
        /// <summary>
        /// PCM bytes of the previous clip after mixing; its tail is mixed into the next clip when
        /// they overlap.
        /// </summary>
        private List<byte> mLastVoiceData = new List<byte>();
        /// <summary>
        /// One step of the playback chain. It plays the sound at the current position, advances the
        /// position to the next sound or line, and sets the timer interval to the clip length plus
        /// the next offset minus this padding. Any exception stops the chain.
        /// </summary>
        void PlayVoiceOver(object sender, EventArgs e)
        {
            try
            {
                float fVolume = 1.0f;
                string soundName = ApplicationSettings.FindAudioFile(GetSoundFileName(mlPlaybackLine, mlPlaybackSound, out fVolume));
                // A file that cannot be found is skipped with a 1 ms interval and no overlap.
                if (soundName == "")
                {
                    int lTempLine = mlPlaybackLine;
                    int lTempSound = mlPlaybackSound;
                    mfVoiceOffset = 0;
                    mfVoicePadding = 0;
                    if (mlPlaybackLine < GetLineNum())
                    {
                        if (++mlPlaybackSound >= GetLine(mlPlaybackLine).GetSoundNum())
                        {
                            mlPlaybackSound = 0;
                            mlPlaybackLine++;
                        }
                    }
                    // The position does not change only when mlPlaybackLine has already passed the
                    // last line, which ends the chain.
                    if (lTempLine == mlPlaybackLine && lTempSound == mlPlaybackSound)
                        (sender as DispatcherTimer).Stop();
                    else (sender as DispatcherTimer).Interval = new TimeSpan(0, 0, 0, 0, 1);
                    return;
                }
                List<byte> vData;
                int lRate, lChan;
                if (DecodeOggVorbis(soundName, out lChan, out lRate, out vData, fVolume))
                {
                    try
                    {
                        // Mixes the overlapping part of the previous clip into the start of this
                        // one. With 88200 previous bytes at 44100 Hz mono, a padding of 0.5 and an
                        // offset of 0.1, 0.4 × 44100 × 2 = 35280 bytes overlap, so mixing starts
                        // at byte 52920, rounded down to a whole frame.
                        if (mfVoicePadding - mfVoiceOffset > 0 && mLastVoiceData.Count > 0)
                        {
                            int offs = mLastVoiceData.Count - (int)((mfVoicePadding - mfVoiceOffset) * lRate * BYTES_PER_SAMPLE);
                            offs /= lChan * BYTES_PER_SAMPLE;
                            offs *= lChan * BYTES_PER_SAMPLE;
                            offs = Math.Max(0, offs);
                            for (int q = 0, q1 = offs; q1 < mLastVoiceData.Count && q < vData.Count; q1 += BYTES_PER_SAMPLE, q += BYTES_PER_SAMPLE)
                            {
                                // Sums the two samples and clamps the result, so 30000 + 10000
                                // becomes 32767 rather than wrapping.
                                short l = BitConverter.ToInt16(mLastVoiceData.ToArray(), q1);
                                int r = BitConverter.ToInt16(vData.ToArray(), q);
                                int t = l + r;
                                if (t > 32767)
                                    t = 32767;
                                if (t < -32768)
                                    t = -32768;
                                vData[q] = BitConverter.GetBytes(t)[0];
                                vData[q + 1] = BitConverter.GetBytes(t)[1];
                            }
                        }
                        // The mixed data becomes the tail source for the next overlap.
                        mLastVoiceData = vData;
                        // Writes the header and then the PCM into a memory stream, rewinding
                        // before the write and before playing so the player reads from the start.
                        System.Media.SoundPlayer player = new System.Media.SoundPlayer(new MemoryStream());
                        player.Stream.Seek(0, SeekOrigin.Begin);
                        WriteHeader(player.Stream, vData.Count, lChan, lRate);
                        player.Stream.Write(vData.ToArray(), 0, vData.ToArray().Length);
                        player.Stream.Seek(0, SeekOrigin.Begin);
                        player.Play();
                    }
                    catch (Exception)
                    {
                    }
                }
                // Only the just-played sound's padding is kept; a sound without parseable padding
                // gives 0.
                mfVoiceOffset = 0;
                mfVoicePadding = 0;
                if (mlPlaybackLine < GetLineNum() && mlPlaybackSound < GetLine(mlPlaybackLine).GetSoundNum())
                {
                    SoundControl vControl = GetLine(mlPlaybackLine).GetSound(mlPlaybackSound);
                    float fDelay = 0;
                    if (float.TryParse(vControl.mTxtPadding.Text, out fDelay))
                        mfVoicePadding = fDelay;
                }
                int lTempLine1 = mlPlaybackLine;
                int lTempSound1 = mlPlaybackSound;
                if (mlPlaybackLine < GetLineNum())
                {
                    // Moves to the next sound, or to sound 0 of the next line after the last sound
                    // of a line.
                    if (++mlPlaybackSound >= GetLine(mlPlaybackLine).GetSoundNum())
                    {
                        mlPlaybackSound = 0;
                        mlPlaybackLine++;
                    }
                }
                if (lTempLine1 == mlPlaybackLine && lTempSound1 == mlPlaybackSound)
                    (sender as DispatcherTimer).Stop();
                else
                {
                    // Only the next sound's lead-in is read, and only if a next sound exists.
                    if (mlPlaybackLine < GetLineNum() && mlPlaybackSound < GetLine(mlPlaybackLine).GetSoundNum())
                    {
                        SoundControl vControl = GetLine(mlPlaybackLine).GetSound(mlPlaybackSound);
                        float fDelay = 0;
                        if (float.TryParse(vControl.mTxtVoiceOffset.Text, out fDelay))
                            mfVoiceOffset = fDelay;
                    }
                    // The clip length in seconds plus the offset minus the padding. For 88200
                    // bytes at 44100 Hz mono, with an offset of 0 and a padding of 0.25, this
                    // gives 0.75, so the interval is 0 s 750 ms.
                    float fTime = (float)vData.Count / (lRate * lChan * BYTES_PER_SAMPLE) + (mfVoiceOffset - mfVoicePadding);
                    int lSeconds = (int)fTime;
                    int lMilli = (int)((fTime - lSeconds) * 1000);
                    (sender as DispatcherTimer).Interval = new TimeSpan(0, 0, 0, lSeconds, lMilli);
                }
            }
            catch (Exception)
            {
                (sender as DispatcherTimer).Stop();
            }
        }
        /// <summary>
        /// Fixed byte sequences that WriteHeader writes verbatim, in the order it uses them.
        /// </summary>
        static byte[] RIFF_HEADER = { 0x52, 0x49, 0x46, 0x46 };
        static byte[] FORMAT_WAVE = { 0x57, 0x41, 0x56, 0x45 };
        static byte[] FORMAT_TAG = { 0x66, 0x6d, 0x74, 0x20 };
        static byte[] AUDIO_FORMAT = { 0x01, 0x00 }; //Fixed value

        static byte[] SUBCHUNK_ID = { 0x64, 0x61, 0x74, 0x61 };
        /// <summary>
        /// Writes a 44-byte header in front of 16-bit PCM data. All multi-byte values are
        /// little-endian via PackageInt, and byteStreamSize must be the exact number of PCM bytes
        /// that follow.
        /// </summary>
        public static void WriteHeader(Stream targetStream, int byteStreamSize, int channelCount, int sampleRate)
        {
            // For 44100 Hz mono, byteRate is 88200 bytes per second and blockAlign is 2 bytes per
            // frame.
            int byteRate = (sampleRate * channelCount * BYTES_PER_SAMPLE);
            int blockAlign = (channelCount * BYTES_PER_SAMPLE);

            targetStream.Write(RIFF_HEADER, 0, RIFF_HEADER.Length);
            // The size field counts everything after itself: the 36 remaining header bytes plus
            // the data bytes.
            targetStream.Write(PackageInt(byteStreamSize+36, 4), 0, 4);
            targetStream.Write(FORMAT_WAVE, 0, FORMAT_WAVE.Length);
            targetStream.Write(FORMAT_TAG, 0, FORMAT_TAG.Length);

            // 16 is the length of the format block that follows: 2 + 2 + 4 + 4 + 2 + 2 bytes.
            targetStream.Write(PackageInt(16, 4), 0, 4);
            targetStream.Write(AUDIO_FORMAT, 0, AUDIO_FORMAT.Length);
            targetStream.Write(PackageInt(channelCount, 2), 0, 2);
            targetStream.Write(PackageInt(sampleRate, 4), 0, 4);
            targetStream.Write(PackageInt(byteRate, 4), 0, 4);
            targetStream.Write(PackageInt(blockAlign, 2), 0, 2);
            targetStream.Write(PackageInt(16, 2), 0, 2); // 8 or 16 bit
            targetStream.Write(SUBCHUNK_ID, 0, SUBCHUNK_ID.Length);
            // Here write audio size
            targetStream.Write(PackageInt(byteStreamSize, 4), 0, 4);

        }
        /// <summary>
        /// Splits an int into 2 or 4 little-endian bytes, dropping higher bytes; for example, 300
        /// gives {0x2C, 0x01}. Any other length throws ArgumentException.
        /// </summary>
        static byte[] PackageInt(int source, int length = 2)
        {
            if (length == 2 || length == 4)
            {
                byte[] data = new byte[length];
                data[0] = (byte)(source & 0xFF);
                data[1] = (byte)((source >> 8) & 0xFF);

                if (length == 4)
                {
                    data[2] = (byte)((source >> 16) & 0xFF);
                    data[3] = (byte)((source >> 24) & 0xFF);
                }
                return data;
            }

            throw new ArgumentException("length must be either 2 or 4", "length");
        }
        /// <summary>
        /// This returns while mLineGrid has not been assigned yet. Otherwise, every line rebuilds
        /// its file name from the new subject name.
        /// </summary>
        private void mTxtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mLineGrid == null)
                return;
            foreach (UIElement child in mLineGrid.Children)
            {
                if (child is VoiceControl)
                {
                    (child as VoiceControl).UpdateFileName();
                }
            }
        }
        /// <summary>
        /// A new scene changes the generated names, so each line refreshes its file name.
        /// </summary>
        private void mScene_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mLineGrid == null)
                return;
            foreach (UIElement child in mLineGrid.Children)
            {
                if (child is VoiceControl)
                {
                    (child as VoiceControl).UpdateFileName();
                }
            }
        }

        /// <summary>
        /// Enables the move buttons from this control's grid row within its section. With 3
        /// subjects at row 2, down and to-bottom are disabled, while up and to-top are enabled.
        /// </summary>
        public void UpdateButtonBar()
        {
            int currentRow = Grid.GetRow(this);
            int lastRow = GetSectionControl().GetSubjectCount() - 1;
            mBtnDown.IsEnabled = mBtnToBottom.IsEnabled = (currentRow < lastRow);
            mBtnUp.IsEnabled = mBtnToTop.IsEnabled = (currentRow > 0);
        }
        private void mBtnUp_Click(object sender, RoutedEventArgs e)
        {
            // false moves by one step; the to-top and to-bottom handlers pass true.
            GetSectionControl().MoveSubjectUp(this, false);
        }
        private void mBtnDown_Click(object sender, RoutedEventArgs e)
        {
            GetSectionControl().MoveSubjectDown(this, false);
        }

        /// <summary>
        /// Set when the section list opens, so that only a close that follows a user's open can
        /// move the subject.
        /// </summary>
        bool mbChangingSection = false;
        private void mChangeSection_DropDownOpened(object sender, EventArgs e)
        {
            mbChangingSection = true;
        }

        /// <summary>
        /// Closing with the header at index 0 selected moves nothing. Any other choice moves the
        /// subject to the named section and clears the flag.
        /// </summary>
        private void mChangeSection_DropDownClosed(object sender, EventArgs e)
        {
            if (!mbChangingSection)
                return;
            if (mChangeSection.SelectedIndex == 0)
                return;
            string name = ((ComboBoxItem)mChangeSection.SelectedItem).Content.ToString();
            GetSectionControl().MoveSubjectToSection(this, name);
            mbChangingSection = false;
        }

        private void mBtnToTop_Click(object sender, RoutedEventArgs e)
        {
            GetSectionControl().MoveSubjectUp(this, true);
        }

        private void mBtnToBottom_Click(object sender, RoutedEventArgs e)
        {
            GetSectionControl().MoveSubjectDown(this, true);
        }

        private void mTxtDesc_LostFocus(object sender, RoutedEventArgs e)
        {
            CloseDesc();
        }

        private void mDesc_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            EditDesc();
        }

        private void mTxtDesc_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape hides the editor without assigning Desc, so the description stays unchanged;
            // Return commits it through CloseDesc.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                mTxtDesc.Visibility = Visibility.Collapsed;
            }
            else if (e.Key == System.Windows.Input.Key.Return)
            {
                CloseDesc();
            }
        }
        /// <summary>
        /// Shows the text box filled with the current description, then focuses it after 0.1 s on
        /// the dispatcher.
        /// </summary>
        public void EditDesc()
        {
            mTxtDesc.Visibility = Visibility.Visible;
            mTxtDesc.Text = Desc;

            // Delay associating keyboard with focus to so that the
            // TextBox can get the double mouse clicks needed to
            // initiate editing
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.1) };

            timer.Start();

            // Because the timer ticks later on the same dispatcher thread, attaching the handler
            // after Start still catches the first tick; Stop keeps it to one tick.
            timer.Tick += (s, args) =>
            {
                timer.Stop();

                System.Windows.Input.Keyboard.Focus(mTxtDesc);
                mTxtDesc.Focus();
                // Puts the caret after the last character, with nothing selected.
                mTxtDesc.Select(Desc.Length, 0);
                
            };
        }
        /// <summary>
        /// Commits the box text, trimmed, through the Desc setter, which updates the label, and
        /// then hides the box.
        /// </summary>
        void CloseDesc()
        {
            string lsVal = mTxtDesc.Text.Trim();
            Desc = lsVal;
            mTxtDesc.Visibility = Visibility.Collapsed;
        }

        private void mBtnOptionsShow_Click(object sender, RoutedEventArgs e)
        {
            ShowOptions = true;
        }

        private void mBtnOptionsHide_Click(object sender, RoutedEventArgs e)
        {
            ShowOptions = false;
        }
    }
}
