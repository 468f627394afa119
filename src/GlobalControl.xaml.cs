/*
 * Edits the shared GlobalData collections of characters, effects, owners, event scenes and voice
 * scenes through a WPF user control that has one list and one detail group per collection.
 * Window_Loaded fills the lists and, depending on EventSettings, hides either the owner and
 * event-scene controls or the character, effect and voice-scene controls. Picking an entry runs
 * ShowGroup, which records its position in mlSelectedIndex and copies its fields into the detail
 * group. The change handlers then write each edit straight back into the GlobalData entry at that
 * position. The delete, add and rename handlers keep the list items and the GlobalData collections
 * in step, so that a list position and a collection index name the same entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Threading;
using System.Globalization;
using System.Speech.Synthesis;
using System.Speech;

namespace Voicehandler
{
	/// <summary>
	/// Interaction logic for GlobalControl.xaml
	/// </summary>
	public partial class GlobalControl : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Position of the selected entry, used both in the selected ListBox and in the matching
		/// GlobalData collection, or -1 when nothing is selected. Most change handlers return early
		/// on -1, so resetting it stops stray UI events from writing into GlobalData.
		/// </summary>
		int mlSelectedIndex = -1;
        /// <summary>
        /// Chooses which lists Window_Loaded hides. When true, the owner and event-scene controls
        /// stay and the character, effect and voice-scene controls are hidden. When false, it is
        /// the other way round.
        /// </summary>
        public bool EventSettings { get; set; }

		public GlobalControl()
		{
			// Number fields are shown with float.ToString(), which uses the thread culture, and
			// parsed back with CultureInfo.InvariantCulture. With en-US both sides use '.' as the
			// decimal separator, so a value like 0.5 is displayed as "0.5" and parses back to 0.5.
			// This affects only the thread that builds the control.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
			InitializeComponent();
		}

        /// <summary>
        /// Re-runs the full load with null sender and args, which Window_Loaded never reads. The
        /// lists are rebuilt from GlobalData and all selections and detail groups are reset.
        /// </summary>
        public void Clear()
        {
            Window_Loaded(null,null);
        }

		/// <summary>
		/// Resets the view and then rebuilds every list from GlobalData. Item i of each list is
		/// filled from the GetXAt(i) accessor, while ShowGroup and DeleteClick later index the mvX
		/// collections by list position, so both must give entries in the same order.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			mCharacterGroup.Visibility = mSceneGroup0.Visibility = mSceneGroup1.Visibility = mOwnerGroup.Visibility = mEffectGroup.Visibility = Visibility.Hidden;

            mLstEffect.SelectedItem = null;
            mLstCharacter.SelectedItem = null;
            mLstOwner.SelectedItem = null;
            mLstScene0.SelectedItem = null;
            mLstScene1.SelectedItem = null;

            // Only Visibility.Hidden is ever assigned here. Controls hidden by an earlier call are
            // not made visible again by a later call with the other EventSettings value.
            if (!EventSettings)
            {
                mBtnOwner.Visibility = Visibility.Hidden;
                mLstOwner.Visibility = Visibility.Hidden;
                mLblOwner.Visibility = Visibility.Hidden;

                mBtnScene0.Visibility = Visibility.Hidden;
                mLstScene0.Visibility = Visibility.Hidden;
                mLblScene0.Visibility = Visibility.Hidden;
            }
            else
            {
                mBtnScene1.Visibility = Visibility.Hidden;
                mLstScene1.Visibility = Visibility.Hidden;
                mLblScene1.Visibility = Visibility.Hidden;

                mBtnCharacter.Visibility = Visibility.Hidden;
                mLstCharacter.Visibility = Visibility.Hidden;
                mLblCharacter.Visibility = Visibility.Hidden;

                mBtnEffect.Visibility = Visibility.Hidden;
                mLstEffect.Visibility = Visibility.Hidden;
                mLblEffect.Visibility = Visibility.Hidden;
            }

            // Each list is cleared before it is refilled, so calling Clear again does not
            // duplicate items.
            mLstCharacter.Items.Clear();
            for (int i = 0; i < GlobalData.GetCharacterNum(false); ++i)
                mLstCharacter.Items.Add(new ListBoxItem { Content = GlobalData.GetCharacterAt(i) });

            mLstEffect.Items.Clear();
            for (int i = 0; i < GlobalData.GetEffectNum(false); ++i)
                mLstEffect.Items.Add(new ListBoxItem { Content = GlobalData.GetEffectAt(i) });

            mLstOwner.Items.Clear();
            for (int i = 0; i < GlobalData.GetOwnerNum(false); ++i)
                mLstOwner.Items.Add(new ListBoxItem { Content = GlobalData.GetOwnerAt(i) });

            mLstScene0.Items.Clear();
            for (int i = 0; i < GlobalData.GetEventSceneNum(false); ++i)
                mLstScene0.Items.Add(new ListBoxItem { Content = GlobalData.GetEventSceneAt(i) });

            mLstScene1.Items.Clear();
            for (int i = 0; i < GlobalData.GetVoiceSceneNum(false); ++i)
                mLstScene1.Items.Add(new ListBoxItem { Content = GlobalData.GetVoiceSceneAt(i) });
		}

		/// <summary>
		/// Shared SelectionChanged handler for all five lists. The sender tells ShowGroup which
		/// collection the selected index belongs to.
		/// </summary>
		private void ListSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// ShowGroup and DeleteClick set SelectedItem to null on the other lists, which raises
			// this event with only removed items. Returning here keeps those deselections from
			// re-entering ShowGroup.
			if (e.AddedItems.Count == 0)
				return;

			ShowGroup(sender, (sender as ListBox).SelectedIndex);
		}

		/// <summary>
		/// Shows the detail group for the list in apElement and fills it from the GlobalData entry
		/// at alIndex. Every other list is deselected, so only one selection, and one
		/// mlSelectedIndex, exists at a time.
		/// </summary>
		private void ShowGroup(object apElement, int alIndex)
		{
			mCharacterGroup.Visibility = mSceneGroup0.Visibility = mSceneGroup1.Visibility = mOwnerGroup.Visibility = mEffectGroup.Visibility = Visibility.Hidden;

            // The list that raised the event keeps its selection. Clearing it would lose the entry
            // being shown.
            if (apElement != mLstEffect) mLstEffect.SelectedItem = null;
            if (apElement != mLstCharacter) mLstCharacter.SelectedItem = null;
            if (apElement != mLstOwner) mLstOwner.SelectedItem = null;
            if (apElement != mLstScene0) mLstScene0.SelectedItem = null;
            if (apElement != mLstScene1) mLstScene1.SelectedItem = null;

			// This must be set before any text box or combo is filled. Those assignments raise the
			// TextChanged and SelectionChanged handlers, which write into GlobalData at
			// mlSelectedIndex, so a stale index would copy the new entry's values into the
			// previously selected one.
			mlSelectedIndex = alIndex;
			
			if (apElement == mLstCharacter)
			{
                // Show the character group
				mCharacterGroup.Visibility = Visibility.Visible;

                // Get the characteers
                Voicehandler.Character charInfo = GlobalData.mvCharacters[alIndex];

                // Set data
                mTxtCharacter.Text = charInfo.msName;
				mTxtDisplayName.Text = charInfo.msDisplayName;
                mTxtActor.Text = charInfo.msActor;
                mTxtAutoGenFile.Text = charInfo.msAutoGenVoiceFile;
				mTxtAutoGenFreq.Text = charInfo.mfAutoGenVoiceSoundFreq.ToString();
				mCbAutoGen.IsChecked = charInfo.mbAutoGenVoice;
                mb3DSound.IsChecked = charInfo.mb3DSound;
                mCbReverb.IsChecked = charInfo.mbAffectedByReverb;
                mTxtCharVolume.Text = charInfo.mfVolume.ToString();
                mTxtCharReverb.Text = charInfo.mfReverbVolume.ToString();
				mTxtSpeakerSpread.Text = charInfo.mfSpeakerSpread.ToString();
                mTxtEntity.Text = charInfo.msEntitySource;
				mTxtMinDist.Text = charInfo.mfMinDist.ToString();
				mTxtMaxDist.Text = charInfo.mfMaxDist.ToString();
				mTxtMinFreq.Text = charInfo.mfMinFreq.ToString();
				mTxtMaxFreq.Text = charInfo.mfMaxFreq.ToString();
                mTxtMaxListeningDist.Text = charInfo.mfMaxListeningDist.ToString();

                // Set the combo
				switch(charInfo.msFrequencyFilter)
				{
                    // The combo order is fixed by the XAML: 0 is the fallback, 1 is "Low Pass", 2
                    // is "High Pass" and 3 is "Both". Any other string, including null, selects
                    // index 0. If the index actually changes, mCBFilter_SelectionChanged writes
                    // that item's text back into msFrequencyFilter.
                    case "Both": mCBFilter.SelectedIndex = 3; break;
                    case "Low Pass": mCBFilter.SelectedIndex = 1; break;
                    case "High Pass": mCBFilter.SelectedIndex = 2; break;
					default: mCBFilter.SelectedIndex = 0; break;
				}

                // Clear the voices and the types
                mCbVoice.Items.Clear();
                // The voice combo gets only the stored voice as its single selected item. The full
                // list of installed voices is built lazily in mCbVoice_DropDownOpened.
                ComboBoxItem item = new ComboBoxItem();
                item.Content = charInfo.msVoice;
                item.IsSelected = true;
                mCbVoice.Items.Add(item);

			    // Selects the type item whose text equals msEntityType. If no item matches, the
			    // combo keeps whatever it had selected for the previous character.
			    foreach (ComboBoxItem typeCombo in mCbType.Items)
			    {
                    if (typeCombo.Content.ToString() == charInfo.msEntityType)
                    {
                        typeCombo.IsSelected = true;
                        break;
                    }
			    }

                // Disable all if default
                mTxtCharacter.IsEnabled = mTxtAutoGenFile.IsEnabled = mTxtAutoGenFreq.IsEnabled = mCbAutoGen.IsEnabled = mb3DSound.IsEnabled = !charInfo.mbGlobal;
                // Entries flagged mbGlobal cannot be renamed or deleted, and their auto-generation
                // and 3D settings are locked. Volume, distance, frequency and voice fields stay
                // editable.
                mBtnDeleteCharacter.IsEnabled = mBtnEditCharacter.IsEnabled = !charInfo.mbGlobal;

			}
            else if (apElement == mLstOwner)
            {
                mOwnerGroup.Visibility = Visibility.Visible;

                // Owners only expose a name. Global owners lock the name box and the delete and
                // rename buttons.
                Voicehandler.Owner info = GlobalData.mvOwners[alIndex];

                mTxtOwner.Text = info.msName;
                mTxtOwner.IsEnabled = !info.mbGlobal;
                mBtnDeleteOwner.IsEnabled = !info.mbGlobal;
                mBtnEditOwner.IsEnabled = !info.mbGlobal;
            }
			else if (apElement == mLstScene0)
			{
				mSceneGroup0.Visibility = Visibility.Visible;

                // Event scenes are read from mvEventScenes, which is the collection mLstScene0 was
                // filled from in Window_Loaded.
                Voicehandler.Scene info = GlobalData.mvEventScenes[alIndex];

                mTxtScene0.Text = info.msName;
                mTxtScene0.IsEnabled = !info.mbGlobal;
                mBtnDeleteScene0.IsEnabled = !info.mbGlobal;
                mBtnEditScene0.IsEnabled = !info.mbGlobal;
			}
            else if (apElement == mLstScene1)
            {
                mSceneGroup1.Visibility = Visibility.Visible;

                // Voice scenes carry focus priority, volume, reverb and the force-max-volume flag
                // on top of the name. Setting each box triggers its handler, which writes the same
                // value back.
                Voicehandler.Scene sceneInfo = GlobalData.mvVoiceScenes[alIndex];

                mTxtScene1.Text = sceneInfo.msName;
                mTxtFocusPrio.Text = sceneInfo.mlFocusPrio.ToString();
                mTxtScene1.IsEnabled = !sceneInfo.mbGlobal;
                mBtnEditScene1.IsEnabled = !sceneInfo.mbGlobal;
                mBtnDeleteScene1.IsEnabled = !sceneInfo.mbGlobal;
                mTxtSceneVolume.Text = sceneInfo.mfVolume.ToString();
                mTxtSceneReverb.Text = sceneInfo.mfReverbVolume.ToString();
                mCbForceMaxVol.IsChecked = sceneInfo.mbForceMaxVol;
            }
			else if (apElement == mLstEffect)
			{
				mEffectGroup.Visibility = Visibility.Visible;

                // The effect name, start file, end file and voice offset are all locked for global
                // effects, together with the delete and rename buttons.
                Voicehandler.Effect info = GlobalData.mvEffects[alIndex];
                
				mTxtEffect.Text = info.msName;
				mTxtStartEffect.Text = info.msGlobalStartEffectFile;
				mTxtEndEffect.Text = info.msGlobalEndEffectFile;
				mTxtVoiceOffset.Text = info.mfGlobalVoiceOffset.ToString();

                mTxtEffect.IsEnabled = !info.mbGlobal;
                mTxtStartEffect.IsEnabled = !info.mbGlobal;
                mTxtEndEffect.IsEnabled = !info.mbGlobal;
                mTxtVoiceOffset.IsEnabled = !info.mbGlobal;
                mBtnDeleteEffect.IsEnabled = !info.mbGlobal;
                mBtnEditEffect.IsEnabled = !info.mbGlobal;
			}

		}

		/// <summary>
		/// Removes the selected entry after a Yes/No confirmation. The sender picks the collection,
		/// and the same mlSelectedIndex is removed from both GlobalData and the ListBox so that
		/// later positions still match. This relies on mlSelectedIndex belonging to the list whose
		/// delete button was pressed, which holds because only that group is visible.
		/// </summary>
		private void DeleteClick(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show("Deleting this entry affect Events or Subjects that are connected to it. Do you want to continue?", "Are you sure?", MessageBoxButton.YesNo) == MessageBoxResult.No)
				return;

			if (sender == mBtnDeleteCharacter)
			{
                // The entry object is passed to the GlobalData delete method, so the removal is
                // done there rather than by index here.
                GlobalData.DeleteCharacter(GlobalData.mvCharacters[mlSelectedIndex]);
				mLstCharacter.Items.RemoveAt(mlSelectedIndex);
			}
			else if (sender == mBtnDeleteEffect)
			{
                GlobalData.DeleteEffect(GlobalData.mvEffects[mlSelectedIndex]);
				mLstEffect.Items.RemoveAt(mlSelectedIndex);
			}
            else if (sender == mBtnDeleteOwner)
            {
                GlobalData.DeleteOwner(GlobalData.mvOwners[mlSelectedIndex]);
                mLstOwner.Items.RemoveAt(mlSelectedIndex);
            }
            else if (sender == mBtnDeleteScene0)
            {
                GlobalData.DeleteEventScene(GlobalData.mvEventScenes[mlSelectedIndex]);
                mLstScene0.Items.RemoveAt(mlSelectedIndex);
            }
            else if (sender == mBtnDeleteScene1)
            {
                GlobalData.DeleteVoiceScene(GlobalData.mvVoiceScenes[mlSelectedIndex]);
                mLstScene1.Items.RemoveAt(mlSelectedIndex);
            }

            // Removing the item raises SelectionChanged with no added items, which
            // ListSelectionChanged ignores. The selections are cleared explicitly here in any
            // case.
            mLstEffect.SelectedItem = null;
            mLstCharacter.SelectedItem = null;
            mLstOwner.SelectedItem = null;
            mLstScene0.SelectedItem = null;
            mLstScene1.SelectedItem = null;

			mCharacterGroup.Visibility = mSceneGroup0.Visibility = mSceneGroup1.Visibility = mOwnerGroup.Visibility = mEffectGroup.Visibility = Visibility.Hidden;

			// Resetting to -1 makes the guarded change handlers ignore events from the now-hidden
			// controls.
			mlSelectedIndex = -1;
		}

		private void mBtnOwner_Click(object sender, RoutedEventArgs e)
		{
            // SettingMessageBox.Show returns an object, and the 'as' cast yields null on cancel or
            // on a different type, in which case nothing is added.
            Owner owner = SettingMessageBox.Show(SettingMessageBoxType.Owner) as Owner;

			if(owner != null)
			{
                ListBoxItem item = new ListBoxItem();
                item.Content = owner;
				// Items.Add returns the new item's position. Selecting it raises
				// ListSelectionChanged, and ShowGroup then reads mvOwners at that same position,
				// so the new owner must also sit at the end of that collection.
				mLstOwner.SelectedIndex = mLstOwner.Items.Add(item);
			}
		}

        /// <summary>
        /// Adds an event scene the same way as an owner. The new list item is selected, and
        /// ShowGroup then reads mvEventScenes at its position.
        /// </summary>
        private void mBtnScene0_Click(object sender, RoutedEventArgs e)
		{
            Scene scene = SettingMessageBox.Show(SettingMessageBoxType.EventScene) as Scene;

			if(scene != null)
			{
				ListBoxItem item = new ListBoxItem();
				item.Content = scene;
				mLstScene0.SelectedIndex = mLstScene0.Items.Add(item);
			}
		}
        /// <summary>
        /// Adds a voice scene to mLstScene1 and selects it, so ShowGroup reads mvVoiceScenes at the
        /// same position.
        /// </summary>
        private void mBtnScene1_Click(object sender, RoutedEventArgs e)
		{
            Scene scene = SettingMessageBox.Show(SettingMessageBoxType.VoiceScene) as Scene;

			if(scene != null)
			{
				ListBoxItem item = new ListBoxItem();
				item.Content = scene;
				mLstScene1.SelectedIndex = mLstScene1.Items.Add(item);
			}
		}

		/// <summary>
		/// Adds a character to the end of the list and selects it, which opens the character group
		/// for it through ShowGroup.
		/// </summary>
		private void mBtnCharacter_Click(object sender, RoutedEventArgs e)
		{
            Character character = SettingMessageBox.Show(SettingMessageBoxType.Character) as Character;

			if(character != null)
			{
				ListBoxItem item = new ListBoxItem();
				item.Content = character;
				mLstCharacter.SelectedIndex = mLstCharacter.Items.Add(item);
			}
		}

		/// <summary>
		/// Adds an effect to the end of the list and selects it, which shows its fields through
		/// ShowGroup.
		/// </summary>
		private void mBtnEffect_Click(object sender, RoutedEventArgs e)
		{
            Effect effect = SettingMessageBox.Show(SettingMessageBoxType.Effect) as Effect;

			if(effect != null)
			{
				ListBoxItem item = new ListBoxItem();
				item.Content = effect;
				mLstEffect.SelectedIndex = mLstEffect.Items.Add(item);
			}
		}

		/// <summary>
		/// Accepts a string when every character is a digit, a control character or punctuation.
		/// For example "12.5" and "-3" pass, because '.' and '-' are punctuation, but "1e5" and
		/// "+2" fail, because 'e' is a letter and '+' is a math symbol. An empty string passes.
		/// </summary>
		private bool IsTextNumeric(string asText)
		{
			char []avText = asText.ToCharArray();
			foreach(char acText in avText)
			{
				if(!char.IsDigit(acText) && !char.IsControl(acText) && !char.IsPunctuation(acText))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Stores the checkbox state for the selected character. The same handler is presumably
		/// wired to both Checked and Unchecked, since it reads IsChecked rather than assuming true.
		/// </summary>
		private void mCbAutoGen_Checked(object sender, RoutedEventArgs e)
		{
			GlobalData.mvCharacters[mlSelectedIndex].mbAutoGenVoice = mCbAutoGen.IsChecked.Value;
		}

		private void mTxtAutoGenFreq_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Setting Handled to true discards the typed text, so only characters allowed by
			// IsTextNumeric reach the box. The TryParse in the TextChanged handler is what finally
			// decides whether a value is stored.
			e.Handled = !IsTextNumeric(e.Text);
		}

		private void mTxtAutoGenFreq_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (mlSelectedIndex == -1)
				return;

			float lfAutoGenFreq = 1;

			// Nothing is written when parsing fails, so the character keeps its last good value
			// while the box holds partial input such as "-". The initial 1 is overwritten by
			// TryParse and is not used as a fallback.
			if (Single.TryParse(mTxtAutoGenFreq.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lfAutoGenFreq))
				GlobalData.mvCharacters[mlSelectedIndex].mfAutoGenVoiceSoundFreq = lfAutoGenFreq;
		}

		/// <summary>
		/// Copies the file name text straight into the selected character without any parsing.
		/// </summary>
		private void mTxtAutoGenFile_TextChanged(object sender, TextChangedEventArgs e)
		{
			GlobalData.mvCharacters[mlSelectedIndex].msAutoGenVoiceFile = mTxtAutoGenFile.Text;
		}

		private void mTxtStartEffect_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Runs on every text change, including when ShowGroup fills the box and when the
			// browse button sets a file name.
			GlobalData.mvEffects[mlSelectedIndex].msGlobalStartEffectFile = mTxtStartEffect.Text;
		}

		private void mTxtEndEffect_TextChanged(object sender, TextChangedEventArgs e)
		{
			GlobalData.mvEffects[mlSelectedIndex].msGlobalEndEffectFile = mTxtEndEffect.Text;
		}

		private void mTxtVoiceOffset_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Uses the same character filter as the auto-generation frequency box.
			e.Handled = !IsTextNumeric(e.Text);
		}

		private void mTxtVoiceOffset_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (mlSelectedIndex == -1)
				return;

			float lfVoiceOffset = 1;

			// Parses with the invariant culture, so "0.25" stores 0.25f. Unparsable text leaves
			// the effect's offset unchanged.
			if (Single.TryParse(mTxtVoiceOffset.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out lfVoiceOffset))
				GlobalData.mvEffects[mlSelectedIndex].mfGlobalVoiceOffset = lfVoiceOffset;
		}

		/// <summary>
		/// Renames the selected character as the user types and refreshes its list item.
		/// </summary>
		private void mTxtCharacter_TextChanged(object sender, TextChangedEventArgs e)
		{
            GlobalData.mvCharacters[mlSelectedIndex].msName = mTxtCharacter.Text;

            // Assigning the same object back to Content would not register as a change, so Content
            // is cleared first. That forces the ListBoxItem to redraw the entry with its new name.
            if (mLstCharacter.SelectedItem != null)
            {
                (mLstCharacter.SelectedItem as ListBoxItem).Content = null;
                (mLstCharacter.SelectedItem as ListBoxItem).Content = GlobalData.mvCharacters[mlSelectedIndex];
            }
		}

		/// <summary>
		/// Copies the display name straight into the selected character.
		/// </summary>
		private void mTxtDisplayName_TextChanged(object sender, TextChangedEventArgs e)
		{
			GlobalData.mvCharacters[mlSelectedIndex].msDisplayName = mTxtDisplayName.Text;
		}

		private void textBox2_TextChanged(object sender, TextChangedEventArgs e)
		{
            // Stores the actor text of the selected character. The handler's name does not match
            // the text box it reads.
            GlobalData.mvCharacters[mlSelectedIndex].msActor = mTxtActor.Text;
		}

		private void mTxtScene0_TextChanged(object sender, TextChangedEventArgs e)
		{
            // Same rename-and-refresh pattern as for characters, applied to the event scene list.
            GlobalData.mvEventScenes[mlSelectedIndex].msName = mTxtScene0.Text;

            if (mLstScene0.SelectedItem != null)
            {
                (mLstScene0.SelectedItem as ListBoxItem).Content = null;
                (mLstScene0.SelectedItem as ListBoxItem).Content = GlobalData.mvEventScenes[mlSelectedIndex];
            }
		}

		private void mTxtScene1_TextChanged(object sender, TextChangedEventArgs e)
		{
            // Same rename-and-refresh pattern, applied to the voice scene list.
            GlobalData.mvVoiceScenes[mlSelectedIndex].msName = mTxtScene1.Text;

            if (mLstScene1.SelectedItem != null)
            {
                (mLstScene1.SelectedItem as ListBoxItem).Content = null;
                (mLstScene1.SelectedItem as ListBoxItem).Content = GlobalData.mvVoiceScenes[mlSelectedIndex];
            }
		}

		private void mTxtOwner_TextChanged(object sender, TextChangedEventArgs e)
		{
            // Same rename-and-refresh pattern, applied to the owner list.
            GlobalData.mvOwners[mlSelectedIndex].msName = mTxtOwner.Text;

            if (mLstOwner.SelectedItem != null)
            {
                (mLstOwner.SelectedItem as ListBoxItem).Content = null;
                (mLstOwner.SelectedItem as ListBoxItem).Content = GlobalData.mvOwners[mlSelectedIndex];
            }
		}

		private void mTxtEffect_TextChanged(object sender, TextChangedEventArgs e)
		{
            // Same rename-and-refresh pattern, applied to the effect list.
            GlobalData.mvEffects[mlSelectedIndex].msName = mTxtEffect.Text;

            if (mLstEffect.SelectedItem != null)
            {
                (mLstEffect.SelectedItem as ListBoxItem).Content = null;
                (mLstEffect.SelectedItem as ListBoxItem).Content = GlobalData.mvEffects[mlSelectedIndex];
            }
		}

		/// <summary>
		/// Shared handler for the five rename buttons, dispatched on the sender. Each branch asks
		/// for a new name through SettingMessageBox.ShowEdit, seeded with the current text. A null,
		/// empty or whitespace result cancels the rename.
		/// </summary>
		private void mBtnEditCharacter_Click(object sender, RoutedEventArgs e)
		{
			if (sender == mBtnEditCharacter)
			{
                string newName = SettingMessageBox.ShowEdit(SettingMessageBoxType.Character, "Character Name", mTxtCharacter.Text);

				if(string.IsNullOrWhiteSpace(newName))
					return;
				
				// Looks up an owner that has the character's old name and renames it too, which
				// keeps a same-named owner and character paired. The lookup must use
				// mTxtCharacter.Text before that text is replaced below.
				Owner owner = GlobalData.GetOwner(mTxtCharacter.Text,false);

				if(owner != null)
					owner.msName = newName;

				// GlobalData is updated before the text box. Setting Text then raises
				// mTxtCharacter_TextChanged, which writes the same name again and refreshes the
				// list item.
				GlobalData.mvCharacters[mlSelectedIndex].msName = newName;
				mTxtCharacter.Text = newName;

                if (mLstCharacter.SelectedItem != null)
                {
                    (mLstCharacter.SelectedItem as ListBoxItem).Content = null;
                    (mLstCharacter.SelectedItem as ListBoxItem).Content = GlobalData.mvCharacters[mlSelectedIndex];
                }
			}
			else if (sender == mBtnEditEffect)
			{
                string newName = SettingMessageBox.ShowEdit(SettingMessageBoxType.Effect, "Effect Name", mTxtEffect.Text);

                if (string.IsNullOrWhiteSpace(newName))
                    return;

				GlobalData.mvEffects[mlSelectedIndex].msName = newName;
				mTxtEffect.Text = newName;

                if (mLstEffect.SelectedItem != null)
                {
                    (mLstEffect.SelectedItem as ListBoxItem).Content = null;
                    (mLstEffect.SelectedItem as ListBoxItem).Content = GlobalData.mvEffects[mlSelectedIndex];
                }
			}
			else if (sender == mBtnEditOwner)
			{
                string newName = SettingMessageBox.ShowEdit(SettingMessageBoxType.Owner, "Owner Name", mTxtOwner.Text);

                if (string.IsNullOrWhiteSpace(newName))
                    return;
				
				// The mirror of the character case: a character with the owner's old name is
				// renamed along with the owner.
				Character character = GlobalData.GetCharacter(mTxtOwner.Text,false);

				if(character != null)
					character.msName = newName;

				GlobalData.mvOwners[mlSelectedIndex].msName = newName;
				mTxtOwner.Text = newName;

                if (mLstOwner.SelectedItem != null)
                {
                    (mLstOwner.SelectedItem as ListBoxItem).Content = null;
                    (mLstOwner.SelectedItem as ListBoxItem).Content = GlobalData.mvOwners[mlSelectedIndex];
                }

            }
			else if (sender == mBtnEditScene0)
			{
                string newName = SettingMessageBox.ShowEdit(SettingMessageBoxType.EventScene, "Scene Name", mTxtScene0.Text);

				if(string.IsNullOrWhiteSpace(newName))
					return;
				
				// Looks up a voice scene with the event scene's old name and renames it too,
				// before the event scene itself is updated.
				Scene scene = GlobalData.GetVoiceScene(mTxtScene0.Text,false);

				if(scene != null)
					scene.msName = newName;

                GlobalData.mvEventScenes[mlSelectedIndex].msName = newName;
				mTxtScene0.Text = newName;

				if(mLstScene0.SelectedItem != null)
				{
					(mLstScene0.SelectedItem as ListBoxItem).Content = null;
					(mLstScene0.SelectedItem as ListBoxItem).Content = GlobalData.mvEventScenes[mlSelectedIndex];
				}
			}
            else if (sender == mBtnEditScene1)
            {
                string newName = SettingMessageBox.ShowEdit(SettingMessageBoxType.VoiceScene, "Scene Name", mTxtScene1.Text);

                if (string.IsNullOrWhiteSpace(newName))
                    return;

                // Looks up an event scene with the voice scene's old name and renames it as well.
                Scene scene = GlobalData.GetEventScene(mTxtScene1.Text,false);

                if(scene != null)
                    scene.msName = newName;

                GlobalData.mvVoiceScenes[mlSelectedIndex].msName = newName;
                mTxtScene1.Text = newName;

                if (mLstScene1.SelectedItem != null)
                {
                    (mLstScene1.SelectedItem as ListBoxItem).Content = null;
                    (mLstScene1.SelectedItem as ListBoxItem).Content = GlobalData.mvVoiceScenes[mlSelectedIndex];
                }
            }
		}

		private void mTxtFocusPrio_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (mlSelectedIndex == -1)
				return;

			int focusPrio = 0;

			// Parses the focus priority as an integer with the thread culture. Text such as "2.5"
			// fails and leaves the stored priority unchanged.
			if (int.TryParse(mTxtFocusPrio.Text, out focusPrio))
				GlobalData.mvVoiceScenes[mlSelectedIndex].mlFocusPrio = focusPrio;
		}

        /// <summary>
        /// Stores the force-max-volume flag for the selected voice scene, reading IsChecked so one
        /// handler serves both checked and unchecked.
        /// </summary>
        private void mCbForceMaxVol_Checked(object sender, RoutedEventArgs e)
		{
			if (mlSelectedIndex == -1)
				return;

			GlobalData.mvVoiceScenes[mlSelectedIndex].mbForceMaxVol = mCbForceMaxVol.IsChecked.Value;
		}

        /// <summary>
        /// Rebuilds the voice list each time the drop-down opens. "Default" comes first, followed
        /// by the names of enabled installed System.Speech voices. The current choice is appended
        /// if it is not among them, so a saved voice that is not installed is kept and stays
        /// selected. For example, a saved "X" with voices A and B gives Default, A, B, X.
        /// </summary>
        private void mCbVoice_DropDownOpened(object sender, EventArgs e)
        {
            List<string> lastVoices = new List<string>();

            // Add default
            lastVoices.Add("Default");

            // Create speech synth
            SpeechSynthesizer synth = new SpeechSynthesizer();

            // Go through the voices
            foreach (InstalledVoice voice in synth.GetInstalledVoices())
            {
                if (voice.Enabled == false)
                    continue;

                // Add the voice
                lastVoices.Add(voice.VoiceInfo.Name);
            }
            // Disposed as soon as the names are collected. The synthesizer is only used to
            // enumerate voices.
            synth.Dispose();

            // Read before the items are cleared, because clearing removes the selection. If no
            // ComboBoxItem is selected, the fallback is "Default".
            string item = "";

            // Get the original item
            if (mCbVoice.SelectedItem is ComboBoxItem)
                item = (mCbVoice.SelectedItem as ComboBoxItem).Content.ToString();
            else
                item = "Default";

            // Add the voice if it didnt exist before
            if (!lastVoices.Contains(item))
                lastVoices.Add(item);

            // Clearing raises mCbVoice_SelectionChanged with no selected item, so nothing is
            // written. Re-adding the matching item with IsSelected set selects it again, and the
            // same voice name is written back.
            mCbVoice.Items.Clear();

            // Add the voices
            foreach (string voice in lastVoices)
            {
                ComboBoxItem i = new ComboBoxItem();
                i.Content = voice;
                if (voice == item)
                    i.IsSelected = true;
                mCbVoice.Items.Add(i);
            }
            
        }

        /// <summary>
        /// Stores the selected item's text as the character's voice, so "Default" is saved as that
        /// literal string.
        /// </summary>
        private void mCbVoice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mlSelectedIndex == -1)
                return;

            // Set the voice
            if(mCbVoice.SelectedItem is ComboBoxItem)
                GlobalData.mvCharacters[mlSelectedIndex].msVoice = (mCbVoice.SelectedItem as ComboBoxItem).Content.ToString();
        }

        /// <summary>
        /// Browses for the start effect file and keeps only its file name, without the folder.
        /// Setting the text raises mTxtStartEffect_TextChanged, which stores it on the selected
        /// effect.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {

            Microsoft.Win32.OpenFileDialog fileDlg = new Microsoft.Win32.OpenFileDialog();
            fileDlg.DefaultExt = ".snt";

            fileDlg.Filter =
                "All Effect Files|*.ogg;*.wav;*.mp3;*.snt"
                    + "|Sound File|*.ogg;*.wav;*.mp3"
                    + "|Sound Effect Files|*.snt";

            if (fileDlg.ShowDialog() == true)
            {
                mTxtStartEffect.Text = Path.GetFileName(fileDlg.FileName);
            }

        }

        /// <summary>
        /// Browses for the end effect file in the same way as the start file, with the same
        /// filters. Only the file name is kept.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog fileDlg = new Microsoft.Win32.OpenFileDialog();
            fileDlg.DefaultExt = ".snt";

            fileDlg.Filter =
                "All Effect Files|*.ogg;*.wav;*.mp3;*.snt"
                    + "|Sound File|*.ogg;*.wav;*.mp3"
                    + "|Sound Effect Files|*.snt";

            if (fileDlg.ShowDialog() == true)
            {
                mTxtEndEffect.Text = Path.GetFileName(fileDlg.FileName);
            }
        }

        private void mb3DSound_Checked(object sender, RoutedEventArgs e)
        {
            // Checks both ends of the range, so the flag is written only while mlSelectedIndex
            // points into mvCharacters.
            if (mlSelectedIndex > -1 && mlSelectedIndex < GlobalData.mvCharacters.Count)
                GlobalData.mvCharacters[mlSelectedIndex].mb3DSound = mb3DSound.IsChecked.Value;
        }

        private void mCbReverb_Checked(object sender, RoutedEventArgs e)
        {
            // Uses the same range check as the 3D flag before storing the reverb flag.
            if (mlSelectedIndex > -1 && mlSelectedIndex < GlobalData.mvCharacters.Count)
                GlobalData.mvCharacters[mlSelectedIndex].mbAffectedByReverb = mCbReverb.IsChecked.Value;
        }

        private void mCbType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Falls back to "World" when no ComboBoxItem is selected, so msEntityType always
            // receives a string.
            if (mlSelectedIndex > -1 && mlSelectedIndex < GlobalData.mvCharacters.Count)
                GlobalData.mvCharacters[mlSelectedIndex].msEntityType = mCbType.SelectedItem is ComboBoxItem ? (mCbType.SelectedItem as ComboBoxItem).Content.ToString() : "World";
        }

        private void mTxtCharVolume_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mlSelectedIndex == -1)
                return;

            float volume = 1;

            // Invariant parsing: "0.8" stores 0.8f. Failed parses leave the volume unchanged, and
            // the initial 1 is never stored.
            if (Single.TryParse(mTxtCharVolume.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out volume))
                GlobalData.mvCharacters[mlSelectedIndex].mfVolume = volume;
        }

        private void mTxtCharReverb_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mlSelectedIndex == -1)
                return;

            float volume = 1;

            // Stores the character's reverb volume with the same parsing rules as its volume.
            if (Single.TryParse(mTxtCharReverb.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out volume))
                GlobalData.mvCharacters[mlSelectedIndex].mfReverbVolume = volume;
        }

        private void mTxtSceneVolume_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mlSelectedIndex == -1)
                return;

            float volume = 1;

            // Writes to mvVoiceScenes at mlSelectedIndex. This box is in the voice-scene group, so
            // the index refers to mLstScene1.
            if (Single.TryParse(mTxtSceneVolume.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out volume))
                GlobalData.mvVoiceScenes[mlSelectedIndex].mfVolume = volume;
        }

        private void mTxtSceneReverb_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mlSelectedIndex == -1)
                return;

            float volume = 1;

            // Stores the voice scene's reverb volume with the same invariant parsing and
            // keep-on-failure rule.
            if (Single.TryParse(mTxtSceneReverb.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out volume))
                GlobalData.mvVoiceScenes[mlSelectedIndex].mfReverbVolume = volume;
        }

        private void mTxtSpeakerSpread_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mlSelectedIndex == -1)
                return;

            // The initial 40 is replaced by TryParse whether or not parsing succeeds, and it is
            // only stored on success, so it never acts as a default.
            float spread = 40;

            if (Single.TryParse(mTxtSpeakerSpread.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out spread))
                GlobalData.mvCharacters[mlSelectedIndex].mfSpeakerSpread = spread;
        }

        private void mTxtEntity_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mlSelectedIndex == -1)
                return;

            // Copies the entity source text directly, with no parsing.
            GlobalData.mvCharacters[mlSelectedIndex].msEntitySource = mTxtEntity.Text;
        }

        private void mTxtMinDist_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (mlSelectedIndex == -1)
				return;

			float dist = 0;

			// The minimum and maximum distance are stored separately. No ordering between them is
			// checked here.
			if (Single.TryParse(mTxtMinDist.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out dist))
				GlobalData.mvCharacters[mlSelectedIndex].mfMinDist = dist;
		}

		private void mTxtMaxDist_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (mlSelectedIndex == -1)
				return;

			float dist = 0;

			// Stores the maximum distance with the same parsing and keep-on-failure rule as the
			// minimum.
			if (Single.TryParse(mTxtMaxDist.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out dist))
				GlobalData.mvCharacters[mlSelectedIndex].mfMaxDist = dist;
		}

		private void mTxtMinFreq_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (mlSelectedIndex == -1)
				return;

			// Like the other numeric boxes, this stores only successfully parsed text. The initial
			// 22000 is never written.
			float freq = 22000;

			if (Single.TryParse(mTxtMinFreq.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out freq))
				GlobalData.mvCharacters[mlSelectedIndex].mfMinFreq = freq;
		}

		private void mTxtMaxFreq_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (mlSelectedIndex == -1)
				return;

			// Stores the maximum frequency with the same rule as the minimum frequency.
			float freq = 22000;

			if (Single.TryParse(mTxtMaxFreq.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out freq))
				GlobalData.mvCharacters[mlSelectedIndex].mfMaxFreq = freq;
		}

		private void mCBFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (mlSelectedIndex == -1)
				return;

            // With ComboBoxItem children and no SelectedValuePath, SelectedValue is the selected
            // item itself. Its text, for example "Low Pass", is what ShowGroup's switch maps back
            // to an index.
            GlobalData.mvCharacters[mlSelectedIndex].msFrequencyFilter = (mCBFilter.SelectedValue as ComboBoxItem).Content.ToString();
		}

		private void mTxtMaxListeningDist_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (mlSelectedIndex == -1)
				return;

			// Stores the maximum listening distance. As with the other fields, the initial -1 is
			// not used when parsing fails.
			float dist = -1;

			if (Single.TryParse(mTxtMaxListeningDist.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out dist))
				GlobalData.mvCharacters[mlSelectedIndex].mfMaxListeningDist = dist;
		}

		private void mPlayWhilePaused_Checked(object sender, RoutedEventArgs e)
		{
			// Returns early when nothing is selected.
			if (mlSelectedIndex == -1)
				return;
		}
	}
}
