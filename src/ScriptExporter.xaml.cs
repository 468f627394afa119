/*
 * Exports voice script files, which are XML `.voice` documents, into Excel workbooks through
 * EPPlus. It keeps only the lines that pass the chosen text-status, audio-status and character or
 * actor filters, and can add lang-file sheets and a stats sheet. Each entry point (the OK button,
 * CommandLineExport, AnalyseFolder) builds an ExportFilter and creates a fresh mExportState and
 * mStatsData that every helper below shares. Per file, the characters, sections and scenes are
 * registered first. ExportSections then groups subjects by section, and ExportSubject checks the
 * filter, writes rows and feeds AnalyseSubject for stats. Attributes written into the loaded XML
 * (ExportPassesFilter, ExportFileMissing, ExportFileID, a corrected AudioStatus) carry results
 * from the checking steps to the writing and counting steps of the same pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using OfficeOpenXml;
using OfficeOpenXml.Style;

using System.Windows.Forms;

using Path = System.IO.Path;
using MessageBox = System.Windows.MessageBox;

namespace Voicehandler
{
    /// <summary>
    /// Interaction logic for ScriptExporter.xaml
    /// </summary>
    public partial class ScriptExporter : Window
    {
        public ScriptExporter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The dialogs are kept as fields so Window_Loaded can seed their start paths and
        /// descriptions once, and each browse click reuses that configuration.
        /// </summary>
        FolderBrowserDialog mDialogSourceFolder = new FolderBrowserDialog();
        OpenFileDialog mDialogSourceFile = new OpenFileDialog();

        FolderBrowserDialog mDialogDestFolder = new FolderBrowserDialog();
        

        public class CharacterData
        {
            public string name, displayName;
        }

        /// <summary>
        /// Keys are either character names or "Actor: &lt;name&gt;" entries; only the keys are
        /// handed to the character picker in SetCharacterFilter, and the values are the labels
        /// built in SelectCharactersInFile.
        /// </summary>
        public Dictionary<string, string> mCharacters = new Dictionary<string, string>(); // display name

        /// <summary>
        /// Totals collected by AnalyseSubject over every file of one export or analysis; a new
        /// instance is made at the start of each, and ExportStats turns it into the Stats sheet.
        /// </summary>
        public class StatsData
        {
            public class CharacterData
            {
                public int nLines;
                public int nWords;
                public string displayName="", actor="";
            };

            public class ActorData
            {
                public int nLines;
                public int nWords;
            }

            /// <summary>
            /// Characters are keyed by display name and actors by actor name, so characters with no
            /// actor all add to the entry under the empty key.
            /// </summary>
            public Dictionary<string, CharacterData> characters = new Dictionary<string, CharacterData>();
            public Dictionary<string, ActorData> actors = new Dictionary<string, ActorData>();
            /// <summary>
            /// Line and status totals are incremented once per Sound element of a passing line, not
            /// once per Line element.
            /// </summary>
            public int nTotalLines;
            public int nTotalWords;
            public int nTotalTextPlaceholder;
            public int nTotalTextWritten;
            public int nTotalTextRecordable;
            public int nTotalTextShippable;
            public int nTotalTextToTranslators;
            public int nTotalAudioTemp;
            public int nTotalAudioRerecord;
            public int nTotalAudioMissing;
            public int nTotalAudioFinal;
            public int nFiles;
        };

        /// <summary>
        /// mSourceFile holds the full path including the ".voice" extension once Window_Loaded or
        /// the browse button has set it; the folders are full paths.
        /// </summary>
        string mSourceFolder, mSourceFile, mDestFolder;
        bool mSilent = false;

        /// <summary>
        /// Both are replaced at the start of every export, and every helper reads them instead of
        /// taking them as parameters, so helpers must only run inside an export started by one of
        /// the entry points.
        /// </summary>
        StatsData mStatsData;
        ExportState mExportState;

        /// <summary>
        /// Stays null until LoadDiffLang succeeds in parsing a file; while it is null no sound or
        /// lang entry is skipped as unchanged.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> mDiffDictionary; // category, lang id, line string
        /// <summary>
        /// Summed in ExportSubject and ExportSingleFileLang by splitting text on spaces and line
        /// breaks only.
        /// </summary>
        int mlWordCount = 0;

        /// <summary>
        /// Letter codes map to statuses: text P, W, R, S, T are Placeholder, Written, Recordable,
        /// Shippable, ToTranslators; audio T, R, F, M are Temp, Rerecord, Final, Missing. For
        /// example TextStatus "RS" with AudioStatus "FM" selects Recordable and Shippable text with
        /// Final or Missing audio. The test is a case-sensitive substring check, so lower-case
        /// letters select nothing. SingleFile picks one combined workbook, otherwise one workbook
        /// per voice file.
        /// </summary>
        public void CommandLineExport(ExportOptions options)
        {
            mSilent = true;

            ExportFilter filter = new ExportFilter();
            filter.includeTextPlaceholder = options.TextStatus.Contains("P");
            filter.includeTextWritten = options.TextStatus.Contains("W");
            filter.includeTextRecordable = options.TextStatus.Contains("R");
            filter.includeTextShippable = options.TextStatus.Contains("S");
            filter.includeTextToTranslators = options.TextStatus.Contains("T");


            filter.includeAudioTemp = options.AudioStatus.Contains("T");
            filter.includeAudioRerecord = options.AudioStatus.Contains("R");
            filter.includeAudioFinal = options.AudioStatus.Contains("F");
            filter.includeAudioMissing = options.AudioStatus.Contains("M");

            filter.ignoreFiles = new List<string>(options.IgnoreFiles);
            filter.includeStats = options.Stats;
            filter.showContext = options.ShowContext;
            filter.diffLang = options.DiffLang;
            filter.translation = options.Translation;
            filter.langFileFolder = options.LangFileFolder;
            // An empty lang folder becomes ".", the process's current directory, when ExportFolder
            // searches for lang files.
            if (filter.langFileFolder == "") filter.langFileFolder = ".";// default to current folder
            filter.langFileSearchFilter = options.LangFileSearchFilter;


            // Any name added here makes CheckFilter reject lines whose character or actor is not
            // listed.
            foreach (string characterName in options.Characters)
                filter.characters.Add(characterName);
            foreach (string actorName in options.Actors)
                filter.actors.Add(actorName);

            if (options.SingleFile == true)
                ExportFolder(options.SourceFolder, options.DestFolder, filter, options.DestSuffix);
            else
                ExportFolderToFiles(options.SourceFolder, options.DestFolder, filter, options.DestSuffix);
        }

        /// <summary>
        /// Validates the destination, builds a filter from the checkboxes and stores them in the
        /// settings, then picks ExportFile, ExportFolder or ExportFolderToFiles from the radio
        /// buttons and the single-file box. The window closes only when the export returns true; on
        /// false the helper has already shown its own message and the dialog stays open for another
        /// try.
        /// </summary>
        private void mButtonOK_Click(object sender, RoutedEventArgs e)
        {
            if (mDestFolder == "")
            {
                ReportError("No destination folder selected");
                return;
            }

            ExportFilter filter = new ExportFilter();

            filter.includeTextPlaceholder = mTextStatusPlaceholder.IsChecked == true;
            filter.includeTextWritten = mTextStatusWritten.IsChecked == true;
            filter.includeTextRecordable = mTextStatusRecordable.IsChecked == true;
            filter.includeTextShippable = mTextStatusShippable.IsChecked == true;
            filter.includeTextToTranslators = mTextStatusToTranslators.IsChecked == true;
            filter.includeAudioTemp = mAudioStatusTemp.IsChecked == true;
            filter.includeAudioRerecord = mAudioStatusRerecord.IsChecked == true;
            filter.includeAudioFinal = mAudioStatusFinal.IsChecked == true;
            filter.includeAudioMissing = mAudioStatusMissing.IsChecked == true;
            filter.selectCharacters = mSelectCharacters.IsChecked == true;

            // Saved so Window_Loaded restores the same checkbox states next time the window opens.
            Properties.Settings.Default.ExportTextStatusPlaceholder = mTextStatusPlaceholder.IsChecked == true;
            Properties.Settings.Default.ExportTextStatusWritten = mTextStatusWritten.IsChecked == true;
            Properties.Settings.Default.ExportTextStatusRecordable = mTextStatusRecordable.IsChecked == true;
            Properties.Settings.Default.ExportTextStatusShippable = mTextStatusShippable.IsChecked == true;
            Properties.Settings.Default.ExportTextStatusToTranslators = mTextStatusToTranslators.IsChecked == true;

            Properties.Settings.Default.ExportAudioStatusTemp = mAudioStatusTemp.IsChecked == true;
            Properties.Settings.Default.ExportAudioStatusRerecord = mAudioStatusRerecord.IsChecked == true;
            Properties.Settings.Default.ExportAudioStatusFinal = mAudioStatusFinal.IsChecked == true;
            Properties.Settings.Default.ExportAudioStatusMissing = mAudioStatusMissing.IsChecked == true;

            Properties.Settings.Default.ExportSelectCharacters = mSelectCharacters.IsChecked == true;

            // Only the folder radio is stored; Window_Loaded sets the single-file radio to its
            // opposite.
            Properties.Settings.Default.ExportFolder = mRadioFolder.IsChecked == true;
            Properties.Settings.Default.ExportSingleFile = mSingleFile.IsChecked == true;

            if (mRadioSingleFile.IsChecked == true)
            {
                if (mSourceFile == "")
                {
                    ReportError("No source file selected");
                    return;
                }

                // Stored without the extension; Window_Loaded appends ".voice" again, so
                // "C:\maps\town.voice" is saved as "C:\maps\town" and restored to the same path.
                Properties.Settings.Default.LastExportSourceFile = Path.ChangeExtension(mSourceFile, null);

                if (ExportFile(mSourceFile, mDestFolder, filter))
                {
                    Close();
                    MessageBox.Show("Exported to: " + mExportState.lastFile);
                }
            }
            else
            {
                if (mSourceFolder == "")
                {
                    ReportError("No source folder selected");
                    return;
                }

                Properties.Settings.Default.LastExportSourceFolder = mSourceFolder;

                if (mSingleFile.IsChecked == true)
                {
                    if (ExportFolder(mSourceFolder, mDestFolder, filter))
                    {
                        Close();
                        MessageBox.Show("Exported to: " + mExportState.lastFile);
                    }
                }
                else
                {
                    if (ExportFolderToFiles(mSourceFolder, mDestFolder, filter))
                    {
                        Close();
                        MessageBox.Show("Exported to folder: " + mDestFolder);
                    }
                }
            }
        }

        /// <summary>
        /// The radio is switched before the dialog opens, so it stays on single-file mode even if
        /// the dialog is cancelled.
        /// </summary>
        private void BrowseSingle_Click(object sender, RoutedEventArgs e)
        {
            mRadioSingleFile.IsChecked = true;

            if (mDialogSourceFile.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                return;

            mSourceFile = mDialogSourceFile.FileName;

            UpdatePaths();
        }

        /// <summary>
        /// As with the single-file browse, the folder radio is selected even when the dialog is
        /// cancelled and the path is left unchanged.
        /// </summary>
        private void BrowseFolder_Click(object sender, RoutedEventArgs e)
        {
            mRadioFolder.IsChecked = true;

            if (mDialogSourceFolder.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                return;

            mSourceFolder = mDialogSourceFolder.SelectedPath;

            UpdatePaths();
        }

        /// <summary>
        /// The chosen destination is remembered in the settings straight away, before any export
        /// runs.
        /// </summary>
        private void BrowseDest_Click(object sender, RoutedEventArgs e)
        {
            if (mDialogDestFolder.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                return;

            mDestFolder = mDialogDestFolder.SelectedPath;

            Properties.Settings.Default.LastExportFolder = mDestFolder;

            UpdatePaths();
        }

        /// <summary>
        /// Seeds the source folder, source file and destination from the settings, falling back to
        /// defaults, then restores the filter checkboxes and the mode radios. Remembered paths that
        /// no longer exist are cleared from the settings rather than used.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            {
                // The current directory, or its "maps" subfolder when present, is used unless a
                // remembered folder still exists.
                mSourceFolder = Environment.CurrentDirectory;
                if (Directory.Exists(mSourceFolder + @"\maps"))
                    mSourceFolder = mSourceFolder + @"\maps";

                string lastMapFolder = Properties.Settings.Default.LastExportSourceFolder;

                if (lastMapFolder != "")
                {
                    if(Directory.Exists(lastMapFolder))
                        mSourceFolder = lastMapFolder;
                    else
                        Properties.Settings.Default.LastExportSourceFolder = "";
                }

                mDialogSourceFolder.Description = "Source root folder for export";
                mDialogSourceFolder.RootFolder = Environment.SpecialFolder.Desktop;
                mDialogSourceFolder.SelectedPath = mSourceFolder;
            }

            {
                // LastFile takes precedence over LastExportSourceFile; the code appends ".voice"
                // to whichever is used, so both are expected to hold paths without the extension.
                mSourceFile = Properties.Settings.Default.LastFile;

                if (mSourceFile == "")
                {
                    string lastMapFile = Properties.Settings.Default.LastExportSourceFile;

                    if (lastMapFile != "")
                    {
                        if(File.Exists(lastMapFile + ".voice"))
                            mSourceFile = lastMapFile;
                        else
                            Properties.Settings.Default.LastExportSourceFile = "";
                    }
                }

                if (mSourceFile != "")
                {
                    mSourceFile = mSourceFile + ".voice";
                    mDialogSourceFile.FileName = Path.GetFileName(mSourceFile);
                    mDialogSourceFile.InitialDirectory = Path.GetDirectoryName(mSourceFile);
                }

                mDialogSourceFile.Title = "Source file for export";
                mDialogSourceFile.Filter = "Voice Files|*.voice";
                mDialogSourceFile.CheckFileExists = true;
                mDialogSourceFile.DefaultExt = ".voice";
            }

            {
                // With no remembered destination the export goes to the user's desktop.
                mDestFolder = Properties.Settings.Default.LastExportFolder;

                if (mDestFolder == "")
                    mDestFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

                mDialogDestFolder.Description = "Destination folder for export";
                mDialogDestFolder.RootFolder = Environment.SpecialFolder.Desktop;
                mDialogDestFolder.SelectedPath = mDestFolder;
            }

            UpdatePaths();

            mTextStatusPlaceholder.IsChecked = Properties.Settings.Default.ExportTextStatusPlaceholder;
            mTextStatusWritten.IsChecked = Properties.Settings.Default.ExportTextStatusWritten;
            mTextStatusRecordable.IsChecked = Properties.Settings.Default.ExportTextStatusRecordable;
            mTextStatusShippable.IsChecked = Properties.Settings.Default.ExportTextStatusShippable;
            mTextStatusToTranslators.IsChecked = Properties.Settings.Default.ExportTextStatusToTranslators;
            mAudioStatusTemp.IsChecked = Properties.Settings.Default.ExportAudioStatusTemp;
            mAudioStatusRerecord.IsChecked = Properties.Settings.Default.ExportAudioStatusRerecord;
            mAudioStatusFinal.IsChecked = Properties.Settings.Default.ExportAudioStatusFinal;
            mAudioStatusMissing.IsChecked = Properties.Settings.Default.ExportAudioStatusMissing;
            mSelectCharacters.IsChecked = Properties.Settings.Default.ExportSelectCharacters;

            // Only the folder radio's state is stored, so exactly one radio ends up checked from a
            // single setting.
            mRadioFolder.IsChecked = Properties.Settings.Default.ExportFolder;
            mRadioSingleFile.IsChecked = !Properties.Settings.Default.ExportFolder;
            mSingleFile.IsChecked = Properties.Settings.Default.ExportSingleFile;

            // The combine-into-one-file option only applies to folder exports, so it is disabled
            // in single-file mode; FileOrFolder_Checked keeps this in sync afterwards.
            mSingleFile.IsEnabled = mRadioFolder.IsChecked == true;

        }

        /// <summary>
        /// The folder boxes show only the last path segment, so "C:\game\maps" shows "maps", while
        /// the file box shows the full path.
        /// </summary>
        void UpdatePaths()
        {
            mTxtSourceFolder.Text = Path.GetFileName(mSourceFolder);
            mTxtSourceFile.Text = mSourceFile;
            mTxtDestFolder.Text = Path.GetFileName(mDestFolder);
        }


        /// <summary>
        /// Returns the totals from the most recent export or analysis, or null if neither has run
        /// on this window.
        /// </summary>
        public StatsData GetStatsData()
        {
            return mStatsData;
        }

        /// <summary>
        /// Collects stats only: no workbook is created, the filter is a default ExportFilter, and
        /// files are visited in the order GetFiles returns them. The first file that fails to load
        /// or lacks a required node stops the loop, and the stats gathered so far remain.
        /// </summary>
        public void AnalyseFolder(string sSourceFolder)
        {
            DirectoryInfo d = new DirectoryInfo(sSourceFolder);
            FileInfo[] fileInfo = d.GetFiles("*.voice", SearchOption.AllDirectories);

            mExportState = new ExportState();
            mExportState.filter = new ExportFilter();
            mStatsData = new StatsData();

            foreach (FileInfo fi in fileInfo)
            {
                if(!AnalyseSingleFile(fi.FullName))
                    break;
            }
        }
        
        /// <summary>
        /// Follows the same load and registration order as ExportSingleFile, minus the worksheet:
        /// audio lookups are prepared first, then characters, sections and scenes are registered
        /// before any subject is counted, because subjects refer to them by id and name.
        /// </summary>
        bool AnalyseSingleFile(string sSourceFile)
        {
            ApplicationSettings.CacheAudioFiles(Path.GetFileNameWithoutExtension(sSourceFile));

            // load file
            XmlDocument xmlFile = new XmlDocument();
            try
            {
                StreamReader reader = new StreamReader(sSourceFile);
                string text = reader.ReadToEnd();
                reader.Close();
                xmlFile.LoadXml(text);
            }
            catch(Exception e)
            {
                ReportError("Couldn't load file '" + sSourceFile + " " + e.Message);
                return false;
            }
            // The root element is taken to be the document's last child node.
            XmlElement xmlRoot = xmlFile.LastChild as XmlElement;


            // Reset runs before this file's characters, sections and scenes are registered into
            // mExportState.
            mExportState.Reset();

            // get characters & their actors
            XmlElement eCharacters = FindChildElement(xmlRoot, "Characters");
            if (eCharacters == null)
            {
                ReportError("No <Characters> node in '" + sSourceFile);
                return false;
            }
            XmlNodeList characters = eCharacters.GetElementsByTagName("Character");
            ProcessCharacters(characters);

            // get subjects
            XmlElement eSubjects = FindChildElement(xmlRoot, "Subjects");
            if (eSubjects == null)
            {
                ReportError("No <Subjects> node in '" + sSourceFile);
                return false;
            }
            XmlNodeList subjects = eSubjects.GetElementsByTagName("Subject");

            // Without a Sections element, a section named "Default" is created so subjects, whose
            // Section attribute defaults to "Default", still match one.
            XmlElement eSections = FindChildElement(xmlRoot, "Sections");
            if (eSections != null)
            {
                XmlNodeList sections = eSections.GetElementsByTagName("Section");
                ProcessSections(sections);
            }
            else
            {
                // explicitly create scene from character list..for weird legacy reasons
                mExportState.FindSection("Default", true);
            }

            // get scenes
            XmlElement eScenes = FindChildElement(xmlRoot, "Scenes");
            if (eScenes == null)
            {
                ReportError("No <Scenes> node in '" + sSourceFile);
                return false;
            }
            XmlNodeList scenes = eScenes.GetElementsByTagName("Scene");
            ProcessScenes(scenes);


            // Counting happens after scenes are registered because AnalyseSubject looks up each
            // subject's scene by id.
            AnalyseSections(subjects);

            // A file is counted only after all its required nodes were found.
            mStatsData.nFiles++;

            // next file

            return true;
        }

        /// <summary>
        /// Groups subjects by their Section attribute, visiting sections in mExportState order. A
        /// subject whose section name matches no registered section is never counted.
        /// </summary>
        void AnalyseSections(XmlNodeList subjects)
        {
            foreach (ExportSectionData section in mExportState.sections)
            {
                // subjects in this section
                List<XmlElement> subjectsInSection = new List<XmlElement>();
                foreach (XmlElement subject in subjects)
                {
                    if (GetAttr(subject, "Section", "Default") == section.name)
                        subjectsInSection.Add(subject);
                }

                AnalyseSection(section, subjectsInSection);
            }
        }

        /// <summary>
        /// The filter here uses mExportState.filter, which AnalyseFolder sets to a fresh default
        /// ExportFilter.
        /// </summary>
        void AnalyseSection(ExportSectionData section, List<XmlElement> subjects)
        {
            foreach (XmlElement subject in subjects)
            {
                // AnalyseSubject counts only lines marked as passing, which on this path nothing
                // else marks.
                bool subtitleIfMissing = GetAttr(subject, "ShowSubtitlesIfMissing", "true").ToLower() == "true";
                foreach (XmlElement line in subject.GetElementsByTagName("Line"))
                    if (CheckFilter(line, subtitleIfMissing))
                        line.SetAttribute("ExportPassesFilter", "True");
                AnalyseSubject(subject);
            }
        }

        /// <summary>
        /// Counts the passing lines of one subject into mStatsData. It calls UpdateFileStatus with
        /// bFixAudioStatus false, so missing sounds are still flagged per Sound but the line's
        /// AudioStatus attribute is not rewritten here. Unlike ExportSubject, an unknown scene only
        /// shows a message and skips the subject instead of stopping the run.
        /// </summary>
        void AnalyseSubject(XmlElement subject)
        {
            XmlNodeList lines = subject.GetElementsByTagName("Line");
            string subjectName = GetAttr(subject, "Name", "");
          
          // A missing SceneId reads as 0; a non-numeric one makes int.Parse throw.
          int sceneId = int.Parse(GetAttr(subject, "SceneId", "0"));
          if(!mExportState.scenes.ContainsKey(sceneId))
          {
            MessageBox.Show("Error - Subject:" + subjectName + " is in a scene which doesn't exist - someone manually edited? Skipping.");
            return;
          }
            string sceneName = mExportState.scenes[sceneId].name;

            UpdateFileStatus(subjectName, sceneName, lines, false); // if a single line passes, whole subject passes

            foreach (XmlElement line in lines)
            {
                if (line.HasAttribute("ExportPassesFilter"))
                {
                    int characterId = int.Parse(GetAttr(line, "CharacterId", "0"));
                    // The CharacterId must have been registered by ProcessCharacters for this
                    // file, otherwise the dictionary lookup throws.
                    ExportCharacterData character = mExportState.characters[characterId];

                    StatsData.CharacterData cd = null;
                    StatsData.ActorData ad = null;

                    // Stats are keyed by display name, so two characters sharing a display name
                    // share one entry, and the actor stored is the last non-empty one seen.
                    if (!mStatsData.characters.ContainsKey(character.displayName))
                    {
                        cd = new StatsData.CharacterData();
                        cd.displayName = character.displayName;
                        mStatsData.characters[character.displayName] = cd;
                    }
                    else
                    {
                        cd = mStatsData.characters[character.displayName];
                    }

                    if (character.actor != "")
                        cd.actor = character.actor;

                    if (!mStatsData.actors.ContainsKey(character.actor))
                    {
                        ad = new StatsData.ActorData();
                        mStatsData.actors[character.actor] = ad;
                    }
                    else
                    {
                        ad = mStatsData.actors[character.actor];
                    }


                    // WIP forces Placeholder and the Rerecord flag forces Rerecord, the same
                    // overrides CheckFilter applies before filtering.
                    string textStatus = GetAttr(line, "TextStatus", "Written");
                    if (GetAttr(line, "WIP", "false").ToLower() == "true")
                    {
                        textStatus = "Placeholder";
                    }
                    string audioStatus = GetAttr(line, "AudioStatus", "Temp");
                    if (GetAttr(line, "Rerecord", "false").ToLower() == "true")
                    {
                        audioStatus = "Rerecord";
                    }

                    XmlNodeList lineSounds = line.GetElementsByTagName("Sound");
                    foreach (XmlElement lineSound in lineSounds)
                    {
                        // Splits on spaces and basic punctuation, then skips empty pieces and lone
                        // dashes: "Wait - what?!" gives "Wait", "-", "what", "", "" and counts 2
                        // words.
                        string[] words = GetAttr(lineSound, "Text", "").Split(new char[] { ' ', '.', ',', '!', '?', ';' });
                        int nLineWords = 0;

                        for (int nWord = 0; nWord < words.Length; nWord++)
                        {
                            string word = words[nWord].Trim();
                            if (word == "") continue;
                            if (word == "-") continue; // specific code for '-' - accept html/visual code standard
                            nLineWords++;
                        }

                        // Each Sound counts as one line, so a line with two sounds adds 2 to
                        // nLines.
                        cd.nLines++;
                        cd.nWords += nLineWords;

                        ad.nLines++;
                        ad.nWords += nLineWords;

                        mStatsData.nTotalLines++;
                        mStatsData.nTotalWords += nLineWords;

                        switch (textStatus)
                        {
                            case "Placeholder": mStatsData.nTotalTextPlaceholder++; break;
                            case "Written": mStatsData.nTotalTextWritten++; break;
                            case "Recordable": mStatsData.nTotalTextRecordable++; break;
                            case "Shippable": mStatsData.nTotalTextShippable++; break;
                            case "ToTranslators": mStatsData.nTotalTextToTranslators++; break;
                        }

                        // A sound whose file was not found is counted as Missing and not also
                        // under its audio status; its text status was already counted above.
                        if (GetAttr(lineSound, "ExportFileMissing", "") == "True")
                        {
                            mStatsData.nTotalAudioMissing++;
                            continue;
                        }
                        
                        switch (audioStatus)
                        {
                            case "Temp": mStatsData.nTotalAudioTemp++; break;
                            case "Rerecord": mStatsData.nTotalAudioRerecord++; break;
                            case "Final": mStatsData.nTotalAudioFinal++; break;
                        }

                    }
                }
            }           
        }

        /// <summary>
        /// Gathers the characters and actors of every file, then shows the picker once. The choice
        /// is appended to mExportState.filter, so this must run after the export has created
        /// mExportState with its filter, as ExportFolder and ExportFolderToFiles do.
        /// </summary>
        void SelectCharacters(List<string> files)
        {
            mCharacters.Clear();

            foreach (string file in files)
            {
                SelectCharactersInFile(file);
            }

            SetCharacterFilter();
        }

        /// <summary>
        /// Entries starting with "Actor: " go to the actor list with that 7-character prefix
        /// removed, so "Actor: Sam" becomes "Sam"; all others are character names, matching what
        /// CheckFilter compares against.
        /// </summary>
        void SetCharacterFilter()
        {
            string[] characters = new string[mCharacters.Count];
            mCharacters.Keys.CopyTo(characters, 0);

            CharacterFilter.Show(this, characters, out characters);

            foreach (string character in characters)
            {
                if (character.StartsWith("Actor: "))
                {
                    mExportState.filter.actors.Add(character.Substring(7));
                }
                else
                    mExportState.filter.characters.Add(character);
            }
        }

        /// <summary>
        /// Single-file form of the picker, listing only that file's characters and actors.
        /// </summary>
        void SelectCharacters(string sSourceFile)
        {
            mCharacters.Clear();
            SelectCharactersInFile(sSourceFile);
            SetCharacterFilter();
        }

        /// <summary>
        /// A file that fails to load or lacks a Characters node is reported and skipped, and the
        /// caller carries on with the next file.
        /// </summary>
        void SelectCharactersInFile(string sSourceFile)
        {
            // load file
            XmlDocument xmlFile = new XmlDocument();
            try
            {
                StreamReader reader = new StreamReader(sSourceFile);
                string text = reader.ReadToEnd();
                reader.Close();
                xmlFile.LoadXml(text);
            }
            catch (Exception e)
            {
                ReportError("Couldn't load file '" + sSourceFile + " " + e.Message);
                return;
            }
            XmlElement xmlRoot = xmlFile.LastChild as XmlElement;

            // get characters & their actors
            XmlElement eCharacters = FindChildElement(xmlRoot, "Characters");
            if (eCharacters == null)
            {
                ReportError("No <Characters> node in '" + sSourceFile);
                return;
            }
            XmlNodeList characters = eCharacters.GetElementsByTagName("Character");
            
            foreach (XmlElement character in characters)
            {
                string sName = GetAttr(character, "Name", "Unnamed");
                string sDisplayName = GetAttr(character, "DisplayName", "");
                if (sDisplayName == "")
                    sDisplayName = sName;
                string sActor = GetAttr(character, "Actor", "");

                // The first label seen for a name is kept; actor entries use the same string as
                // key and value, so repeats simply overwrite.
                if(!mCharacters.ContainsKey(sName))
                    mCharacters[sName] = sDisplayName + " (" + sName + ")";
                if (sActor != "")
                {
                    sActor = "Actor: " + sActor;
                    mCharacters[sActor] = sActor;
                }
            }
        }

        /// <summary>
        /// Returns the next letter or digit at or after alIndex, lower-cased, and advances alIndex
        /// past it; anything from '[' through the next ']' is skipped. Returns '\0' when the string
        /// runs out. For "[br]Hi!" from index 0 the tag is skipped, 'h' is returned and alIndex is
        /// left at 5.
        /// </summary>
        public static char NextLowerCaseCharacter(string a, ref int alIndex)
        {
            if (alIndex >= a.Length)
                return '\0';

            while (alIndex < a.Length)
            {
                char cur = a[alIndex++];
                if (cur == '[')
                {
                    while (alIndex < a.Length)
                    {
                        if (a[alIndex++] == ']')
                            break;
                    }
                }

                if(Char.IsLetterOrDigit(cur))
                    return Char.ToLower(cur);
            }
            
            return '\0';
        }

        /// <summary>
        /// Treats two strings as equal when their letters and digits match in order, ignoring case,
        /// spaces, punctuation and bracketed tags: "Hello, [br]World!" equals "hello world", but
        /// "hello world 2" does not.
        /// </summary>
        public static bool CompareDifference(string a, string b)
        {
            int aPos = 0, bPos = 0;
            // The loop runs until both strings are used up; a used-up string yields '\0', so a
            // longer tail with any letter or digit makes them differ.
            while (aPos < a.Length || bPos < b.Length)
            {
                char A = NextLowerCaseCharacter(a, ref aPos);
                char B = NextLowerCaseCharacter(b, ref bPos);

                if (A != B)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Builds one workbook for a whole folder. It makes one sheet per voice file that produced
        /// rows, then one per matching lang file when translation is on, and a leading Stats sheet
        /// if asked. It is saved as VoiceExport&lt;suffix&gt;.xlsx. Any failure reports an error
        /// and returns false before SaveAs, so nothing is written.
        /// </summary>
        public bool ExportFolder(string sSourceFolder, string sDestFolder, ExportFilter filter, string destSuffix="")
        {
            DirectoryInfo d = new DirectoryInfo(sSourceFolder);
            FileInfo[] fileInfo = d.GetFiles("*.voice", SearchOption.AllDirectories);

            List<string> files = new List<string>();
            foreach (FileInfo fi in fileInfo)
            {
                string name = Path.GetFileNameWithoutExtension(fi.FullName);

                // Ignored files are matched by file name without extension and without folder, so
                // "town" skips every town.voice under the source tree.
                if (!filter.ignoreFiles.Contains(name))
                    files.Add(fi.FullName);
            }

            // Sorted by full path, so worksheets appear in path order.
            files.Sort();

            List<string> langFiles = new List<string>();
            if (filter.translation)
            {
                DirectoryInfo langFolderInfo = new DirectoryInfo(filter.langFileFolder);
                FileInfo[] langFilesArray = langFolderInfo.GetFiles("*.lang", SearchOption.AllDirectories);
                // Lang files are matched case-insensitively by a substring of their name; an empty
                // search filter matches every .lang file.
                string searchFilter = filter.langFileSearchFilter.ToLower();
                foreach (FileInfo fi in langFilesArray)
                {
                    if (Path.GetFileNameWithoutExtension(fi.FullName).ToLower().Contains(searchFilter))
                        langFiles.Add(fi.FullName);
                }

                langFiles.Sort();

                // The diff file is read before any voice file is exported so ExportSubject can
                // leave out sounds that are unchanged from it; an empty diff path loads nothing.
                LoadDiffLang(filter.diffLang);
            }


            try
            {
                mExportState = new ExportState();
                mExportState.filter = filter;
                mStatsData = new StatsData();

                // The picker runs before any file is exported so the chosen names are in the
                // filter when CheckFilter runs.
                if (filter.selectCharacters)
                    SelectCharacters(files);

                foreach (string file in files)
                {
                    string sVoiceFileName = Path.GetFileNameWithoutExtension(file);

                    // Audio lookups for each voice file are prepared just before its lines are
                    // checked for missing sounds.
                    ApplicationSettings.CacheAudioFiles(sVoiceFileName);

                    try
                    {
                        if (!ExportSingleFile(sVoiceFileName, file))
                            return false;
                    }
                    catch (Exception e) { ReportError("Couldn't export file '" + sVoiceFileName + "' " + e.Message); return false; }
                }

                if (filter.translation)
                {
                    List<string> langFileNames = new List<string>();
                    foreach (string file in langFiles)
                    {
                        string sLangFileName = Path.GetFileNameWithoutExtension(file);

                        // Worksheet names must be unique in a workbook, so a repeated lang name
                        // gets its parent folder appended: after "...\base\en.lang",
                        // "...\dlc1\en.lang" becomes "en_dlc1".
                        foreach (string name in langFileNames)
                        {
                            if (sLangFileName == name)// handle multiple lang files with same name
                            {
                                string folder = Path.GetDirectoryName(file);
                                sLangFileName = sLangFileName + "_" + folder.Substring(folder.LastIndexOf('\\') + 1);
                            }
                        }
                        langFileNames.Add(sLangFileName);

                        try
                        {
                            if (!ExportSingleFileLang(sLangFileName, file))
                                return false;
                        }
                        catch (Exception e) { ReportError("Couldn't export file '" + sLangFileName + "' " + e.Message); return false; }

                    }
                }

                // The Stats sheet is added only after this check, so a workbook whose only content
                // would be stats counts as empty and is not saved.
                if (mExportState.excel.Workbook.Worksheets.Count == 0)
                {
                    MessageBox.Show("Export empty - filters didn't match any lines!");
                    return false;
                }

                if (mExportState.filter.includeStats)
                {
                    ExportStats();
                }

              FileInfo exportFile = new FileInfo(sDestFolder + "\\VoiceExport" + destSuffix + ".xlsx");
                mExportState.excel.SaveAs(exportFile);
                mExportState.lastFile = exportFile.FullName;
            }
            catch (Exception e) { ReportError("Couldn't export: " + e.Message); return false; }

            return true;
        }

        /// <summary>
        /// Writes one workbook per voice file that produced rows, named
        /// VoiceExport-&lt;name&gt;&lt;suffix&gt;.xlsx, and skips files with no matching rows.
        /// Translation and the stats sheet are not handled here. It fails only when no file
        /// produced any rows or a file could not be exported.
        /// </summary>
        public bool ExportFolderToFiles(string sSourceFolder, string sDestFolder, ExportFilter filter, string destSuffix = "")
        {
            DirectoryInfo d = new DirectoryInfo(sSourceFolder);
            FileInfo[] fileInfo = d.GetFiles("*.voice", SearchOption.AllDirectories);

            List<string> files = new List<string>();
            foreach (FileInfo fi in fileInfo)
            {
                string name = Path.GetFileNameWithoutExtension(fi.FullName);

                if (!filter.ignoreFiles.Contains(name))
                    files.Add(fi.FullName);
            }

            files.Sort();

            try
            {
                mExportState = new ExportState();
                mExportState.filter = filter;
                mStatsData = new StatsData();

                if (filter.selectCharacters)
                    SelectCharacters(files);

                int nExports = 0;

                foreach (string file in files)
                {
                    // NewFile is called before each voice file, and the worksheet count below is
                    // then checked per file to decide whether to save.
                    mExportState.NewFile();

                    string sVoiceFileName = Path.GetFileNameWithoutExtension(file);

                    ApplicationSettings.CacheAudioFiles(sVoiceFileName);

                    try
                    {
                        if (!ExportSingleFile(sVoiceFileName, file))
                            return false;
                    }
                    catch (Exception e) { ReportError("Couldn't export file '" + sVoiceFileName + "' " + e.Message); return false; }

                    if (mExportState.excel.Workbook.Worksheets.Count > 0)
                    {
                        nExports++;

                        FileInfo exportFile = new FileInfo(sDestFolder + "\\VoiceExport-" + sVoiceFileName + destSuffix + ".xlsx");
                        mExportState.excel.SaveAs(exportFile);
                        mExportState.lastFile = exportFile.FullName;
                    }
                }

                if (nExports == 0)
                {
                    ReportError("No lines found matching filter.");
                    return false;
                }

            }
            catch (Exception e) { ReportError("Couldn't export: " + e.Message); return false; }

            return true;
        }

        private void ReportError(string sError)
        {
            MessageBox.Show("Error: " + sError);
        }

        /// <summary>
        /// Exports a single voice file to VoiceExport-&lt;name&gt;.xlsx; the character picker, if
        /// enabled, lists only this file's characters.
        /// </summary>
        public bool ExportFile(string sSourceFile, string sDestFolder, ExportFilter filter)
        {
            try
            {
                mExportState = new ExportState();
                mExportState.filter = filter;
                mStatsData = new StatsData();

                if (filter.selectCharacters)
                    SelectCharacters(sSourceFile);

                string sVoiceFileName = Path.GetFileNameWithoutExtension(sSourceFile);
                ApplicationSettings.CacheAudioFiles(sVoiceFileName);



                if (!ExportSingleFile(sVoiceFileName, sSourceFile))
                    return false;

                if (mExportState.excel.Workbook.Worksheets.Count == 0)
                {
                    MessageBox.Show("Export empty - filters didn't match any lines!");
                    return false;
                }

                FileInfo fileInfo = new FileInfo(sDestFolder + "\\VoiceExport-" + sVoiceFileName + ".xlsx");
                mExportState.excel.SaveAs(fileInfo);
                mExportState.lastFile = fileInfo.FullName;
            }
            catch (Exception e) { ReportError("Couldn't export file '" + sSourceFile + " " + e.Message); return false; }

            return true;
        }

        /// <summary>
        /// Adds a worksheet named after the voice file, registers characters, sections and scenes,
        /// then writes the matching subjects. A missing Characters, Subjects or Scenes node returns
        /// false, which makes every caller abandon the whole export. The sheet is created before
        /// validation, so a failing file leaves its sheet in the unsaved workbook.
        /// </summary>
        bool ExportSingleFile(string sVoiceFileName, string sSourceFile)
        {
            // load file
            XmlDocument xmlFile = new XmlDocument();
            try
            {
                StreamReader reader = new StreamReader(sSourceFile);
                string text = reader.ReadToEnd();
                reader.Close();
                xmlFile.LoadXml(text);
            }
            catch (Exception e)
            {
                ReportError("Couldn't load file '" + sSourceFile + " " + e.Message);
                return false;
            }
            XmlElement xmlRoot = xmlFile.LastChild as XmlElement;

            // The sheet must exist before AddHeader, which writes into currentSheet.
            mExportState.currentSheet = mExportState.excel.Workbook.Worksheets.Add(sVoiceFileName);

            mExportState.Reset();
            mExportState.currentVoiceFile = sVoiceFileName;
            mExportState.AddHeader();

            // get characters & their actors
            XmlElement eCharacters = FindChildElement(xmlRoot, "Characters");
            if (eCharacters == null)
            {
                ReportError("No <Characters> node in '" + sVoiceFileName);
                return false;
            }
            XmlNodeList characters = eCharacters.GetElementsByTagName("Character");
            ProcessCharacters(characters);

            // get subjects
            XmlElement eSubjects = FindChildElement(xmlRoot, "Subjects");
            if (eSubjects == null)
            {
                ReportError("No <Subjects> node in '" + sVoiceFileName);
                return false;
            }
            XmlNodeList subjects = eSubjects.GetElementsByTagName("Subject");

            XmlElement eSections = FindChildElement(xmlRoot, "Sections");
            if (eSections != null)
            {
                XmlNodeList sections = eSections.GetElementsByTagName("Section");
                ProcessSections(sections);
            }
            else
            {
                // explicitly create scene from character list..for weird legacy reasons
                mExportState.FindSection("Default", true);
            }

            // get scenes
            XmlElement eScenes = FindChildElement(xmlRoot, "Scenes");
            if (eScenes == null)
            {
                ReportError("No <Scenes> node in '" + sVoiceFileName);
                return false;
            }
            XmlNodeList scenes = eScenes.GetElementsByTagName("Scene");
            ProcessScenes(scenes);
            // The file is counted before its rows are written, so files that end up with no rows
            // still add to nFiles.
            mStatsData.nFiles++;

            ExportSections(subjects);

            // kill the sheet if it's empty!
            if (mExportState.lineCount == 0)
            {
                // Callers decide whether anything was exported from the worksheet count, so a
                // sheet with no rows is removed here.
                mExportState.excel.Workbook.Worksheets.Delete(mExportState.currentSheet);
            }

            return true;
        }
        
        /// <summary>
        /// Reads a lang file into mDiffDictionary: each CATEGORY child of the root gives a
        /// category, keyed by its first attribute. Each entry is keyed by its own first attribute
        /// and holds its decoded text. In the text, "[u&lt;number&gt;]" becomes the character with
        /// that code, "[br]" or "[BR]" becomes "[br]", and any other bracketed tag is dropped.
        /// </summary>
        bool LoadDiffLang(string asDiffLangFile)
        {
            if (string.IsNullOrEmpty(asDiffLangFile))
                return false;

            mDiffDictionary = new Dictionary<string, Dictionary<string, string>>();

            // load file
            XmlDocument xmlFile = new XmlDocument();
            try
            {
                StreamReader reader = new StreamReader(asDiffLangFile);
                string text = reader.ReadToEnd();
                reader.Close();
                xmlFile.LoadXml(text);
            }
            catch (Exception e)
            {
                ReportError("Couldn't load diff file '" + asDiffLangFile + " " + e.Message);
                return false;
            }
            XmlElement xmlRoot = xmlFile.LastChild as XmlElement;



            // for each category
            foreach (XmlNode node in xmlRoot.ChildNodes)
            {
                // Only CATEGORY elements are read; any other child of the root is ignored.
                if (node.Name != "CATEGORY") continue;

                // The category name is the first attribute, whatever that attribute is called.
                string categoryName = node.Attributes[0].Value;

                Dictionary<string, string> IDToTranslationLine = new Dictionary<string, string>();

                // for each line
                foreach (XmlNode lineNode in node.ChildNodes)
                {
                    // Comments have no attributes and hold no line.
                    if (lineNode is XmlComment)
                        continue;

                    // utf - 16
                    string sLangFileID = lineNode.Attributes[0].Value;


                    // Decoded text is built one character at a time from the entry's inner text.
                    string translationString = "";

                    // string parsing
                    for (int j = 0; j < lineNode.InnerText.Length; j++)
                    {
                        // A '[' with no ']' after it is not a tag, so it is kept as text.
                        if (lineNode.InnerText[j] == '[' && lineNode.InnerText.IndexOf(']', j) != -1)
                        {
                            // For "A[u66]C", j sits on '[', end on ']', index is moved past "[u",
                            // "66" parses to 66 and the result is "ABC".
                            int index = j + 1;
                            int end = lineNode.InnerText.IndexOf(']', j);// next ave bracket
                            // need to crop it before converting.
                            
                            if (lineNode.InnerText[j + 1] == 'u'
                                && lineNode.InnerText.Length > j + 2
                                && Char.IsDigit(lineNode.InnerText[j+2]))
                            {
                                index++; // skip over the [ 
                                int utfvalue;
                                if (Int32.TryParse(lineNode.InnerText.Substring(index, end - index), out utfvalue))
                                    translationString += System.Convert.ToChar(utfvalue);
                            }

                            // I don't know if these is enough to correctly handle sequences like [B[tr]. I think probably not... handling it for the moment
                            else if(((lineNode.InnerText[j+1]=='b' &&  lineNode.InnerText[j+2]=='r' && lineNode.InnerText[j+3]==']')
                            || (lineNode.InnerText[j+1]== 'B' &&  lineNode.InnerText[j+2]=='R' && lineNode.InnerText[j+3]==']')))
                            {
                                translationString += "[br]";
                            }

                            // Jumping to the ']' means the loop's increment resumes right after
                            // the tag, so unrecognised tags such as "[pause]" vanish from the
                            // text.
                            j = end;
                        }
                        else
                            translationString += lineNode.InnerText[j];
                    }
                    // When an ID repeats within a category, the first entry's text is kept.
                    if (!IDToTranslationLine.ContainsKey(sLangFileID))
                        IDToTranslationLine.Add(sLangFileID, translationString);
                }

                mDiffDictionary.Add(categoryName, IDToTranslationLine);
            }

            return false;
        }
        
        /// <summary>
        /// Adds one worksheet for a lang file: each CATEGORY gets a section header, each XML
        /// comment becomes a subject-style row labelled "Comment", and each entry is decoded the
        /// same way as in LoadDiffLang. Entries unchanged from the diff file are left out. Row
        /// numbers count across all categories of the file.
        /// </summary>
        bool ExportSingleFileLang(string sLangFileName, string sSourceFile)
        {
            XmlDocument xmlFile = new XmlDocument();
            try
            {
                StreamReader reader = new StreamReader(sSourceFile);
                string text = reader.ReadToEnd();
                reader.Close();
                xmlFile.LoadXml(text);
            }
            catch (Exception e)
            {
                ReportError("Couldn't load file '" + sSourceFile + " " + e.Message);
                return false;
            }
            XmlElement xmlRoot = xmlFile.LastChild as XmlElement;

            mExportState.currentSheet = mExportState.excel.Workbook.Worksheets.Add(sLangFileName);

            mExportState.Reset();
            // langFile is set after Reset and before AddHeader, so the header for this sheet is
            // written with the flag already on.
            mExportState.langFile = true;
            mExportState.currentVoiceFile = sLangFileName;
            mExportState.AddHeader();

            int line = 0;
            // for each category
            foreach (XmlNode node in xmlRoot.ChildNodes)
            {
                if (node.Name != "CATEGORY") continue;

                // As in LoadDiffLang, the category name is read from the first attribute so it
                // lines up with the diff dictionary's keys.
                string categoryName = node.Attributes[0].Value;
                ExportSectionData sectionData = new ExportSectionData();
                sectionData.name = categoryName;
                sectionData.desc = "Lang file category";
                mExportState.AddSectionHeader(sectionData);

                // for each line
                foreach (XmlNode lineNode in node.ChildNodes)
                {
                    if (lineNode is XmlComment)
                    {
                        mExportState.AddSubjectHeader(lineNode.InnerText, "", "Comment");
                        continue;
                    }

                    // The entry ID is the first attribute and is written to the ID column and used
                    // for the diff lookup.
                    string sLangFileID = lineNode.Attributes[0].Value;
                    string origString = "";

                    // string parsing
                    for (int j = 0; j < lineNode.InnerText.Length; j++)
                    {
                        // A '[' with no ']' after it is not a tag, so it is kept as text.
                        if (lineNode.InnerText[j] == '[' && lineNode.InnerText.IndexOf(']', j) != -1)
                        {
                            // Any tag starting "[u" is parsed as a character code; if the rest is
                            // not a number, TryParse fails and the tag is dropped.
                            int index = j + 1;
                            int end = lineNode.InnerText.IndexOf(']', j);
                            // need to crop it before converting.

                            if (lineNode.InnerText[j + 1] == 'u')// use
                            {
                                index++; // skip over the [ 
                                int utfvalue;
                                if (Int32.TryParse(lineNode.InnerText.Substring(index, end - index), out utfvalue))
                                    origString += System.Convert.ToChar(utfvalue);
                            }
                            else if ((lineNode.InnerText[j + 1] == 'b' && lineNode.InnerText[j + 2] == 'r' && lineNode.InnerText[j + 3] == ']')
                            || (lineNode.InnerText[j + 1] == 'B' && lineNode.InnerText[j + 2] == 'R' && lineNode.InnerText[j + 3] == ']'))
                            {
                                origString += "[br]";
                            }
                            j = end;
                        }
                        else
                            origString += lineNode.InnerText[j];
                    }

                    // An entry is skipped only when the diff file has the same category and ID and
                    // CompareDifference finds the texts equal; new or changed entries are written.
                    if (mDiffDictionary != null
                        && mDiffDictionary.ContainsKey(categoryName)// lang already contains the category
                        && mDiffDictionary[categoryName].ContainsKey(sLangFileID) // diff file already contains the line
                        && CompareDifference(mDiffDictionary[categoryName][sLangFileID], origString))// ignore to do
                        continue;// don't export these lines


                    // Words are counted by spaces and line breaks only.
                    char[] delims = new[] { ' ', '\r', '\n' };
                    string[] tempString = origString.Split(delims, StringSplitOptions.RemoveEmptyEntries);
                    mlWordCount += tempString.Length;


                    // Uses the same column order as the voice rows, filling in only the row
                    // number, text and ID; the row is marked as not passing the filter.
                    mExportState.AddLine(line++, "", "", origString, "", "", "", sLangFileID, false, "", "");
                }
            }

            return true;
        }
        
        /// <summary>
        /// Each Section element's name and description are handed to FindSection with true, and the
        /// description is set on the section it returns. A missing Name becomes "Default", the same
        /// default subjects use for their Section attribute.
        /// </summary>
        void ProcessSections(XmlNodeList sections)
        {
            foreach (XmlElement section in sections)
            {
                string sSectionName = GetAttr(section, "Name", "Default");
                string sSectionDesc = GetAttr(section, "Desc", "");

                mExportState.FindSection(sSectionName, true).desc = sSectionDesc;
            }
        }

        /// <summary>
        /// Sections are written in mExportState order, not in subject order in the file. A subject
        /// is written once under each registered section whose name matches its Section attribute;
        /// with no match it is not written at all.
        /// </summary>
        void ExportSections(XmlNodeList subjects)
        {
            foreach (ExportSectionData section in mExportState.sections)
            {
                // subjects in this section
                List<XmlElement> subjectsInSection = new List<XmlElement>();
                foreach (XmlElement subject in subjects)
                {
                    if (GetAttr(subject, "Section", "Default") == section.name)
                        subjectsInSection.Add(subject);
                }

                ExportSection(section, subjectsInSection);
            }
        }

        /// <summary>
        /// The header flag is shared by all subjects of the section, so the header is written just
        /// before the first subject that produces output; a section with no output gets no header.
        /// </summary>
        void ExportSection(ExportSectionData section, List<XmlElement> subjects)
        {
            bool bSectionHeaderWritten = false;
            foreach (XmlElement subject in subjects)
            {
                ExportSubject(section, subject, ref bSectionHeaderWritten);
            }
        }
        
        /// <summary>
        /// First pass: marks filter-passing lines, checks the diff for changed sounds and tracks
        /// Prio order. The subject is written only if some line passes and the diff check passes.
        /// The second pass writes one row per sound, then AnalyseSubject adds the passing lines to
        /// the stats. A missing or unknown scene id throws, which aborts the export through the
        /// callers' catch blocks.
        /// </summary>
        void ExportSubject(ExportSectionData section, XmlElement subject, ref bool bHeaderWritten)
        {
            string subjectName = GetAttr(subject, "Name", "");

            // A SceneId of -1 is rejected explicitly; a missing attribute reads as 0, which must
            // then be a registered scene.
            int sceneId = int.Parse(GetAttr(subject, "SceneId", "0"));
            if (sceneId == -1)
                throw new Exception("Subject '" + subjectName + "' is missing a scene ID, and so export can't continue.");

            if (!mExportState.scenes.ContainsKey(sceneId))
                throw new Exception("Subject '" + subjectName + "' has an invalid scene ID, and so export can't continue.");

            string sceneName = mExportState.scenes[sceneId].name;

            // UpdateFileStatus runs before CheckFilter below so that lines with missing sounds
            // already carry AudioStatus "Missing" when they are filtered.
            XmlNodeList lines = subject.GetElementsByTagName("Line");

            bool subjectPassedFilter = false;                                       // at least one line passes filter
            bool singleLine = GetAttr(subject, "UseSingleRandomLine", "false").ToLower() == "true";
            bool subtitleIfMissing = GetAttr(subject, "ShowSubtitlesIfMissing", "true").ToLower() == "true";
            bool variedPrio = false;                                                // interacting with both prio sets
            bool inOrder = true;                                                    // desc prio
            int lastPrio = 100000;


            // cache output file - will use empty string if nothing is found, so there is no point checking later
            UpdateFileStatus(subjectName, sceneName, lines);

            // for each line
            bool passedKeyFilter = false;
            // passedKeyFilter spans every line and sound of the subject, including lines that fail
            // the status filter.
            foreach (XmlElement line in lines)
            {
                bool lineResult = CheckFilter(line, subtitleIfMissing);

                foreach (XmlElement lineSound in line.GetElementsByTagName("Sound"))
                {
                    string text = GetAttr(lineSound, "Text", "");
                    string exportId = GetAttr(lineSound, "ExportFileID", "");

                    // With no diff loaded every subject passes this check; otherwise the category
                    // is "Voices_" plus the voice file name, so file "town" is looked up under
                    // "Voices_town".
                    if (mDiffDictionary == null)
                    {
                        passedKeyFilter = true;
                        continue;
                    }

                    //check the key first
                    string categoryName = "Voices_" + mExportState.currentVoiceFile;

                    // A sound that matches its diff entry does not make the subject pass; one new
                    // or changed sound, or a voice file missing from the diff, is enough, which is
                    // why the loop breaks.
                    if (mDiffDictionary.ContainsKey(categoryName)
                        && mDiffDictionary[categoryName].ContainsKey(exportId)
                        && CompareDifference(mDiffDictionary[categoryName][exportId], text))
                        continue;

                    passedKeyFilter = true;
                    break;
                }


                if (lineResult)
                {
                    subjectPassedFilter = true;                // record that this subject line passed (it's 'true' if any lines do pass as it means we write something out)
                    line.SetAttribute("ExportPassesFilter", "True");    // copy over to our new export tracking XML - to save checking the filter twice (we don't filter on characters above)
                }

                // Prio defaults to 0; a non-numeric value makes int.Parse throw.
                int nPrio = int.Parse(GetAttr(line, "Prio", "0"));

                // The starting value only marks that no earlier line exists, so comparisons begin
                // with the second line.
                if (lastPrio != 100000)
                {
                    if (nPrio != lastPrio)
                        variedPrio = true;

                    if (nPrio > lastPrio)
                        inOrder = false;
                }
                lastPrio = nPrio;
            }

            if (subjectPassedFilter == false)
                return;// we don't export this subject at all

            if (passedKeyFilter == false)
                return; // subject shown, but this line didn't pass the fiter


            // The section header is written lazily here, only once a subject has shown it has
            // output.
            if (bHeaderWritten == false)
            {
                mExportState.AddSectionHeader(section);
                bHeaderWritten = true;
            }

            // pass on the data
            string sAdditionalInfo = "";
            // Prio values 3, 3, 3 give "Single Random Line"; 3, 2, 1 vary and never rise, giving
            // "Single Lines, In Order"; 1, 3 rise, giving "Single Random Line, Mixed Order".
            if (singleLine)
            {
                if (!variedPrio)
                    sAdditionalInfo = "Single Random Line";
                else if (inOrder)
                    sAdditionalInfo = "Single Lines, In Order";
                else
                    sAdditionalInfo = "Single Random Line, Mixed Order";
            }

            // exportLine counts Line elements written, and advances only when at least one sound
            // of the line produced a row.
            int exportLine = 0;
            mExportState.AddSubjectHeader(subjectName, GetAttr(subject, "Desc", ""), sAdditionalInfo);
            foreach (XmlElement line in lines)
            {
                
                int characterId = int.Parse(GetAttr(line, "CharacterId", "0"));
                
                // The character must have been registered for this file; an unknown id throws
                // here.
                ExportCharacterData character = mExportState.characters[characterId];

                bool bPassesFilter = line.HasAttribute("ExportPassesFilter");

                string textStatus = GetAttr(line, "TextStatus", "Written");
                string audioStatus = GetAttr(line, "AudioStatus", "Temp");

                XmlNodeList lineSounds = line.GetElementsByTagName("Sound");
                // we now have a single spoken line per sound block within the XML line

                int soundIndex = 0;
                foreach (XmlElement lineSound in lineSounds)
                {
                    string text = GetAttr(lineSound, "Text", "");

                    // soundIndex only grows when a row is written, so direction, context and
                    // comment go on the first row actually written for the line, even if earlier
                    // sounds were skipped.
                    string direction = soundIndex==0 ? GetAttr(line, "Direction","") : "";
                    string context = soundIndex==0? GetAttr(line, "Context", ""): "";
                    string comment = soundIndex==0?GetAttr(line, "Comment", ""):"";

                    string LangFileID = GetAttr(lineSound, "ExportFileID", "");

                    string TextTranslatedStatus = textStatus;
                    string AudioTranslatedStatus = audioStatus;
                    // The status column shows Missing per sound when UpdateFileStatus flagged its
                    // file as not found, whatever the line's status says.
                    if (GetAttr(lineSound, "ExportFileMissing", "") == "True")
                    {
                        AudioTranslatedStatus = "Missing";
                    }
                    

                    if (mDiffDictionary != null)
                    {
                        //check the key first
                        string categoryName = "Voices_" + mExportState.currentVoiceFile;
                        if (mDiffDictionary.ContainsKey(categoryName))
                        {
                            if (mDiffDictionary[categoryName].ContainsKey(LangFileID))
                            {
                                // With a diff file loaded, sounds unchanged from the diff are left
                                // out; a sound with no matching category or ID is still written.
                                if(CompareDifference(mDiffDictionary[categoryName][LangFileID], text))
                                    continue;
                            }
                        }
                    }

                    // The word count is added before the showContext and pass check, so it
                    // includes sounds that do not get a row.
                    char[] delims = new[] { ' ', '\r', '\n' };
                    string[] tempString = text.Split(delims, StringSplitOptions.RemoveEmptyEntries);
                    mlWordCount += tempString.Length;

                    // With showContext, lines that failed the filter are still written, marked as
                    // not passing, so surrounding dialogue appears around the passing lines.
                    if (mExportState.filter.showContext || bPassesFilter)
                    {
                        mExportState.AddLine(exportLine, character.displayName, direction, text, context, character.actor, comment, LangFileID, bPassesFilter, AudioTranslatedStatus, TextTranslatedStatus);
                        soundIndex++;
                    }
                }
                if (soundIndex > 0)
                    exportLine++;// we have written out at least this line once
            }

            // Stats are gathered only for subjects that reached this point, and only from their
            // passing lines.
            AnalyseSubject(subject);
        }


        /// <summary>
        /// Adds a Stats sheet, moves it to the front of the workbook, and writes per-character
        /// rows, per-actor rows, then the totals and status breakdowns from mStatsData. Rows are
        /// numbered from 1 in dictionary order.
        /// </summary>
        private void ExportStats()
        {
            mExportState.currentSheet = mExportState.excel.Workbook.Worksheets.Add("Stats");

            mExportState.excel.Workbook.Worksheets.MoveToStart("Stats");

            mExportState.Reset();
            mExportState.currentVoiceFile = "Stats";

            mExportState.FormatStatsSheet();

            // character stats
            {
                int stubIndex = 0;
                mExportState.AddStatsCharacterHeader();

                foreach (KeyValuePair<string, StatsData.CharacterData> p in mStatsData.characters)
                {
                    stubIndex++;

                    string sActor = p.Value.actor;
                    // A whitespace-only actor is written as an empty cell.
                    if (string.IsNullOrWhiteSpace(sActor))
                        sActor = "";

                    mExportState.AddStatsCharacter(stubIndex, p.Value.displayName, sActor, p.Value.nLines, p.Value.nWords);
                }
            }
            {
                mExportState.AddBlankLine();

                int stubIndex = 0;

                mExportState.AddStatsActorHeader();

                foreach (KeyValuePair<string, StatsData.ActorData> a in mStatsData.actors)
                {
                    stubIndex++;

                    mExportState.AddStatsActor(stubIndex, a.Key, a.Value.nLines, a.Value.nWords);
                }
            }

            mExportState.AddBlankLine();
            mExportState.AddStatsPair("Total Lines:", mStatsData.nTotalLines);
            mExportState.AddStatsPair("Total Words:", mStatsData.nTotalWords);

            mExportState.AddBlankLine();
            mExportState.AddStatsHeader("Line Status");
            mExportState.AddStatsSubPair("Placeholder:", mStatsData.nTotalTextPlaceholder);
            mExportState.AddStatsSubPair("Written:", mStatsData.nTotalTextWritten);
            mExportState.AddStatsSubPair("Recordable:", mStatsData.nTotalTextRecordable);
            mExportState.AddStatsSubPair("Shippable:", mStatsData.nTotalTextShippable);
            mExportState.AddStatsSubPair("ToTranslators:", mStatsData.nTotalTextToTranslators);

            mExportState.AddBlankLine();
            mExportState.AddStatsHeader("Audio Status");
            mExportState.AddStatsSubPair("Missing:", mStatsData.nTotalAudioMissing);
            mExportState.AddStatsSubPair("Temp:", mStatsData.nTotalAudioTemp);
            mExportState.AddStatsSubPair("Rerecord:", mStatsData.nTotalAudioRerecord);
            mExportState.AddStatsSubPair("Final:", mStatsData.nTotalAudioFinal);
        }
        
        /// <summary>
        /// Resolves each sound's audio file name, using the FileName attribute or else one
        /// generated from scene, subject, 1-based line position, character name and 1-based sound
        /// position. A sound is flagged ExportFileMissing when no "&lt;name&gt;.ogg" is found. The
        /// name is always stored as ExportFileID, which also serves as the lang ID for diff
        /// lookups. With bFixAudioStatus, a line with any missing sound gets AudioStatus "Missing".
        /// </summary>
        void UpdateFileStatus(string sSubjectName, string sScene, XmlNodeList lines, bool bFixAudioStatus = true)
        {
            int line = 0;
            foreach (XmlElement lineElem in lines)
            {
                int characterId = int.Parse(GetAttr(lineElem, "CharacterId", "0"));
                ExportCharacterData character = mExportState.characters[characterId];
                
                XmlNodeList lineSounds = lineElem.GetElementsByTagName("Sound");
                // we now have a single spoken line per sound block within the XML line
                
                int soundIndex = 0;
                bool allAudioFound = true;
                foreach (XmlElement lineSound in lineSounds)
                {
                    string fileName = GetAttr(lineSound, "FileName", ""); // unnamed will be ""

                    // Line positions count every Line in the subject, passing or not, so the first
                    // sound of the first line uses 1 and 1.
                    if(fileName == "")// generate the 'automatic' file name
                        fileName = App.GenerateFileName(sScene, sSubjectName, line + 1, character.name, soundIndex + 1);

                    // An empty result from FindAudioFile is taken to mean the file was not found.
                    if (ApplicationSettings.FindAudioFile(fileName + ".ogg") == "")
                    {
                        lineSound.SetAttribute("ExportFileMissing", "True");
                        allAudioFound = false;
                    }

                    lineSound.SetAttribute("ExportFileID", fileName);
                    
                    soundIndex++;
                }

                if (!allAudioFound && bFixAudioStatus)
                {
                    lineElem.SetAttribute("AudioStatus", "Missing");
                }
                line++;
            }
        }

        /// <summary>
        /// Three tests must all pass: text status, audio status and character or actor. WIP
        /// rewrites the line's TextStatus to Placeholder, and the Rerecord flag rewrites
        /// AudioStatus to Rerecord unless it is already Missing. These rewrites stay in the XML for
        /// later steps. A status value not listed in a switch fails its test.
        /// </summary>
        bool CheckFilter(XmlElement line, bool subtitleIfMissing)
        {
            ExportFilter filter = mExportState.filter;

            bool textPasses = false;
                string textStatus = GetAttr(line, "TextStatus", "Written");
                if (GetAttr(line, "WIP", "false").ToLower() == "true")
                {
                    textStatus = "Placeholder";
                    line.SetAttribute("TextStatus", "Placeholder");
                }
                
                switch (textStatus)
                {
                    case "Placeholder": if(filter.includeTextPlaceholder) textPasses=true; break;
                    case "Written": if (filter.includeTextWritten) textPasses = true; break;
                    case "Recordable": if (filter.includeTextRecordable) textPasses = true; break;
                    case "Shippable": if (filter.includeTextShippable) textPasses = true; break;
                    case "ToTranslators": 
                        if (filter.includeTextToTranslators) textPasses = true; 
                        break;
                }
                
            bool audioPasses = false;
                string audioStatus = GetAttr(line, "AudioStatus", "Temp");
                if (GetAttr(line, "Rerecord", "false").ToLower() == "true" && audioStatus != "Missing")
                {
                    audioStatus = "Rerecord";
                    line.SetAttribute("AudioStatus", "Rerecord");
                }
                switch (audioStatus)
                {
                    // Missing audio passes only when Missing is included, and not for Shippable or
                    // ToTranslators text in a subject whose ShowSubtitlesIfMissing is "false": a
                    // Shippable line with no audio in such a subject fails even with Missing
                    // selected.
                    case "Missing": 
                        if(!filter.includeAudioMissing || 
                            ((textStatus == "ToTranslators" || textStatus == "Shippable") && subtitleIfMissing == false)
                        ) break; 
                        audioPasses= true;
                        break;
                    case "Temp": if(filter.includeAudioTemp) audioPasses = true; break;
                    case "Rerecord": if(filter.includeAudioRerecord) audioPasses = true; break;
                    case "Final": if (filter.includeAudioFinal) audioPasses= true; break;
                }

            bool characterPasses = true;
            // With no characters or actors selected every line passes this test; otherwise the
            // character's name must be listed, or its non-empty actor must be.
            if (filter.characters.Count > 0 || filter.actors.Count>0)
            {
                characterPasses = false;
                
                int characterId = int.Parse(GetAttr(line, "CharacterId", "0"));
                ExportCharacterData character = mExportState.characters[characterId];
                
                if(filter.characters.Contains(character.name))
                    characterPasses = true;
                if (character.actor != "" && filter.actors.Contains(character.actor))
                    characterPasses = true;
            }

            return textPasses & audioPasses & characterPasses;
        }

        /// <summary>
        /// Registers each character by ID for the current file. The display name falls back to the
        /// name when empty or "Unknown", and a repeated ID overwrites the earlier entry.
        /// </summary>
        void ProcessCharacters(XmlNodeList characters)
        {
            foreach (XmlElement character in characters)
            {
                ExportCharacterData c = new ExportCharacterData();
                c.id = int.Parse(GetAttr(character, "ID", "0"));
                c.name = GetAttr(character, "Name", "Unnamed");
                c.displayName = GetAttr(character, "DisplayName", "");
                if (c.displayName == "" || c.displayName=="Unknown")
                    c.displayName = c.name;

                c.actor = GetAttr(character, "Actor", "");

                mExportState.characters[c.id] = c;
            }
        }

        /// <summary>
        /// Registers each scene by ID; a repeated ID overwrites the earlier entry, and a missing
        /// one maps to 0.
        /// </summary>
        void ProcessScenes(XmlNodeList scenes)
        {
            foreach (XmlElement scene in scenes)
            {
                ExportSceneData s = new ExportSceneData();
                s.id = int.Parse(GetAttr(scene, "ID", "0"));
                s.name = GetAttr(scene, "Name", "Unnamed");

                mExportState.scenes[s.id] = s;
            }
        }
        
        /// <summary>
        /// The default is used only when the attribute is absent; a present but empty attribute
        /// returns "", so Section="" does not fall back to "Default".
        /// </summary>
        static string GetAttr(XmlElement elem, string name, string asDefault)
        {
            if(!elem.HasAttribute(name))
                return asDefault;

            return elem.GetAttribute(name);
        }

        /// <summary>
        /// GetElementsByTagName searches all descendants, not just direct children, so this returns
        /// the first element with that name anywhere under root, in document order.
        /// </summary>
        static XmlElement FindChildElement(XmlElement root, string sElemName)
        {
            XmlNodeList cs = root.GetElementsByTagName(sElemName);
            if (cs.Count == 0)
                return null;
            return cs[0] as XmlElement;
        }

        /// <summary>
        /// Checked events raised before the window is loaded are ignored; Window_Loaded sets the
        /// same enabled state itself after restoring the radios.
        /// </summary>
        private void FileOrFolder_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
                return;
            mSingleFile.IsEnabled = mRadioFolder.IsChecked == true;

        }

    }
}
