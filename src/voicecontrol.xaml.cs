/*
 * Edits one dialogue line in a WPF form and maps it to and from an XML "Line" element. The line
 * holds a speaking character, script notes, text and audio status, playback options and a grid of
 * SoundControl children. Load fills the widgets and records snapshot fields that HasChanged
 * compares against. Save writes attributes only when they differ from the defaults Load assumes,
 * then lets each SoundControl append its own child element. Filtering, search, text-to-speech and
 * file-name updates all walk soundGrid.Children, and RecheckAudioFiles passes child and character
 * changes up to whoever subscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Controls;
using System.Windows.Input;
using System.Speech.Synthesis;
using System.Windows;

namespace Voicehandler
{
    /// <summary>
    /// Interaction logic for VoiceControl.xaml
    /// </summary>
    public partial class VoiceControl : UserControl
    {
        /// <summary>
        /// Takes no arguments, so subscribers learn only that audio files should be checked again,
        /// not which line or sound changed.
        /// </summary>
        public delegate void RecheckAudioFilesHandler();
        public event RecheckAudioFilesHandler RecheckAudioFiles;

        /// <summary>
        /// The texts as they stood after Load; HasChanged compares them with the current text
        /// boxes.
        /// </summary>
        public string msDirection;
        public string msContext;
        public string msResponse;
        public string msCallback = "";
        /// <summary>
        /// Held only in this field; Load sets it and Save writes it back, but HasChanged does not
        /// look at it.
        /// </summary>
        public string msComment = "";
        /// <summary>
        /// Set through MarkAudioFilesPresent and read by the "Audio-Record" and "Audio-Missing"
        /// filters.
        /// </summary>
        private bool mbAudioFilesPresent = false;

        public VoiceControl()
        {
            InitializeComponent();
            // Starts with the options tabs collapsed and passes the same state to every sound row.
            UpdateView(false);
        }

        public bool HasChanged()
        {
            // Compares against the Load snapshot, so a control that was never loaded counts as
            // changed once any of these boxes holds text.
            return (msDirection != mTxtDirection.Text
                || msContext != mTxtContext.Text
                || msResponse != mTxtResponse.Text
                || msCallback != mTxtCallback.Text);
        }

        public void UpdateView(bool showOptions)
        {
            // Collapsed frees the tabs' layout space, unlike Hidden, and each SoundControl child
            // gets the same flag.
            optionTabs.Visibility = showOptions ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            
            foreach (UIElement child in soundGrid.Children)
            {
                if (child is SoundControl)
                {
                    (child as SoundControl).UpdateView(showOptions);
                }
            }
        }


        /// <summary>
        /// Applies the status filter first and the text search second; the line passes only if it
        /// clears both.
        /// </summary>
        public bool MeetsDialogCriteria(string asDialogSearch, string asFilter)
        {
            // Statuses are compared by the selected item's Tag, the same value Save writes out.
            string lsTextStatus = (mCBTextStatus.SelectedItem as ComboBoxItem).Tag.ToString();
            string lsAudioStatus = (mCBAudioStatus.SelectedItem as ComboBoxItem).Tag.ToString();

            switch (asFilter)
            {
                // These five filters need an exact text status match.
                case "Placeholder":
                case "Written":
                case "Recordable":
                case "Shippable":
                case "ToTranslators":
                    if (lsTextStatus != asFilter) return false;
                    break;
                // Keeps lines that have not reached Recordable yet. For example, "Placeholder" and
                // "Written" pass, while "Recordable", "Shippable" and "ToTranslators" are
                // excluded.
                case "Pre-Recordable":
                    if (lsTextStatus == "Recordable" || lsTextStatus == "Shippable" || lsTextStatus == "ToTranslators") return false;
                    break;
                case "Pre-Shippable":
                    if (lsTextStatus == "Shippable" || lsTextStatus == "ToTranslators") return false;
                    break;
                // Drops a line only when it is Final and its files are present. A Final line with
                // missing files still shows, and so does a Temp line with files present.
                case "Audio-Record":
                    if (lsAudioStatus == "Final" && mbAudioFilesPresent) return false;
                    break;
                case "Audio-Temp":
                    if (lsAudioStatus != "Temp") return false;
                    break;
                case "Audio-Rerecord":
                    if (lsAudioStatus != "Rerecord") return false;
                    break;
                case "Audio-Missing":
                    if (mbAudioFilesPresent) return false;
                    break;
            }

            // An empty search lets every line through that passed the filter; a filter string with
            // no case here sets no status limit.
            if (asDialogSearch == "")
                return true;

            // Lowercases both sides to match without regard to case. Only the sound lines and the
            // callback are searched, not direction, context or response.
            asDialogSearch = asDialogSearch.ToLower();

            foreach (UIElement child in soundGrid.Children)
            {
                if (child is SoundControl)
                {
                    if ((child as SoundControl).GetLine().ToLower().Contains(asDialogSearch))
                    {
                        return true;
                    }
                }
            }
            if (mTxtCallback.Text.ToLower().Contains(asDialogSearch)) return true;

            return false;
        }


        public XmlAttribute CreateAttribute(XmlDocument apDoc, string asName, string asContent)
        {
            // Creates the attribute on the given document so it can be appended to that document's
            // elements.
            XmlAttribute pAttribute = apDoc.CreateAttribute(asName);
            pAttribute.Value = asContent;
            return pAttribute;
        }

        /// <summary>
        /// Appends one "Line" element under apParent, followed by one child per SoundControl in
        /// grid order. Load reads that order back.
        /// </summary>
        public void Save(XmlElement apParent, XmlDocument apDoc)
        {
            XmlElement pLine = apDoc.CreateElement("Line");
            apParent.AppendChild(pLine);
            XmlAttributeCollection pNodeAttributes = pLine.Attributes;

            // Writes -1 when nothing is selected or the selected item holds a non-Character
            // placeholder such as "Select Character".
            int llCharacter = (mOwner.SelectedItem != null && (mOwner.SelectedItem as ComboBoxItem).Content is Character)
                            ? ((mOwner.SelectedItem as ComboBoxItem).Content as Character).mlId
                            : -1;
            pNodeAttributes.Append(CreateAttribute(apDoc, "CharacterId", llCharacter.ToString()));
            // Sets the shared flag but never clears it, so one unassigned line leaves it set for
            // the rest of the save.
            if (llCharacter == -1) GlobalData.CharacterNameError = true;

            // Whitespace-only boxes are left out, and Load turns a missing attribute back into an
            // empty string.
            if (!String.IsNullOrWhiteSpace(mTxtDirection.Text)) pNodeAttributes.Append(CreateAttribute(apDoc, "Direction", mTxtDirection.Text));
            if (!String.IsNullOrWhiteSpace(mTxtContext.Text)) pNodeAttributes.Append(CreateAttribute(apDoc, "Context", mTxtContext.Text));
            if (!String.IsNullOrWhiteSpace(mTxtResponse.Text)) pNodeAttributes.Append(CreateAttribute(apDoc, "InResponseTo", mTxtResponse.Text));
            if (!String.IsNullOrWhiteSpace(mTxtPrio.Text)) pNodeAttributes.Append(CreateAttribute(apDoc, "Prio", mTxtPrio.Text));
            if (!String.IsNullOrWhiteSpace(mTxtCallback.Text)) pNodeAttributes.Append(CreateAttribute(apDoc, "Callback", mTxtCallback.Text));

            if (!String.IsNullOrWhiteSpace(msComment)) pNodeAttributes.Append(CreateAttribute(apDoc, "Comment", msComment));

            string lsTextStatus = (mCBTextStatus.SelectedValue as ComboBoxItem).Tag.ToString();
            // Written and Temp are the defaults Load assumes, so leaving them out still
            // round-trips.
            if (lsTextStatus != "Written") pNodeAttributes.Append(CreateAttribute(apDoc, "TextStatus", lsTextStatus));

            string lsAudioStatus = (mCBAudioStatus.SelectedValue as ComboBoxItem).Tag.ToString();
            if (lsAudioStatus != "Temp") pNodeAttributes.Append(CreateAttribute(apDoc, "AudioStatus", lsAudioStatus));

            // bool.ToString gives "True", and Load lowercases before comparing, so the value reads
            // back as checked.
            if (mCbPlayOnce.IsChecked == true) pNodeAttributes.Append(CreateAttribute(apDoc, "PlayOnce", mCbPlayOnce.IsChecked.ToString()));
            
            if (mCBChangeSource.IsChecked == true) pNodeAttributes.Append(CreateAttribute(apDoc, "ChangeSource", mCBChangeSource.IsChecked.ToString()));
            if (!String.IsNullOrWhiteSpace(mTxtEntity.Text)) pNodeAttributes.Append(CreateAttribute(apDoc, "EntitySource", mTxtEntity.Text));
            // These are text comparisons against the defaults Load uses. For example, "0.0" or
            // "00" is still written out even though it equals zero as a number.
            if (mTxtMinDist.Text != "0") pNodeAttributes.Append(CreateAttribute(apDoc, "MinDist", mTxtMinDist.Text));
            if (mTxtMaxDist.Text != "0") pNodeAttributes.Append(CreateAttribute(apDoc, "MaxDist", mTxtMaxDist.Text));
            if (mTxtMinFreq.Text != "22000") pNodeAttributes.Append(CreateAttribute(apDoc, "MinFreq", mTxtMinFreq.Text));
            if (mTxtMaxFreq.Text != "22000") pNodeAttributes.Append(CreateAttribute(apDoc, "MaxFreq", mTxtMaxFreq.Text));
            if (mTxtMaxListeningDist.Text != "-1") pNodeAttributes.Append(CreateAttribute(apDoc, "MaxListeningDist", mTxtMaxListeningDist.Text));
            // Stores the item's Content text rather than its Tag, so Load's switch must match
            // these display strings exactly.
            string lFilter = (mCBFilter.SelectedValue as ComboBoxItem).Content.ToString();
            if (lFilter != "None") pNodeAttributes.Append(CreateAttribute(apDoc, "FrequencyFilter", lFilter));

            // Each sound row writes itself under pLine in child order, which is also its row
            // order.
            foreach (UIElement child in soundGrid.Children)
            {
                if (child is SoundControl)
                {
                    (child as SoundControl).Save(pLine, apDoc);
                }
            }
        }

        private static string GetAttributeValue(XmlNode apNode, string name, string asDefault)
        {
            // Only a missing attribute falls back to the default. An attribute that is present but
            // empty returns an empty string.
            if (apNode.Attributes[name] == null) return asDefault;
            return apNode.Attributes[name].Value;
        }

        /// <summary>
        /// Expects a fresh control that holds only soundControl1. Every element child after the
        /// first adds a new sound row.
        /// </summary>
        public void Load(XmlNode apNode)
        {
            SoundControl pFirst = null;

            int llCharacter;
            // An unknown id makes GetCharacter's result null, and then no item is added, so the
            // owner box stays as it was.
            if (Int32.TryParse(GetAttributeValue(apNode, "CharacterId", "-1"), out llCharacter))
            {
                ComboBoxItem charItem = new ComboBoxItem();
                charItem.Content = GlobalData.GetCharacter(llCharacter);
                charItem.IsSelected = true;
                if (charItem.Content != null) mOwner.Items.Add(charItem);
            }

            mTxtDirection.Text = GetAttributeValue(apNode, "Direction", "");
            // Each snapshot is taken from the box right after it is filled, which gives HasChanged
            // its baseline.
            msDirection = mTxtDirection.Text;
            mTxtContext.Text = GetAttributeValue(apNode, "Context", "");
            msContext = mTxtContext.Text;
            mTxtResponse.Text = GetAttributeValue(apNode, "InResponseTo", "");
            msResponse = mTxtResponse.Text;

            mTxtCallback.Text = GetAttributeValue(apNode, "Callback", "");
            msCallback = mTxtCallback.Text;
            msComment = GetAttributeValue(apNode, "Comment", "");
            mTxtPrio.Text = GetAttributeValue(apNode, "Prio", "0");
            mCbPlayOnce.IsChecked = GetAttributeValue(apNode, "PlayOnce", "false").ToLower() == "true";

            string Status = GetAttributeValue(apNode, "TextStatus", "Written");
            // The index picked here is the item Save later reads through its Tag, so these indices
            // must follow the combo's item order. Unknown values fall back to Written.
            switch (Status)
            {
                case "Placeholder": mCBTextStatus.SelectedIndex = 0; break;
                case "Written": mCBTextStatus.SelectedIndex = 1; break;
                case "Recordable": mCBTextStatus.SelectedIndex = 2; break;
                case "Shippable": mCBTextStatus.SelectedIndex = 3; break;
                case "ToTranslators": mCBTextStatus.SelectedIndex = 4; break;
                default: mCBTextStatus.SelectedIndex = 1; break;
            }
            // A true "WIP" attribute overrides the stored status and forces Placeholder.
            if (GetAttributeValue(apNode, "WIP", "false").ToLower() == "true")
                mCBTextStatus.SelectedIndex = 0;

            string AudioStatus = GetAttributeValue(apNode, "AudioStatus", "Temp");
            switch (AudioStatus)
            {
                case "Temp": mCBAudioStatus.SelectedIndex = 0; break;
                case "Rerecord": mCBAudioStatus.SelectedIndex = 1; break;
                case "Final": mCBAudioStatus.SelectedIndex = 2; break;
                default: mCBAudioStatus.SelectedIndex = 0; break;
            }
            // A true "Rerecord" attribute overrides AudioStatus and selects Rerecord.
            if (GetAttributeValue(apNode, "Rerecord", "false").ToLower() == "true")
                mCBAudioStatus.SelectedIndex = 1;

            mCBChangeSource.IsChecked = GetAttributeValue(apNode, "ChangeSource", "false").ToLower() == "true";
            mTxtEntity.Text = GetAttributeValue(apNode, "EntitySource", "");
            mTxtMinDist.Text = GetAttributeValue(apNode, "MinDist", "0");
            mTxtMaxDist.Text = GetAttributeValue(apNode, "MaxDist", "0");
            mTxtMinFreq.Text = GetAttributeValue(apNode, "MinFreq", "22000");
            mTxtMaxFreq.Text = GetAttributeValue(apNode, "MaxFreq", "22000");
            mTxtMaxListeningDist.Text = GetAttributeValue(apNode, "MaxListeningDist", "-1");
            // A box holding only a minus sign is turned back into the default -1.
            if (mTxtMaxListeningDist.Text == "-") mTxtMaxListeningDist.Text = "-1";
            string Filter = GetAttributeValue(apNode, "FrequencyFilter", "None");
            switch (Filter)
            {
                // The indices must match the filter combo's item order, since Save writes back the
                // selected item's Content.
                case "Both": mCBFilter.SelectedIndex = 3; break;
                case "Low Pass": mCBFilter.SelectedIndex = 1; break;
                case "High Pass": mCBFilter.SelectedIndex = 2; break;
                default: mCBFilter.SelectedIndex = 0; break;
            }

            //Create text lines for the dialogue
            foreach (XmlNode tokenNode in apNode.ChildNodes)
            {
                // Only element children become sound rows; whitespace and comment nodes are
                // skipped.
                if (tokenNode is XmlElement)
                {
                    if (pFirst == null)
                    {
                        // The first element fills the existing soundControl1, so loading does not
                        // add a row.
                        pFirst = soundControl1;
                    }
                    else
                    {
                        // Each later row is inserted right after the previous one, so the document
                        // order is kept.
                        pFirst = AddSoundControl(pFirst, false);
                    }
                    pFirst.Load(tokenNode);
                }
            }
        }

        /// <summary>
        /// Copies only the character, the play-once flag and the text status; the texts, the audio
        /// status and the sounds stay as they were.
        /// </summary>
        public void Copy(VoiceControl apSrc)
        {
            if (apSrc.mOwner.SelectedItem is ComboBoxItem)
            {
                ComboBoxItem newItem = new ComboBoxItem();
                newItem.IsSelected = true;
                newItem.Content = (apSrc.mOwner.SelectedItem as ComboBoxItem).Content;
                // Clears the list so the copied character is the only selected item, whether or
                // not it is in this control's list.
                mOwner.Items.Clear();
                mOwner.Items.Add(newItem);
            }

            mCbPlayOnce.IsChecked = apSrc.mCbPlayOnce.IsChecked;
            mCBTextStatus.SelectedIndex = apSrc.mCBTextStatus.SelectedIndex;
        }

        /// <summary>
        /// Refreshes the character box, then lets each sound row refresh itself and rebuild its
        /// file name.
        /// </summary>
        public void UpdateComboBoxes(bool abSyncData = false)
        {
            if (!abSyncData)
            {
                // Setting the selection to null and back makes the combo refresh the same item
                // without changing which character is chosen.
                object temp = mOwner.SelectedItem;
                mOwner.SelectedItem = null;
                mOwner.SelectedItem = temp;
            }
            else
            {
                if (mOwner.SelectedItem != null)
                {
                    Character newChar = (mOwner.SelectedItem as ComboBoxItem).Content as Character;
                    if (newChar != null)
                    {
                        // Looks the character up again by mlId so the box holds the current shared
                        // object. If the id is gone, only the refresh is done.
                        Character syncChar = GlobalData.GetCharacter(newChar.mlId);
                        if (syncChar == null)
                        {
                            object temp = mOwner.SelectedItem;
                            mOwner.SelectedItem = null;
                            mOwner.SelectedItem = temp;
                        }
                        else
                        {
                            mOwner.Items.Clear();
                            ComboBoxItem newItem = new ComboBoxItem();
                            newItem.IsSelected = true;
                            newItem.Content = syncChar;
                            mOwner.Items.Clear();
                            mOwner.Items.Add(newItem);
                        }
                    }
                }
            }

            foreach (UIElement child in soundGrid.Children)
            {
                if (child is SoundControl)
                {
                    (child as SoundControl).UpdateComboBoxes(abSyncData);
                }
            }

            UpdateFileName();
        }

        public bool ContainsSubstring(string asString, SearchOptions aOption)
        {
            foreach (UIElement child in soundGrid.Children)
            {
                if ((child is SoundControl)
                    && (child as SoundControl).ContainsSubstring(asString, aOption)) return true;
            }

            return false;
        }

        /// <summary>
        /// Inserts a new sound row after apAfter, optionally copying its data, and keeps each
        /// child's index in Children equal to its grid row.
        /// </summary>
        public SoundControl AddSoundControl(SoundControl apAfter, bool bCopy)
        {
            RowDefinition newRow = new RowDefinition();
            newRow.Height = GridLength.Auto;
            soundGrid.RowDefinitions.Add(newRow);

            SoundControl newControl = new SoundControl();
            // Events from the child are passed on through this control's own RecheckAudioFiles
            // event.
            newControl.RecheckAudioFiles += OnRecheckAudioFiles;
            if (bCopy) newControl.CopyData(apAfter);

            int lIndex = -1;
            // Shifts every child after apAfter down one row. For example, with rows 0, 1 and 2 and
            // apAfter at index 1, the child at row 2 moves to 3 and the new control takes row 2.
            for (int i = 0; i < soundGrid.Children.Count; i++)
            {
                if (apAfter == soundGrid.Children[i])
                {
                    lIndex = i;
                }
                else if (lIndex >= 0)
                {
                    Grid.SetRow(soundGrid.Children[i], Grid.GetRow(soundGrid.Children[i]) + 1);
                }
            }

            newControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            newControl.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            // The left margin of 131 leaves the first grid column clear beside each sound row.
            newControl.Margin = new System.Windows.Thickness(131, 0, 0, 1);
            newControl.Visibility = System.Windows.Visibility.Visible;
            soundGrid.Children.Insert(lIndex + 1, newControl);
            Grid.SetRow(newControl, lIndex + 1);

            // Inserting a row can change file names that are built from a row's position, so every
            // row updates its name.
            UpdateFileName();

            return newControl;
        }

        /// <summary>
        /// Removing the last remaining sound removes the whole dialogue through the enclosing
        /// SubjectControl instead.
        /// </summary>
        public void RemoveControl(SoundControl apControl)
        {
            if (soundGrid.RowDefinitions.Count == 1)
            {
                (App.GetFirstParentOfType(this, typeof(SubjectControl)) as SubjectControl).RemoveDialog(this);
                return;
            }

            int lIndex = -1;
            // Moves each child after the removed one up one row. Since row definitions all use
            // Auto height, dropping the last one is enough.
            for (int i = 0; i < soundGrid.Children.Count; i++)
            {
                if (apControl == soundGrid.Children[i])
                {
                    lIndex = i;
                }
                else if (lIndex >= 0)
                {
                    Grid.SetRow(soundGrid.Children[i], Grid.GetRow(soundGrid.Children[i]) - 1);
                }
            }
            soundGrid.Children.Remove(apControl);
            soundGrid.RowDefinitions.RemoveAt(soundGrid.RowDefinitions.Count - 1);

            UpdateFileName();
        }

        /// <summary>
        /// Accepts digits and control characters such as backspace; an empty string counts as
        /// numeric.
        /// </summary>
        private bool IsTextNumeric(string asText)
        {
            foreach (char lChar in asText.ToCharArray())
            {
                if (!(Char.IsDigit(lChar) || Char.IsControl(lChar)))
                    return false;
            }
            return true;
        }
        
        private void mTxtPlaybacks_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the input handled blocks any composition that contains a non-digit
            // character.
            e.Handled = !IsTextNumeric(e.Text);
        }

        private void mBtnTextToSpeech_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no character, or a voice that cannot be selected, the synthesizer keeps its
            // default voice because the error is ignored.
            Character pCharacter = GetCharacter();
            SpeechSynthesizer pSpeaker = new SpeechSynthesizer();
            if (pCharacter != null)
            {
                try
                {
                    pSpeaker.SelectVoice(pCharacter.msVoice);
                }
                catch (Exception)
                {
                }
            }
            string lsText = "";
            // The sound lines are joined with no separator between them.
            foreach (UIElement child in soundGrid.Children)
            {
                if (child is SoundControl)
                {
                    lsText += (child as SoundControl).GetLine();
                }
            }

            // The speaker is released once it has finished speaking.
            pSpeaker.SpeakCompleted += (s, args) => pSpeaker.Dispose();
            pSpeaker.SpeakAsync(lsText);
        }

        /// <summary>
        /// Counts every SoundControl child; when abChangedOnly is true, it counts only those whose
        /// HasChanged is true.
        /// </summary>
        public int GetSoundNum(bool abChangedOnly = false)
        {
            int llNum = 0;
            foreach (UIElement child in soundGrid.Children)
            {
                if (child is SoundControl)
                {
                    if ((child as SoundControl).HasChanged() || !abChangedOnly) llNum++;
                }
            }
            return llNum;
        }

        /// <summary>
        /// Returns the lIndex-th SoundControl counting from zero. An index past the end, or a
        /// negative one, gives the last control; with no sound rows it gives null. For example,
        /// with three sounds GetSound(5) returns the third.
        /// </summary>
        public SoundControl GetSound(int lIndex)
        {
            SoundControl pSound = null;

            foreach (UIElement child in soundGrid.Children)
            {
                if (child is SoundControl)
                {
                    pSound = child as SoundControl;

                    if (lIndex-- == 0) break;
                }
            }

            return pSound;
        }

        public Character GetCharacter()
        {
            if (mOwner.SelectedItem != null)
                return (mOwner.SelectedItem as ComboBoxItem).Content as Character;
            return null;
        }

    	/// <summary>
    	/// Rebuilds the list from GlobalData each time it opens, so characters added or removed
    	/// elsewhere appear. The old selection is kept by reference, and nothing is selected if
    	/// that character is gone.
    	/// </summary>
    	private void mOwner_DropDownOpened(object sender, EventArgs e)
        {
            Character pCurrentCharacter = null;
            if (mOwner.SelectedItem != null
                && (mOwner.SelectedItem as ComboBoxItem).Content is Character)
            {
                pCurrentCharacter = (mOwner.SelectedItem as ComboBoxItem).Content as Character;
            }

            mOwner.Items.Clear();
            for (int i = 0; i < GlobalData.GetCharacterNum(false); i++)
            {
                ComboBoxItem pItem = new ComboBoxItem();
                pItem.Content = GlobalData.GetCharacterAt(i);
                pItem.IsSelected = (pCurrentCharacter == pItem.Content);
                mOwner.Items.Add(pItem);
            }
        }

        private void mOwner_SelectionChanged(object sender, EventArgs e)
        {
            // Puts in a selected "Select Character" text item so the box never shows as empty;
            // GetCharacter then returns null and Save writes -1.
            if (mOwner.SelectedItem == null)
            {
                ComboBoxItem pItem = new ComboBoxItem();
                pItem.Content = "Select Character";
                pItem.IsSelected = true;
                mOwner.Items.Add(pItem);
            }
            NotifyRecheckAudioFiles();
        }

        public void UpdateFileName()
        {
            // soundGrid is checked for null, so the call does nothing while the grid is not yet
            // assigned.
            if (soundGrid != null)
            {
                foreach (UIElement child in soundGrid.Children)
                {
                    if (child is SoundControl)
                    {
                        (child as SoundControl).UpdateFilename();
                    }
                }
            }
        }

        private void mOwner_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateFileName();
        }


        private void mCBFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void mCBTextStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void mCBAudioStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }


        public void MarkAudioFilesPresent(bool abPresent)
        {
            mbAudioFilesPresent = abPresent;
            // Exactly one of the missing label and the audio status box is visible. Hidden keeps
            // both in the layout, so neither toggle moves anything.
            mLblMissing.Visibility = (!abPresent) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            mCBAudioStatus.Visibility = (abPresent) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }

        // Define an event handler method which will receive notifications. 
        public void OnRecheckAudioFiles()
        {
            // Subscribed to each SoundControl in AddSoundControl, so child notifications come back
            // out through this control's event.
            NotifyRecheckAudioFiles();
        }

        // Define a Notif method which will raise the event:
        public void NotifyRecheckAudioFiles()
        {
            // Safely raise the event for all subscribers
            if (RecheckAudioFiles != null) RecheckAudioFiles();
        }

        private void mCBChangeSource_Checked(object sender, RoutedEventArgs e)
        {
            // Reads IsChecked directly, so the same handler works whether the box was just checked
            // or cleared.
            bool lbEnableOptions = mCBChangeSource.IsChecked == true;
            mTxtEntity.IsEnabled = lbEnableOptions;
            mTxtMinDist.IsEnabled = lbEnableOptions;
            mTxtMaxDist.IsEnabled = lbEnableOptions;
            mTxtMaxListeningDist.IsEnabled = lbEnableOptions;
            mTxtMinFreq.IsEnabled = lbEnableOptions;
            mTxtMaxFreq.IsEnabled = lbEnableOptions;
            mCBFilter.IsEnabled = lbEnableOptions;
            // Marks the Source tab header while the change-source option is on.
            mTabSourceHeader.Style = lbEnableOptions ? this.FindResource("TabItemTextMark") as Style : null;
        }

        private void mTxtCallback_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Trimming keeps a whitespace-only callback from marking the Code tab.
            bool lbCallback= mTxtCallback.Text.Trim().Length > 0;
            mTabCodeHeader.Style = lbCallback ? this.FindResource("TabItemTextMark") as Style : null;
        }

        private void mTxtComment_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void ScriptTab_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any one of the three script boxes holding non-whitespace text marks the Script tab.
            bool lbScript = mTxtDirection.Text.Trim().Length > 0 || mTxtResponse.Text.Trim().Length > 0 || mTxtContext.Text.Trim().Length > 0;
            mTabScriptHeader.Style = lbScript ? this.FindResource("TabItemTextMark") as Style : null;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs only when no real character is selected, and adds each character named "Player"
            // as the selected item. If there is none, the list is left empty.
            if (mOwner.SelectedItem == null || !((mOwner.SelectedItem as ComboBoxItem).Content is Character))
            {
                mOwner.Items.Clear();
                for (int i = 0; i < GlobalData.GetCharacterNum(false); i++)
                {
                    if (GlobalData.GetCharacterAt(i).msName == "Player")
                    {
                        ComboBoxItem pItem = new ComboBoxItem();
                        pItem.Content = GlobalData.GetCharacterAt(i);
                        pItem.IsSelected = true;
                        mOwner.Items.Add(pItem);
                    }
                }
            }
        }

    }

	/// <summary>
	/// Holds data only and has no behavior; mvControls keeps a list of VoiceControl instances
	/// beside the scalar fields.
	/// </summary>
	class VoiceLine
	{
		public int mlCharacter;
		public int mlScene;
		public int mlMaxPlaybacks;
		public string msDialogue;
		public string msDirection;
		public string msCallbackOwner;
		public string msCallbackTrigger;
		public List<VoiceControl> mvControls;
	}
}
