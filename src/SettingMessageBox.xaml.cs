/*
 * A modal dialog that either creates a new settings record (character, effect, event scene, voice
 * scene or owner) from its input fields, or edits one name string. Show and ShowEdit build the
 * window, call SetMessageType or SetEditType to pick which input group is visible, then block on
 * ShowDialog. The OK and Cancel handlers set Result and close the window, and the static methods
 * read Result once ShowDialog returns. Only after OK does Show ask GlobalData for a new record and
 * copy the fields into it, using defaults for numbers that fail to parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Voicehandler
{
	/// <summary>
	/// Picks the visible input group, the GlobalData list Show adds to, and the duplicate check
	/// Ok_Click runs.
	/// </summary>
	public enum SettingMessageBoxType
	{
		Character,
		Effect,
		EventScene,
		VoiceScene,
		Owner
	}

	/// <summary>
	/// Interaction logic for SettingMessageBox.xaml
	/// </summary>
	public partial class SettingMessageBox : Window
	{
		/// <summary>
		/// Keeps its default value, None, if the window is closed from its title bar, so callers
		/// treat that the same as Cancel.
		/// </summary>
		public MessageBoxResult Result { get; set; }

		/// <summary>
		/// True after SetEditType, which makes Ok_Click check mTxtContent instead of the
		/// type-specific name box.
		/// </summary>
		public bool EditMode { get; set; }

		public SettingMessageBoxType Type { get; set; }

		/// <summary>
		/// Text at the start of an edit, so Ok_Click can accept an unchanged name instead of
		/// reporting it as a duplicate.
		/// </summary>
		public string OriginalText { get; set; }

		public SettingMessageBox()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows exactly the one group that matches aType and hides the edit group, putting the
		/// dialog into create mode.
		/// </summary>
		public void SetMessageType(SettingMessageBoxType aType)
		{
			mOwnerGroup.Visibility = (aType == SettingMessageBoxType.Owner) ? Visibility.Visible : Visibility.Collapsed;
			mEffectGroup.Visibility = (aType == SettingMessageBoxType.Effect) ? Visibility.Visible : Visibility.Collapsed;
			mSceneGroup0.Visibility = (aType == SettingMessageBoxType.EventScene) ? Visibility.Visible : Visibility.Collapsed;
            mSceneGroup1.Visibility = (aType == SettingMessageBoxType.VoiceScene) ? Visibility.Visible : Visibility.Collapsed;
			mCharacterGroup.Visibility = (aType == SettingMessageBoxType.Character) ? Visibility.Visible : Visibility.Collapsed;
            mEditGroup.Visibility = Visibility.Collapsed;
			EditMode = false;

			Type = aType;
		}

		/// <summary>
		/// Hides every type group and shows only the single text edit box; Type is still stored so
		/// Ok_Click knows which list to check for duplicates.
		/// </summary>
		public void SetEditType(SettingMessageBoxType aType, string asName, string asContent)
		{
			mOwnerGroup.Visibility = Visibility.Collapsed;
			mEffectGroup.Visibility = Visibility.Collapsed;
			mSceneGroup0.Visibility = Visibility.Collapsed;
            mSceneGroup1.Visibility = Visibility.Collapsed;
			mCharacterGroup.Visibility = Visibility.Collapsed;
			mEditGroup.Visibility = Visibility.Visible;

			mEditGroup.Header = asName;
			mTxtContent.Text = asContent;

			EditMode = true;
			OriginalText = asContent;

			Type = aType;
		}

		/// <summary>
		/// Returns the edited text on OK and an empty string otherwise, so a cancel and a cleared,
		/// confirmed field look the same to the caller.
		/// </summary>
		public static string ShowEdit(SettingMessageBoxType aType, string asName, string asContent)
		{
			SettingMessageBox lSmbbox = new SettingMessageBox();
			lSmbbox.SetEditType(aType, asName, asContent);

			lSmbbox.ShowDialog();

			if (lSmbbox.Result == MessageBoxResult.OK)
			{
				return lSmbbox.mTxtContent.Text;
			}

			return "";
		}

		/// <summary>
		/// Returns the new Character, Effect, Scene or Owner, or null on cancel or close; because
		/// GlobalData creates the record only after OK, cancelling adds nothing.
		/// </summary>
		public static object Show(SettingMessageBoxType aType)
		{
			SettingMessageBox lSmbBox = new SettingMessageBox();
			lSmbBox.SetMessageType(aType);

			lSmbBox.ShowDialog();

			if (lSmbBox.Result == MessageBoxResult.OK)
			{
                switch (aType)
                {
                    case SettingMessageBoxType.Character:
						Character lCharacter = GlobalData.AddCharacter();
						lCharacter.msName = lSmbBox.mTxtCharacter.Text;
						lCharacter.msDisplayName = lSmbBox.mTxtDisplayName.Text;
						lCharacter.msActor = lSmbBox.mTxtActor.Text;
						lCharacter.mbAutoGenVoice = lSmbBox.mCbAutoGen.IsChecked.Value;
						lCharacter.mb3DSound = (lSmbBox.mb3DSound.IsChecked == true);
						lCharacter.mbAffectedByReverb = (lSmbBox.mCbReverb.IsChecked == true);
						lCharacter.msAutoGenVoiceFile = lSmbBox.mTxtAutoGenFile.Text;
						// When no ComboBoxItem is selected, the voice falls back to "Default" and
						// the entity type to "World".
						lCharacter.msVoice = (lSmbBox.mCbVoice.SelectedItem is ComboBoxItem) ? (lSmbBox.mCbVoice.SelectedItem as ComboBoxItem).Content.ToString() : "Default";
						lCharacter.msEntityType = (lSmbBox.mCbType.SelectedItem is ComboBoxItem) ? (lSmbBox.mCbType.SelectedItem as ComboBoxItem).Content.ToString() : "World";
						lCharacter.msEntitySource = lSmbBox.mTxtEntity.Text;
						
						// TryParse writes straight into the record's field and leaves 0 there on
						// failure, so each if-block puts back the field's own default; for
						// example, "abc" here gives 1.0. Parsing uses the current culture, so the
						// decimal separator follows the system settings.
						if (!float.TryParse(lSmbBox.mTxtAutoGenFreq.Text, out lCharacter.mfAutoGenVoiceSoundFreq))
						{
							lCharacter.mfAutoGenVoiceSoundFreq = 1.0f;
						}
						if (!float.TryParse(lSmbBox.mTxtCharVolume.Text, out lCharacter.mfVolume))
						{
							lCharacter.mfVolume = 1.0f;
						}
						if (!float.TryParse(lSmbBox.mTxtCharReverb.Text, out lCharacter.mfReverbVolume))
						{
							lCharacter.mfReverbVolume = 1.0f;
						}
						if (!float.TryParse(lSmbBox.mTxtSpeakerSpread.Text, out lCharacter.mfSpeakerSpread))
						{
							lCharacter.mfSpeakerSpread = 40.0f;
						}
						if (!float.TryParse(lSmbBox.mTxtMinDist.Text, out lCharacter.mfMinDist))
						{
							lCharacter.mfMinDist = 0.0f;
						}
						if (!float.TryParse(lSmbBox.mTxtMaxDist.Text, out lCharacter.mfMaxDist))
						{
							lCharacter.mfMaxDist = 0.0f;
						}
						if (!float.TryParse(lSmbBox.mTxtMinFreq.Text, out lCharacter.mfMinFreq))
						{
							lCharacter.mfMinFreq = 22000.0f;
						}
						if (!float.TryParse(lSmbBox.mTxtMaxFreq.Text, out lCharacter.mfMaxFreq))
						{
							lCharacter.mfMaxFreq = 22000.0f;
						}
						if (!float.TryParse(lSmbBox.mTxtMaxListeningDist.Text, out lCharacter.mfMaxListeningDist))
						{
							lCharacter.mfMaxListeningDist = -1.0f;
						}
						lCharacter.msFrequencyFilter = (lSmbBox.mCBFilter.SelectedValue as ComboBoxItem).Content.ToString();
						return lCharacter;
					case SettingMessageBoxType.Effect:
						Effect lEffect = GlobalData.AddEffect();
						lEffect.msName = lSmbBox.mTxtEffect.Text;
						lEffect.msGlobalStartEffectFile = lSmbBox.mTxtStartEffect.Text;
						lEffect.msGlobalEndEffectFile = lSmbBox.mTxtEndEffect.Text;

						if (!float.TryParse(lSmbBox.mTxtVoiceOffset.Text, out lEffect.mfGlobalVoiceOffset))
						{
							lEffect.mfGlobalVoiceOffset = 0;
						}
						return lEffect;
					case SettingMessageBoxType.EventScene:
						Scene lScene = GlobalData.AddEventScene();
						lScene.msName = lSmbBox.mTxtScene0.Text;
						return lScene;
                    case SettingMessageBoxType.Owner:
						Owner lOwner = GlobalData.AddOwner();
						lOwner.msName = lSmbBox.mTxtOwner.Text;
						return lOwner;
                    case SettingMessageBoxType.VoiceScene:
                        Scene lScene1 = GlobalData.AddVoiceScene();
                        lScene1.msName = lSmbBox.mTxtScene1.Text;

						// Same parse-or-default pattern; a focus priority that isn't a whole
						// number becomes 0.
						if (!int.TryParse(lSmbBox.mTxtFocusPrio.Text, out lScene1.mlFocusPrio))
						{
							lScene1.mlFocusPrio = 0;
						}
						if (!float.TryParse(lSmbBox.mTxtSceneVolume.Text, out lScene1.mfVolume))
						{
							lScene1.mfVolume = 1.0f;
						}
						if (!float.TryParse(lSmbBox.mTxtSceneReverb.Text, out lScene1.mfReverbVolume))
						{
							lScene1.mfReverbVolume = 1.0f;
						}
						lScene1.mbForceMaxVol = (lSmbBox.mCbSceneForceMaxVol.IsChecked == true);
                        return lScene1;
					default: break;
                }
			}

			return null;
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Result = MessageBoxResult.Cancel;
			this.Close();
		}

		/// <summary>
		/// Reads the name from the edit box or the type's own name box, depending on EditMode, and
		/// asks GlobalData whether it already exists.
		/// </summary>
		private void Ok_Click(object sender, RoutedEventArgs e)
		{
			bool lbDuplicate = false;

			switch (Type)
			{
				case SettingMessageBoxType.Character:
					lbDuplicate = GlobalData.CheckDuplicateCharacter((EditMode) ? mTxtContent.Text : mTxtCharacter.Text);
					break;
				case SettingMessageBoxType.Effect:
					lbDuplicate = GlobalData.CheckDuplicateEffect((EditMode) ? mTxtContent.Text : mTxtEffect.Text);
					break;
				case SettingMessageBoxType.EventScene:
					lbDuplicate = GlobalData.CheckDuplicateEventScene((EditMode) ? mTxtContent.Text : mTxtScene0.Text);
					break;
                case SettingMessageBoxType.VoiceScene:
                    lbDuplicate = GlobalData.CheckDuplicateVoiceScene((EditMode) ? mTxtContent.Text : mTxtScene1.Text);
                    break;
				case SettingMessageBoxType.Owner:
					lbDuplicate = GlobalData.CheckDuplicateOwner((EditMode) ? mTxtContent.Text : mTxtOwner.Text);
					break;
			}

			// In edit mode an unchanged name would match its own entry, so that match is not
			// counted.
			if (EditMode && OriginalText == mTxtContent.Text) //not rly duplicate, its the same name as original
			{
				lbDuplicate = false;
			}

			// Returning without closing keeps the dialog open, so the user can change the name and
			// try again.
			if (lbDuplicate)
			{
				MessageBox.Show("A entry with that name already exist");
				return;
			}

			this.Result = MessageBoxResult.OK;

			this.Close();
		}

		/// <summary>
		/// Accepts digits, control characters and punctuation, which includes '.', ',' and '-'; so
		/// "-1.5" passes, while letters, spaces and '+' fail. An empty string returns true.
		/// </summary>
		private bool IsTextNumeric(string asText)
		{
			foreach (char lC in asText.ToCharArray())
			{
				if (!(Char.IsDigit(lC) || Char.IsControl(lC) || Char.IsPunctuation(lC)))
				{
					return false;
				}
			}

			return true;
		}

		private void mTxtAutoGenFreq_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Marking the event handled drops the typed characters before they reach the text box.
			e.Handled = !IsTextNumeric(e.Text);
		}

		private void mTxtCharacter_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Moves keyboard focus to the box when its group becomes visible, which happens when
			// SetMessageType shows that group.
			if ((bool)e.NewValue)
			{
				(sender as UIElement).Focus();
			}
		}

        /// <summary>
        /// Enter and Escape act like the OK and Cancel buttons; null is passed as the event args
        /// because neither handler reads them.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Ok_Click(sender, null);
            }
            else if (e.Key == Key.Escape)
            {
                Cancel_Click(sender, null);
            }
        }

		/// <summary>
		/// Rebuilds the list each time it opens: "Default", then every enabled installed voice,
		/// then the current choice if it is missing, so a saved voice that is no longer installed
		/// stays selectable.
		/// </summary>
		private void mCbVoice_DropDownOpened(object sender, EventArgs e)
		{
			List<string> lVoices = new List<string>();
			lVoices.Add("Default");
			System.Speech.Synthesis.SpeechSynthesizer sp = new System.Speech.Synthesis.SpeechSynthesizer();

			foreach (System.Speech.Synthesis.InstalledVoice lVoice in sp.GetInstalledVoices())
			{
				if (lVoice.Enabled)
				{
					lVoices.Add(lVoice.VoiceInfo.Name);
				}
			}
			// The synthesizer is only needed to list voices, so it is disposed before the items
			// are rebuilt.
			sp.Dispose();

			string lsCurrent = (this.mCbVoice.SelectedItem is ComboBoxItem) ? (this.mCbVoice.SelectedItem as ComboBoxItem).Content.ToString() : "Default";

			if (!lVoices.Contains(lsCurrent))
			{
				lVoices.Add(lsCurrent);
			}

			// Clearing the items drops the old selection; the loop below restores it by marking
			// the item that matches lsCurrent.
			this.mCbVoice.Items.Clear();

			foreach (string lsItem in lVoices)
			{
				ComboBoxItem lCbItem = new ComboBoxItem();
				lCbItem.Content = lsItem;
				lCbItem.IsSelected = (lsItem == lsCurrent);
				this.mCbVoice.Items.Add(lCbItem);
			}
		}

		/// <summary>
		/// Stores only the chosen file's name and drops its folder, so the effect refers to the
		/// file by name alone.
		/// </summary>
		private void button1_Click(object sender, RoutedEventArgs e)
		{
			Microsoft.Win32.OpenFileDialog lODialog = new Microsoft.Win32.OpenFileDialog();

			// Set filter for file extension and default file extension
			lODialog.DefaultExt = ".snt";
			lODialog.Filter = "All Effect Files|*.ogg;*.wav;*.mp3;*.snt|Sound File|*.ogg;*.wav;*.mp3|Sound Effect Files|*.snt";

			// Display OpenFileDialog by calling ShowDialog method
			if (lODialog.ShowDialog() == true)
			{
				this.mTxtStartEffect.Text = System.IO.Path.GetFileName(lODialog.FileName);
			}
		}

        /// <summary>
        /// Same as the start-effect picker, but fills the end effect box.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog lODialog = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension
            lODialog.DefaultExt = ".snt";
            lODialog.Filter = "All Effect Files|*.ogg;*.wav;*.mp3;*.snt|Sound File|*.ogg;*.wav;*.mp3|Sound Effect Files|*.snt";

            // Display OpenFileDialog by calling ShowDialog method
            if (lODialog.ShowDialog() == true)
            {
                this.mTxtEndEffect.Text = System.IO.Path.GetFileName(lODialog.FileName);
            }
        }

		private void mTxtCharVolume_TextChanged(object sender, TextChangedEventArgs e)
		{

		}

		private void mTxtCharReverb_TextChanged(object sender, TextChangedEventArgs e)
		{

		}
	}
}
