/*
 * Backs one sound row in the editor. Load fills its text boxes and check boxes from a Sound XML
 * element's attributes, and Save writes them back as a new Sound element. Save leaves out any
 * attribute whose text equals the default Load would use, so attribute names and defaults must
 * stay matched between the two methods. HasChanged combines this row's text with the change state
 * of its SubjectControl and VoiceControl ancestors, which App.GetFirstParentOfType finds, and Save
 * uses the result to refresh the Timestamp attribute. Adding and removing rows and building file
 * names also go through those ancestors, and the RecheckAudioFiles event tells listeners when a
 * file name has been set or confirmed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;


using System.IO;

using System.Windows.Threading;
using Microsoft.Win32;

using MessageBox = System.Windows.MessageBox;
using Clipboard = System.Windows.Clipboard;

namespace Voicehandler
{
    /// <summary>
    /// Bit flags tested by ContainsSubstring; Text selects a match against the spoken text box.
    /// </summary>
    [Flags]
    public enum SearchOptions
    {
        Text = 1
    }

    /// <summary>
    /// Interaction logic for SoundControl.xaml
    /// </summary>
    public partial class SoundControl : UserControl
    {
        /// <summary>
        /// Text as last loaded; HasChanged compares the text box against it, and only Load assigns
        /// it in this class.
        /// </summary>
        public string sDefaultValue = "";
        /// <summary>
        /// Minute-precision stamp for Save; null until Load reads a Timestamp attribute or Save
        /// first creates one.
        /// </summary>
        string msTimestamp = null;
        /// <summary>
        /// True when either ancestor reports a change or the spoken text differs from what Load
        /// set; a missing ancestor simply adds nothing.
        /// </summary>
        public bool HasChanged()
        {
            bool lbParent = false;
            SubjectControl loControl = App.GetFirstParentOfType(this, typeof(SubjectControl)) as SubjectControl;
            VoiceControl loVControl = App.GetFirstParentOfType(this, typeof(VoiceControl)) as VoiceControl;
            if (null != loControl)
            {
                lbParent = lbParent || loControl.HasChanged();
            }
            if (null != loVControl)
            {
                lbParent = lbParent || loVControl.HasChanged();
            }
            return lbParent || sDefaultValue != this.mTxtText.Text;
        }

        

        /// <summary>
        /// Held only so the values survive a load and save: Load reads these two attributes and
        /// Save writes them back unchanged when they are non-empty.
        /// </summary>
        private string mOldFacialExpressionPadding = "";
        private string mOldFacialExpression = "";

        public SoundControl()
        {
            InitializeComponent();
            UpdateView(false);            
        }

        private SubjectControl GetSubjectControl()
        {
            return App.GetFirstParentOfType(this, typeof(SubjectControl)) as SubjectControl;
        }

        /// <summary>
        /// Only collapses the option expander; passing true leaves its current state as it is.
        /// </summary>
        public void UpdateView(bool showOptions )
        {
            if (!showOptions)
            {
                this.mOptionExpander.IsExpanded = false;
            }
            
        }
        private XmlAttribute CreateAttribute(XmlDocument apDoc, string asName, string asContent)
        {
            XmlAttribute loAttrib = apDoc.CreateAttribute(asName);
            loAttrib.Value = asContent;
            return loAttrib;
        }


        public void Save( XmlElement apElement, System.Xml.XmlDocument apDoc )
        {
            XmlElement loElement = apDoc.CreateElement("Sound");
            apElement.AppendChild(loElement);
            XmlAttributeCollection loAttribs = loElement.Attributes;
            // Typographic characters in the text are normalised before it is stored in the Text
            // attribute.
            string ls = this.mTxtText.Text;

            // stringfind[i] is replaced by stringreplace[i] in index order, so a later pair also
            // rewrites what an earlier pair produced; the two arrays must stay the same length,
            // because the loop indexes both by stringfind's length.
            string[] stringfind = new[]{ "”", "＂", "‟", "’", "‘", "…", "–","—",  "—", "-",  "—", "̵ ","̵", "–",  "-", "└"};
            string[] stringreplace = new[]{"\"", "\"","\"", "'", "'", "...", "└","-", "-", "-" ,"-", "-", "-","-",  "-","—"};

            for (int i = 0; i < stringfind.Length; i++)
            {
                ls = ls.Replace(stringfind[i], stringreplace[i]);
            }

            loAttribs.Append(CreateAttribute(apDoc, "Text", ls));
            // Blank effect and file names are left out, matching the empty-string defaults in
            // Load.
            if (!string.IsNullOrWhiteSpace(this.mTxtEffect.Text))
            {
                loAttribs.Append(CreateAttribute(apDoc, "ExtraEffectFile", mTxtEffect.Text));
            }
            // Numeric fields are compared as raw text against the defaults in Load, so "0.0" or "
            // 0" is still written.
            if (this.mTxtEffectOffset.Text != "0")
            {
                loAttribs.Append(CreateAttribute(apDoc, "ExtraEffectOffset", mTxtEffectOffset.Text));
            }
            if (this.mTxtVoiceOffset.Text != "0")
            {
                loAttribs.Append(CreateAttribute(apDoc, "VoiceOffset", mTxtVoiceOffset.Text));
            }

            if (this.mTxtTextOffset.Text != "0")
            {
                loAttribs.Append(CreateAttribute(apDoc, "TextOffset", mTxtTextOffset.Text));
            }

            if (this.mTxtPadding.Text != "0")
            {
                loAttribs.Append(CreateAttribute(apDoc, "EndPadding", mTxtPadding.Text));
            }
            if (this.mTxtVolume.Text != "1")
            {
                loAttribs.Append(CreateAttribute(apDoc, "Volume", mTxtVolume.Text));
            }

            if (this.mTxtReverb.Text != "1")
            {
                loAttribs.Append(CreateAttribute(apDoc, "ReverbVolume", mTxtReverb.Text));
            }

            // HasVoice is written only when false, because Load defaults it to True; .Value
            // assumes the check box is never left in its null state.
            if (  !mCbHasVoice.IsChecked.Value)
            {
                loAttribs.Append(CreateAttribute(apDoc, "HasVoice", "False"));
            }

            if ( mCbEndAfterEffect.IsChecked.Value )
            {
                loAttribs.Append(CreateAttribute(apDoc, "EndsAfterExtraEffect", "True"));
            }
            if ( !string.IsNullOrWhiteSpace( this.mTxtSecondEffect.Text))
            {
                loAttribs.Append(CreateAttribute(apDoc, "SecondExtraEffect", mTxtSecondEffect.Text));
            } 
            if ( !string.IsNullOrWhiteSpace( this.mTxtFileName.Text))
            {
                loAttribs.Append(CreateAttribute(apDoc, "FileName", mTxtFileName.Text));
            }


            

            // Unparseable start or end text counts as 0 and is omitted; parsed values are written
            // back through float.ToString, so "1.50" is stored as "1.5".
            float lfStart = 0.0f;
            float lfEnd = 0.0f;
            if (!float.TryParse(mTxtSecondStart.Text, out lfStart))
            {
                lfStart = 0.0f;
            }
            if (!float.TryParse(mTxtSecondEnd.Text, out lfEnd))
            {
                lfEnd = 0.0f;
            }
            if ( lfStart != 0.0f)
            {
                loAttribs.Append(CreateAttribute(apDoc, "SecondExtraEffectStart", lfStart.ToString()));
            }
            if ( lfEnd != 0.0f)
            {
                loAttribs.Append(CreateAttribute(apDoc, "SecondExtraEffectEnd", lfEnd.ToString()));
            }
            // A loaded stamp is kept while nothing has changed; any change, here or in an
            // ancestor, restamps it with the current minute.
            if (HasChanged() || msTimestamp == null)
            {
                msTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            }
            loAttribs.Append(CreateAttribute(apDoc, "Timestamp", msTimestamp));


            if ( mOldFacialExpressionPadding != "" )
            {
                loAttribs.Append(CreateAttribute(apDoc, "FacialExpressiongPadding", mOldFacialExpressionPadding));
            }
            if ( mOldFacialExpression != "" )
            {
                loAttribs.Append(CreateAttribute(apDoc, "FacialExpression", mOldFacialExpression));
            }

        }
 
        /// <summary>
        /// Returns asDefault, which may be null, when the attribute is absent; present but empty
        /// attributes return "".
        /// </summary>
        static string GetAttributeValue(XmlNode apNode, string name, string asDefault)
        {
            XmlAttributeCollection loAttrib = apNode.Attributes;
            if (loAttrib[name] == null)
            {
                return asDefault;
            }
            return loAttrib[name].Value;
        }

        /// <summary>
        /// Defaults here mirror the values that Save treats as "not worth writing", so an element
        /// with few attributes loads the same values it was saved with.
        /// </summary>
        public void Load(XmlNode apData)
        {
            this.mTxtText.Text = GetAttributeValue(apData, "Text", "");
            this.mTxtVoiceOffset.Text = GetAttributeValue(apData, "VoiceOffset", "0");
            this.mTxtTextOffset.Text = GetAttributeValue(apData, "TextOffset", "0");
            this.mTxtPadding.Text = GetAttributeValue(apData, "EndPadding", "0");
            this.mCbHasVoice.IsChecked = GetAttributeValue(apData, "HasVoice", "True").ToLower() == "true";
            this.mTxtVolume.Text = GetAttributeValue(apData, "Volume", "1");
            this.mTxtReverb.Text = GetAttributeValue(apData, "ReverbVolume", "1");
            this.mTxtSecondEffect.Text = GetAttributeValue(apData, "SecondExtraEffect", "");
            // Null when absent, which makes the next Save create a fresh stamp.
            this.msTimestamp = GetAttributeValue(apData, "Timestamp", null);

            // Taken after the text is set, so HasChanged starts out false for this row's own text.
            sDefaultValue = this.mTxtText.Text;
           
            // Older files use Effect/EffectOffset; when present they win over the ExtraEffect
            // names, and Save always writes the newer names.
            if ( apData.Attributes["Effect"] != null )
            {
                ////Legacy
                this.mTxtEffect.Text = GetAttributeValue(apData, "Effect", "");
            }
            else
            {
                this.mTxtEffect.Text = GetAttributeValue(apData, "ExtraEffectFile", "");
            }
            if (apData.Attributes["EffectOffset"] != null )
            {
                ////Legacy
                this.mTxtEffectOffset.Text = GetAttributeValue(apData, "EffectOffset", "0");
            }
            else
            {
                this.mTxtEffectOffset.Text = GetAttributeValue(apData, "ExtraEffectOffset", "0");
            }
            // The legacy end-after flag is chosen by the presence of EffectOffset, not of
            // EndsAfterEffects itself.
            if (apData.Attributes["EffectOffset"] != null)//Legacy
            {
                this.mCbEndAfterEffect.IsChecked = GetAttributeValue(apData, "EndsAfterEffects", "false").ToLower() == "true";
            }
            else
            {
                this.mCbEndAfterEffect.IsChecked = GetAttributeValue(apData, "EndsAfterExtraEffect", "false").ToLower() == "true";
            }
            this.mTxtSecondStart.Text = GetAttributeValue(apData, "SecondExtraEffectStart", "0");
            this.mTxtSecondEnd.Text = GetAttributeValue(apData, "SecondExtraEffectEnd", "0");            
             
            this.mTxtFileName.Text = GetAttributeValue(apData, "FileName", "");

            this.mOldFacialExpressionPadding = GetAttributeValue(apData, "FacialExpressiongPadding", "");
            this.mOldFacialExpression = GetAttributeValue(apData, "FacialExpression", "");
        }

        /// <summary>
        /// Copies timing, volume, effect and voice settings only; text, file name, second effect
        /// and timestamp stay as they are.
        /// </summary>
        public void CopyData(SoundControl apSrc)
        {
            this.mTxtVolume.Text = apSrc.mTxtVolume.Text;
            this.mTxtReverb.Text = apSrc.mTxtReverb.Text;
            this.mTxtVoiceOffset.Text = apSrc.mTxtVoiceOffset.Text;
            this.mTxtTextOffset.Text = apSrc.mTxtTextOffset.Text;
            this.mTxtEffectOffset.Text = apSrc.mTxtEffectOffset.Text;
            this.mTxtEffect.Text = apSrc.mTxtEffect.Text;
            this.mCbEndAfterEffect.IsChecked = apSrc.mCbEndAfterEffect.IsChecked;
            this.mCbHasVoice.IsChecked = apSrc.mCbHasVoice.IsChecked;
            this.mTxtPadding.Text = apSrc.mTxtPadding.Text;
        }

        /// <summary>
        /// Only the control's text is lower-cased, so a match needs asString already in lower case,
        /// e.g. "hello" finds "Hello there" but "Hello" does not.
        /// </summary>
        public bool ContainsSubstring( string asString, SearchOptions aOption )
        {
            if ( SearchOptions.Text == (aOption & SearchOptions.Text) )
            {
                if ( mTxtText.Text.ToLower().Contains( asString ) )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Return asks the enclosing VoiceControl to add a sound row, passing this row and true;
        /// outside a VoiceControl the key does nothing.
        /// </summary>
        private void mTxtText_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                VoiceControl loVCtrl = App.GetFirstParentOfType(this, typeof(VoiceControl)) as VoiceControl;
                if (null != loVCtrl)
                {
                    loVCtrl.AddSoundControl(this, true);
                }
            }
        }

        /// <summary>
        /// Each [br] marker ends a sentence and the whole line gets a final one, e.g. "Hi[br]Bye"
        /// gives "Hi.\nBye.\n".
        /// </summary>
        public string GetLine()
        {
            return this.mTxtText.Text.Replace("[br]",".\n") + ".\n";
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts keyboard focus in the spoken text box each time the control is loaded.
            this.mTxtText.Focus();
        }

        /// <summary>
        /// Removal is delegated to the enclosing VoiceControl; with no such parent the click has no
        /// effect.
        /// </summary>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            VoiceControl loVCtrl = App.GetFirstParentOfType(this, typeof(VoiceControl)) as VoiceControl;
            if (null != loVCtrl)
            {
                loVCtrl.RemoveControl( this );
            }
        }

        /// <summary>
        /// Only the chosen file's name, without its folder, is stored in the effect box.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog loOpen = new OpenFileDialog();
            loOpen.DefaultExt = ".snt";
            loOpen.Filter = "All Effect Files|*.ogg;*.wav;*.mp3;*.snt|Sound File|*.ogg;*.wav;*.mp3|Sound Effect Files|*.snt";
            if ( true == loOpen.ShowDialog() )
            {
                mTxtEffect.Text = System.IO.Path.GetFileName( loOpen.FileName );
            }
        }

        /// <summary>
        /// Grey of the given brightness with alpha 5 out of 255, so it is almost fully transparent.
        /// </summary>
        static System.Windows.Media.Color GetGrey(byte alVal)
        {
            System.Windows.Media.Color loCols = new System.Windows.Media.Color();
            loCols.R = loCols.B = loCols.G = alVal;
            loCols.A = 5;
            return loCols;
        }

        public void UpdateComboBoxes( bool abSyncData = false )
        {
        }

        

        /// <summary>
        /// Copies the explicit file name, or a generated one when the box is blank.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(GetFileName());
        }

        /// <summary>
        /// A non-blank file name typed or loaded by the user takes precedence over the generated
        /// one.
        /// </summary>
        public string GetFileName()
        {
            if (!string.IsNullOrWhiteSpace(mTxtFileName.Text))
            {
                return mTxtFileName.Text;
            }
            return GenerateFileName();
        }

        /// <summary>
        /// Needs a VoiceControl ancestor with a SubjectControl above it, since both are
        /// dereferenced without null checks; a missing scene or character becomes the text
        /// "&lt;null&gt;".
        /// </summary>
        public string GenerateFileName()
        {
            VoiceControl loVCtrl = App.GetFirstParentOfType(this, typeof(VoiceControl)) as VoiceControl;
            SubjectControl loSCtrl = App.GetFirstParentOfType(loVCtrl, typeof(SubjectControl)) as SubjectControl;

            string sSceneName = loSCtrl.GetScene() == null ? "<null>" : loSCtrl.GetScene().msName;
            string sSubjectName = loSCtrl.GetName();
            string sCharacter = loVCtrl.GetCharacter() == null ? "<null>" : loVCtrl.GetCharacter().msName;
            // Grid rows are zero-based, so a row in grid row 0 is numbered 1 in the name.
            int lSoundRow = Grid.GetRow(this) + 1;
            int lLineRow = Grid.GetRow(loVCtrl) + 1;
            return App.GenerateFileName(sSceneName, sSubjectName, lLineRow, sCharacter, lSoundRow);
        }
        public void UpdateFilename()
        {
        }
        private void mOptionExpander_Expanded(object sender, RoutedEventArgs e)
        {
            UpdateFilename();
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            mTxtFileName.Text = GenerateFileName();
        }
        /// <summary>
        /// Fills only a blank file name, keeping any explicit one, and then always raises
        /// RecheckAudioFiles.
        /// </summary>
        public void AutoGenerateFilename()
        {
            if (string.IsNullOrWhiteSpace(mTxtFileName.Text))
            {
                mTxtFileName.Text = GenerateFileName();
            }

            RecheckAudioFilesPresent();

        }

        /// <summary>
        /// Parameterless notification raised after a file name is filled in or confirmed; nothing
        /// is raised when no handler is attached.
        /// </summary>
        public delegate void RecheckAudioFilesHandler();
        public event RecheckAudioFilesHandler RecheckAudioFiles;
        public void RecheckAudioFilesPresent()
        {
            if ( RecheckAudioFiles != null )
            {
                RecheckAudioFiles();
            }
        }

        private void mTxtFileName_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Return in the file name box confirms it and triggers the audio file recheck.
        /// </summary>
        private void mTxtFileName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                RecheckAudioFilesPresent();
            }
        }
    }
}
