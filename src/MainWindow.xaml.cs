using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml;
using System.Speech.Recognition;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Threading;
using System.Windows.Threading;

using Microsoft.Win32;
using Path = System.IO.Path;

namespace Voicehandler
{
    /// <summary>
    /// Parameterless delegate used to cast anonymous methods so they can be passed to
    /// Dispatcher.Invoke and BeginInvoke, which take a plain Delegate.
    /// </summary>
    public delegate void MethodInvoker();

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Member variables
        /// <summary>
        /// Watcher on the open document's .voice file; it is replaced after each load and save, and
        /// NewFile stops and disposes it.
        /// </summary>
        FileSystemWatcher mpLocalVoiceFileWatcher = null;
        FileSystemWatcher mpLocalEventFileWatcher = null;
        /// <summary>
        /// Watchers on the global .voice and .event files from the config; OnFileChanged decides
        /// between a global and a local reload by comparing the event sender with these two
        /// references.
        /// </summary>
        FileSystemWatcher mpGlobalVoiceFileWatcher = null;
        FileSystemWatcher mpGlobalEventFileWatcher = null;

        /// <summary>
        /// Millisecond timestamps of the last handled global and local change events (the local one
        /// also of the last own save); events within 100 ms after them are ignored. With -1000, the
        /// check compares now with -900, so the first event always passes.
        /// </summary>
        long mfGlobalFileDelay = -1000;
        long mfLocalFileDelay = -1000;

        /// <summary>
        /// Folder preselected in the speech, stats and clean dialogs when not blank; when blank,
        /// each dialog uses its own default.
        /// </summary>
        string _SpeechPath = "";

        /// <summary>
        /// Set by the Close command once it has asked about unsaved changes, so that
        /// Window_Closing does not ask again.
        /// </summary>
        bool mbChangesChecked = false;
        #endregion // Member variables

        #region General functions
        /// <summary>
        /// Setting en-US on the current thread before InitializeComponent makes number parsing and
        /// formatting on this thread use '.' as the decimal separator regardless of the system
        /// locale.
        /// </summary>
        public MainWindow()
        {
            // prepare all numbers as en-US to avoid issues with , and . interpretation
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");

            InitializeComponent();
            // Starts as the bare name; LoadVoice appends the document name after a successful
            // document load.
            AppTitle = "Voice Handler";
        }


        /// <summary>
        /// Load the last file loaded at startup
        /// </summary>
        private void LoadLastFile()
        {
            // NewFile runs first, so the UI is reset and the global voice data loaded even when
            // there is no last file or it fails to load.
            NewFile();
            if (Properties.Settings.Default.LastFile.Length > 0)
            {
                ApplicationSettings.FileName = Properties.Settings.Default.LastFile;
                // Silent load: a last file that can't be read or parsed leaves an empty document
                // without an error box, and no watcher is created for it.
                if (LoadVoice(ApplicationSettings.FileName, false, true))
                {
                    mpLocalVoiceFileWatcher = TrackFileChanges(ApplicationSettings.FileName + ".voice");
                }
            }
        }


        /// <summary>
        /// Load the settings for the databases to be connected
        /// </summary>
        public void LoadDatabaseSettings()
        {
            // get last used settings file, and use it by default
            string[] SettingsPath = { "SOFTWARE", "HPL", "Voicehandler" };
            // Walks the key path from HKEY_CURRENT_USER; CreateSubKey opens a subkey that exists
            // and creates one that doesn't, so the walk works on the first and every later run.
            RegistryKey path = Registry.CurrentUser;
            for (int i = 0; i < SettingsPath.Length; i++)
            {
                path = path.CreateSubKey(SettingsPath[i]);
            }

            // A missing value returns the empty default, which falls through to
            // database_config.cfg.
            string settingsFile = path.GetValue("DatabaseSettingsFile", "") as string;
            if (String.IsNullOrWhiteSpace(settingsFile))
            {
                // if no settings file in registry, use default
                settingsFile = "database_config.cfg";
            }

            if (!String.IsNullOrWhiteSpace(settingsFile))
            {
                try
                {
                    XmlDocument configDoc = new XmlDocument();
                    // With no resolver, external entities and DTD references in the config are not
                    // fetched.
                    configDoc.XmlResolver = null;
                    // The config is always read from the config folder beside the executing
                    // assembly. An exception while loading or parsing ends the parse at that
                    // point; settings already applied stay, and the watcher setup below still
                    // runs.
                    configDoc.Load(System.IO.Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location) + "\\config\\" + settingsFile);

                    // Settings are read as attributes of the document's last top-level node, with
                    // the sections as its children.
                    XmlNode xmlNode = configDoc.LastChild;
                    if (xmlNode.Attributes["GlobalVoiceFile"] != null)
                    {
                        // Stored without extension, e.g. 'data/global.voice' becomes
                        // 'data\global'; .voice or .event is appended again wherever the file is
                        // opened or watched.
                        ApplicationSettings.GlobalVoiceFile = System.IO.Path.GetDirectoryName(xmlNode.Attributes["GlobalVoiceFile"].Value) + "\\" + System.IO.Path.GetFileNameWithoutExtension(xmlNode.Attributes["GlobalVoiceFile"].Value);
                    }
                    if (xmlNode.Attributes["GlobalEventFile"] != null)
                    {
                        ApplicationSettings.GlobalEventFile = System.IO.Path.GetDirectoryName(xmlNode.Attributes["GlobalEventFile"].Value) + "\\" + System.IO.Path.GetFileNameWithoutExtension(xmlNode.Attributes["GlobalEventFile"].Value);
                    }
                    if (xmlNode.Attributes["AllowLocalId"] != null)
                    {
                        // Only 'false' in any letter case sets DisableLocalId; any other value
                        // clears it, and a missing attribute leaves it as it was.
                        ApplicationSettings.DisableLocalId = (xmlNode.Attributes["AllowLocalId"].Value.ToLower() == "false");
                    }

                    // Output types are rebuilt on every call; triggers and facial animations are
                    // added to GlobalData without any clearing in this method.
                    ApplicationSettings.OutputTypes.Clear();

                    // Load output types and facial expressions
                    if (xmlNode.FirstChild != null)
                    {
                        // Child nodes are told apart by name, and names other than the three
                        // handled here are ignored.
                        foreach (XmlNode node in xmlNode.ChildNodes)
                        {
                            if (node.Name == "OutputTypes")
                            {
                                foreach (XmlNode node2 in node.ChildNodes)
                                {
                                    if (node2.Attributes["Name"] != null)
                                    {
                                        ApplicationSettings.OutputTypes.Add(node2.Attributes["Name"].Value);
                                    }
                                }
                            }
                            else if(node.Name == "Triggers")
                            {
                                foreach(XmlNode triggerNode in node.ChildNodes)
                                {
                                    if(triggerNode.Attributes["Name"] != null)
                                    {
                                        string name = triggerNode.Attributes["Name"].Value;
                                        string description = (triggerNode.Attributes["Description"] != null) ? triggerNode.Attributes["Description"].Value : "";
                                        // AddTrigger returns the trigger, whose criteria list is
                                        // then filled from the Name attribute of each child node.
                                        Trigger trigger = GlobalData.AddTrigger(name, description);

                                        foreach(XmlNode criterion in triggerNode.ChildNodes)
                                        {
                                            if (criterion.Attributes["Name"] != null)
                                            {
                                                trigger.mvCriteria.Add(criterion.Attributes["Name"].Value);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (node.Name == "FacialExpressions")
                            {
                                foreach (XmlNode node2 in node.ChildNodes)
                                {
                                    if (node2.Attributes["Name"] != null)
                                    {
                                        string name = node2.Attributes["Name"].Value;
                                        string animation = (node2.Attributes["Animation"] != null) ? node2.Attributes["Animation"].Value : "";
                                        // An expression with no Animation attribute, or an empty
                                        // one, is not registered.
                                        if (!String.IsNullOrEmpty(animation))
                                        {
                                            GlobalData.AddFacialAnimation(name, animation);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }

            // Old global watchers are stopped before disposal so none raises an event while being
            // replaced; new ones are created only for files the config names.
            if (mpGlobalEventFileWatcher != null)
            {
                mpGlobalEventFileWatcher.EnableRaisingEvents = false;
                mpGlobalEventFileWatcher.Dispose();
            }
            if (mpGlobalVoiceFileWatcher != null)
            {
                mpGlobalVoiceFileWatcher.EnableRaisingEvents = false;
                mpGlobalVoiceFileWatcher.Dispose();
            }

            if (!String.IsNullOrWhiteSpace(ApplicationSettings.GlobalEventFile))
            {
                mpGlobalEventFileWatcher = TrackFileChanges(ApplicationSettings.GlobalEventFile + ".event");
            }
            if (!String.IsNullOrWhiteSpace(ApplicationSettings.GlobalVoiceFile))
            {
                mpGlobalVoiceFileWatcher = TrackFileChanges(ApplicationSettings.GlobalVoiceFile + ".voice");
            }
        }

        /// <summary>
        /// Watches one file given relative to the application directory: 'data\global.voice'
        /// watches the folder &lt;appdir&gt;\data with the filter 'global.voice'. The returned
        /// watcher is already raising events, so the caller must stop and dispose it before
        /// replacing it.
        /// </summary>
        private FileSystemWatcher TrackFileChanges(string asFile)
        {
            FileSystemWatcher watcher = new FileSystemWatcher(System.IO.Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location) + "\\" + System.IO.Path.GetDirectoryName(asFile), System.IO.Path.GetFileName(asFile));
            // With this many flags, one save usually raises more than one event; OnFileChanged
            // ignores repeats within 100 ms.
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime | NotifyFilters.Size;


            // Add event handlers.
            watcher.Changed += new FileSystemEventHandler(OnFileChanged);
            // Created and Deleted go to the same handler, so a file replaced by delete and
            // recreate also prompts a reload.
            watcher.Created += new FileSystemEventHandler(OnFileChanged);
            watcher.Deleted += new FileSystemEventHandler(OnFileChanged);

            watcher.EnableRaisingEvents = true;

            return watcher;
        }

        /// <summary>
        /// Handles events from every watcher on a thread-pool thread. The two global watchers lead
        /// to a reload of all global data and any other watcher to a reload of the open document.
        /// Each branch keeps its own timestamp, so a global event does not suppress a local one.
        /// </summary>
        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            if (sender == mpGlobalVoiceFileWatcher || sender == mpGlobalEventFileWatcher)
            {
                // Skip second event
                if (mfGlobalFileDelay + 100 > (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond))
                {
                    return;
                }

                // The question is shown on the watcher's thread, which waits until the user
                // answers.
                MessageBoxResult result = MessageBox.Show("The global .event/.voice file has been modifed outside the editor.\nDo you want to reload it?", "Database Handler", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    // The watcher raises this on a thread-pool thread, so the reload, which
                    // updates controls, runs through the dispatcher.
                    mSubjectCollection.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal, (MethodInvoker)delegate()
                    {
                        // Global data is cleared, then the voice file is reread before the event
                        // file, and the subject combo boxes are refreshed so they show the
                        // reloaded global entries.
                        GlobalData.ClearGlobalData();
                        if (!String.IsNullOrWhiteSpace(ApplicationSettings.GlobalVoiceFile))
                        {
                            LoadVoice(ApplicationSettings.GlobalVoiceFile, true);
                        }
                        if (!String.IsNullOrWhiteSpace(ApplicationSettings.GlobalEventFile))
                        {
                            LoadEvent(ApplicationSettings.GlobalEventFile, true);
                        }
                        mSubjectCollection.UpdateComboBoxes(true);
                    });
                }
                // Stamped after the user has answered, so the 100 ms window counts from the reply,
                // not from the event.
                mfGlobalFileDelay = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            }
            else
            {
                // Skip second event
                if (mfLocalFileDelay + 100 > (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond))
                {
                    return;
                }

                // The message names the file by turning e.FullPath into a file URI, unescaping it,
                // taking its directory without the first six characters, and appending e.Name.
                MessageBoxResult result = MessageBox.Show(Path.GetDirectoryName(System.Uri.UnescapeDataString(new System.Uri(e.FullPath).ToString())).Substring(6) + "\\" + e.Name + "\n\nThe file has been modifed outside the editor.\nDo you want to reload it?", "Database Handler", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    // BeginInvoke queues the reload on the UI thread and returns at once; inside
                    // it NewFile stops and disposes the current local watcher before a new one is
                    // created.
                    Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.DataBind, (MethodInvoker)delegate () 
                    {
                        NewFile();
                        // This load is not silent, so a failed reload shows an error; the new
                        // watcher is created either way.
                        LoadVoice(ApplicationSettings.FileName);
                        mpLocalVoiceFileWatcher = TrackFileChanges(ApplicationSettings.FileName + ".voice");
                    });
                }
                mfLocalFileDelay = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            }
        }


        /// <summary>
        /// Hide the voice and subject settings when certain special settings are applied
        /// </summary>
        private void HideTabs()
        {
            // event-only tab view
            if (!String.IsNullOrWhiteSpace(ApplicationSettings.GlobalEventFile) && ApplicationSettings.GlobalEventFile != ApplicationSettings.FileName)
            {
                // In this branch a separate global event file is configured: the voice settings
                // tab follows DisableLocalId, and EventOnly then hides it regardless. Overall the
                // tab is visible only when EventOnly is off and not both a separate global event
                // file and DisableLocalId are set.
                if(ApplicationSettings.DisableLocalId)
                {
                    mTabVoiceSettings.Visibility = Visibility.Collapsed;
                }
                else
                {
                    mTabVoiceSettings.Visibility = Visibility.Visible;
                }

                if(ApplicationSettings.EventOnly)
                {
                    mTabVoiceSettings.Visibility = Visibility.Collapsed;
                    return;
                }
            }
            else
            {
                // With no separate global event file, the tab is shown unless EventOnly is set.
                mTabVoiceSettings.Visibility = Visibility.Visible;
                if(ApplicationSettings.EventOnly)
                {
                    mTabVoiceSettings.Visibility = Visibility.Collapsed;
                }
            }
        }


        /// <summary>
        /// Update the subject dropdown lists whenever the subject page is entered
        /// </summary>
        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so selection changes in nested selectors such as
            // combo boxes also arrive here; checking for a TabControl source limits the refresh to
            // tab switches.
            if (e.Source is TabControl)
            {
                if ((e.Source as TabControl).SelectedItem == mTabSubject)
                {
                    mSubjectCollection.UpdateComboBoxes(false);
                }
            }
        }


        /// <summary>
        /// Check if the file has unsaved changes. Prompts to save if they are.  Returns true if the app shoud cancel.
        /// </summary>
        private bool HasChanges()
        {
            // An untitled document counts as unchanged only when every counted collection and the
            // subject count are zero; any entry leads to the save prompt.
            if (String.IsNullOrWhiteSpace(ApplicationSettings.FileName))
            {
                if (GlobalData.GetCharacterNum(true) +
                    GlobalData.GetEffectNum(true) +
                    GlobalData.GetEventSceneNum(true) +
                    GlobalData.GetOwnerNum(true) +
                    GlobalData.GetVoiceSceneNum(true) +
                    mSubjectCollection.GetSubjectCount() == 0)
                {
                    return false;
                }
            }
            else
            {
                bool hasChanges = false;
                // For a named document SaveVoice(false) serializes the current state without
                // writing, and the text is compared with the file on disk, so any difference,
                // formatting included, counts as a change.
                string loadedFilePath = Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location) + "\\";
                // When EventOnly is set nothing is compared, hasChanges stays false and no prompt
                // appears.
                if(ApplicationSettings.EventOnly == false)
                {
                    StreamReader sr;

                    string s = SaveVoice(false);
                    try
                    {
                        sr = new StreamReader(loadedFilePath + ApplicationSettings.FileName + ".voice");
                        string compare = sr.ReadToEnd();
                        sr.Close();
                        if (compare != s)
                        {
                            hasChanges = true;
                        }
                    }
                    catch
                    {
                        // The saved file can't be compared, so the document counts as changed.
                        hasChanges = true;
                    }
                }

                if (hasChanges == false)
                {
                    return false;
                }
            }

            string fileName = String.IsNullOrWhiteSpace(ApplicationSettings.FileName) ? "Untitled" : Path.GetFileNameWithoutExtension(ApplicationSettings.FileName);
            // Cancel returns true so the caller aborts; No returns false and changes are dropped;
            // Yes saves and returns true only if saving was cancelled.
            MessageBoxResult result = MessageBox.Show("Do you want to save the changes to " + fileName + "?", "Unsaved changes", MessageBoxButton.YesNoCancel);
            if (result == MessageBoxResult.Cancel)
            {
                return true;
            }
            else if (result == MessageBoxResult.No)
            {
                return false;
            }
            else
            {
                bool success = false;
                if (String.IsNullOrWhiteSpace(ApplicationSettings.FileName))
                {
                    // An untitled document goes through Save As; cancelling its dialog makes
                    // success false, so the caller aborts as with Cancel.
                    success = SaveAs();
                }
                else
                {
                    // Save gives no result, so it counts as successful.
                    Save();
                    success = true;
                }
                return !success;
            }
        }
        #endregion // General functions

        #region Button/Menu handling
        /// <summary>
        /// Handle commands from the menu controls
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Each routed command is compared by reference in a separate if. New asks about
            // unsaved changes, then clears the file name and LastFile before NewFile, so NewFile's
            // check against the global voice file does not see the old name.
            if (e.Command == ApplicationCommands.New)
            {
                if (HasChanges())
                {
                    return;
                }
                ApplicationSettings.FileName = "";
                Properties.Settings.Default.LastFile = "";
                AppTitle = "Voice Handler";
                NewFile();
            }

            if (e.Command == ApplicationCommands.Save)
            {
                // A document without a name is named through Save As first.
                if (String.IsNullOrWhiteSpace(ApplicationSettings.FileName))
                {
                    SaveAs();
                }
                else
                {
                    Save();
                }
            }

            if (e.Command == ApplicationCommands.SaveAs)
            {
                SaveAs();
            }


            if (e.Command == ApplicationCommands.Open)
            {
                if (HasChanges())
                {
                    return;
                }
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.DefaultExt = ".voice";
                openFileDialog.Filter = "Voice Files|*.voice";

                bool? result = openFileDialog.ShowDialog();

                // Process open file dialog box results
                if (result == true)
                {
                    // The chosen absolute path is made relative to the application directory and
                    // unescaped, because MakeRelativeUri percent-encodes characters such as
                    // spaces. It is then rebuilt as directory, backslash and name without
                    // extension, e.g. <appdir>\scripts\intro.voice becomes 'scripts\intro'.
                    Uri origin = new Uri(openFileDialog.FileName);
                    Uri relative = new Uri(System.IO.Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location) + "\\");
                    
                    // Make relative to base directory
                    ApplicationSettings.FileName = System.Uri.UnescapeDataString(relative.MakeRelativeUri(origin).ToString());
                    // Create proper relative path
                    ApplicationSettings.FileName = Path.GetDirectoryName(ApplicationSettings.FileName) + "\\" + System.IO.Path.GetFileNameWithoutExtension(ApplicationSettings.FileName);
                    // The name is set before NewFile, so its global-file check sees the new
                    // document; the watcher is created even if the load fails.
                    NewFile();
                    LoadVoice(ApplicationSettings.FileName);
                    mpLocalVoiceFileWatcher = TrackFileChanges(ApplicationSettings.FileName + ".voice");
                }
            }

            // Exiting
            if (e.Command == ApplicationCommands.Close)
            {
                if (HasChanges())
                {
                    return;
                }
                // Records that the question was asked, so Window_Closing, raised by Close below,
                // does not prompt again.
                mbChangesChecked = true;
                this.Close();
            }

            if (e.Command == ApplicationCommands.Help)
            {
                // Help plays the voice-over of the subject that holds focus.
                PlayVoiceOver();
            }

            // Tool commands
            if (e.Command == ToolCommands.AudioStatusSubjectFinal)
            {
                // These shortcut commands call the same collection methods as the matching Tools
                // menu handlers.
                mSubjectCollection.MakeLastSubjectAudioStatusFinal();
            }
            if (e.Command == ToolCommands.TextStatusSubjectShippable)
            {
                mSubjectCollection.MakeLastSubjectTextStatusShippable();
            }
            if (e.Command == ToolCommands.TextStatusSubjectToTranslators)
            {
                mSubjectCollection.MakeLastSubjectTextStatusToTranslators();
            }
        }

        /// <summary>
        /// Resets to an empty document: clears subjects, global data and voice settings, stops the
        /// local watchers, resets the EventOnly and VoiceOnly flags and the tabs, and reloads the
        /// global voice file when one is configured and differs from the document name. Callers set
        /// or clear ApplicationSettings.FileName before calling, because that comparison reads it.
        /// </summary>
        private void NewFile()
        {
            mSubjectCollection.Clear();
            GlobalData.Clear();
            mVoiceSettingControl.Clear();

            // Watchers are disabled before Dispose so no change event arrives for the document
            // being discarded.
            if (mpLocalEventFileWatcher != null)
            {
                mpLocalEventFileWatcher.EnableRaisingEvents = false;
                mpLocalEventFileWatcher.Dispose();
            }
            if (mpLocalVoiceFileWatcher != null)
            {
                mpLocalVoiceFileWatcher.EnableRaisingEvents = false;
                mpLocalVoiceFileWatcher.Dispose();
            }
            ApplicationSettings.EventOnly = false;
            ApplicationSettings.VoiceOnly = true;

            mTabSubject.Visibility = Visibility.Visible;
            mTabVoiceSettings.Visibility = Visibility.Visible;

            tabControl1.SelectedIndex = 0;

            // When the document is the global voice file itself, it is not preloaded here, and the
            // document load reads it instead.
            if (!String.IsNullOrWhiteSpace(ApplicationSettings.GlobalVoiceFile) && ApplicationSettings.GlobalVoiceFile != ApplicationSettings.FileName)
            {
                LoadVoice(ApplicationSettings.GlobalVoiceFile, true);
                GlobalData.SetLimit(8192);
            }

            mSubjectCollection.UpdateSortBoxes();

            // Runs after the flag reset above, so the tab reflects EventOnly off and the current
            // DisableLocalId.
            HideTabs();
        }


        /// <summary>
        /// When selectin save as, open a file dialog window and save the file in the selected location
        /// </summary>
        private bool SaveAs()
        {
            // Returns true only when the user confirms the dialog; the name is made relative and
            // extension-less as in Open, then Save writes the file.
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = ".voice";
            saveFileDialog.Filter = "Voice Files|*.voice";

            bool? result = saveFileDialog.ShowDialog();
            if (result == true)
            {
                Uri origin = new Uri(saveFileDialog.FileName);
                Uri relative = new Uri(System.IO.Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location) + "\\");

                // Make relative to base directory
                ApplicationSettings.FileName = System.Uri.UnescapeDataString(relative.MakeRelativeUri(origin).ToString());
                // Create proper relative path
                ApplicationSettings.FileName = Path.GetDirectoryName(ApplicationSettings.FileName) + "\\" + System.IO.Path.GetFileNameWithoutExtension(ApplicationSettings.FileName);

                Save();
            }
            if (result != true)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Save the active file
        /// </summary>
        private void Save()
        {
            SaveVoice(true);
        }

        /// <summary>
        /// Save the voice data to a the file
        /// </summary>
        private string SaveVoice(bool abWrite)
        {
            // Builds the whole document in memory: a VoiceData root with GlobalData's content,
            // then Sections, then Subjects. With abWrite false it only returns the text for
            // HasChanges; with true it also writes the file and shows the warning.
            XmlDocument doc = new XmlDocument();

            XmlElement rootElement = doc.CreateElement("VoiceData");
            doc.AppendChild(rootElement);

            GlobalData.SaveVoice(rootElement, doc);

            XmlElement sectionsElement = doc.CreateElement("Sections");
            rootElement.AppendChild(sectionsElement);
            mSubjectCollection.SaveSections(sectionsElement, doc);

            XmlElement subjectsElement = doc.CreateElement("Subjects");
            rootElement.AppendChild(subjectsElement);
            mSubjectCollection.Save(subjectsElement, doc);

            // The warning appears only on a real save, so the comparison in HasChanges never shows
            // it.
            if (GlobalData.CharacterNameError & abWrite)
            {
                MessageBox.Show("Warning: One or more of the Subjects does not have a Character selected");
            }

            // Fixed writer settings (one-space indent, CRLF line breaks) make the same state
            // serialize to the same text, which the comparison in HasChanges depends on.
            XmlWriterSettings indentSettings = new XmlWriterSettings();
            indentSettings.Indent = true;
            indentSettings.NewLineOnAttributes = false;
            indentSettings.IndentChars = " ";
            indentSettings.NewLineChars = "\r\n";
            indentSettings.NewLineHandling = System.Xml.NewLineHandling.Replace;
            indentSettings.Encoding = Encoding.UTF8;

            StringBuilder xmlString = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xmlString, indentSettings))
            {
                doc.Save(writer);
            }

            if (abWrite)
            {
                // The local timestamp is set before writing, and the watcher is disposed during
                // the write and recreated afterwards, so the save itself does not prompt a reload.
                mfLocalFileDelay = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);

                if (mpLocalVoiceFileWatcher != null)
                {
                    mpLocalVoiceFileWatcher.EnableRaisingEvents = false;
                    mpLocalVoiceFileWatcher.Dispose();
                }

                // Append false overwrites the file at <appdir>\<relative name>.voice.
                using (StreamWriter writer = new StreamWriter(Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location) + "\\" + ApplicationSettings.FileName + ".voice", false, Encoding.UTF8))
                {
                    writer.Write(xmlString.ToString());
                }

                mpLocalVoiceFileWatcher = TrackFileChanges(ApplicationSettings.FileName + ".voice");
            }

            return xmlString.ToString();
        }


        /// <summary>
        /// Walks the text from one double quote to the next, switching bInsideData at each quote,
        /// and replaces &lt; and &gt; with entities only between an opening and a closing quote.
        /// </summary>
        private string EscapeCharacters(string asSrc)
        {
            string result = "";

            bool bInsideData = false;
            int nPrevPos = 0;
            while (true)
            {
                int nPos = asSrc.IndexOf('"', nPrevPos);
                if (nPos == -1)
                {
                    // Text after the last quote is copied unchanged, and the loop ends when no
                    // quote is left.
                    result += asSrc.Substring(nPrevPos, asSrc.Length - nPrevPos);
                    break;
                }

                if (bInsideData)
                {
                    // Example: <a t="x<y"/>. The first chunk, <a t=" up to and including the
                    // quote, is copied as it is. The next, x<y", becomes x&lt;y", and the rest,
                    // />, is copied after the loop.
                    string data = asSrc.Substring(nPrevPos, nPos - nPrevPos + 1);
                    data = data.Replace("<", "&lt;");
                    data = data.Replace(">", "&gt;");
                    result += data;
                }
                else
                {
                    result += asSrc.Substring(nPrevPos, nPos - nPrevPos + 1);
                }

                bInsideData = !bInsideData;
                nPrevPos = nPos + 1;
            }

            return result;
        }


        /// <summary>
        /// Load a voice file
        /// </summary>
        private bool LoadVoice(string asFilename, bool abGlobal = false, bool abSilent = false)
        {
            // A global load is not the document, so it leaves LastFile, Recent Files and the
            // title alone.
            if (!abGlobal)
            {
                // LastFile and the title are cleared first, so after a failed load this file is
                // not reopened at the next start; they are set again only on success.
                Properties.Settings.Default.LastFile = "";
                AppTitle = "Voice Handler";
            }
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                // The text is escaped before parsing, since quoted text in the file may hold a raw
                // < that LoadXml would reject.
                StreamReader sr = new StreamReader(Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location) + "\\" + asFilename + ".voice");
                string sText = sr.ReadToEnd();
                sr.Close();

                // Needed since localizations allow quotes and < in speech;
                sText = EscapeCharacters(sText);

                doc.LoadXml(sText);
            }
            catch (Exception e)
            {
                // abSilent suppresses only the message for a file that can't be read or parsed;
                // errors while applying the data below are always shown.
                if (abSilent)
                {
                    return false;
                }
                if (abGlobal)
                {
                    MessageBox.Show("Error: Could not load global voice file");
                }
                else
                {
                    MessageBox.Show("Error: Could not load voice file");
                }
                return false;
            }

            try
            {
                // GlobalData reads the root for both kinds of load; Sections and Subjects are read
                // only for a document, in file order, and SaveVoice writes Sections before
                // Subjects.
                XmlNode xmlNode = doc.LastChild;
                GlobalData.LoadVoice(xmlNode, abGlobal);

                if (abGlobal == false)
                {
                    foreach (XmlNode node in xmlNode.ChildNodes)
                    {
                        if (node.Name == "Sections")
                        {
                            mSubjectCollection.LoadSections(node);
                        }
                        if (node.Name == "Subjects")
                        {
                            mSubjectCollection.Load(node);
                        }
                    }
                }

                mSubjectCollection.UpdateSortBoxes();
            }
            catch (Exception e)
            {
                if (abGlobal)
                {
                    MessageBox.Show("Error: Could not load global voice file (" + e.Message + ")\n" + e.StackTrace);
                }
                else
                {
                    MessageBox.Show("Error: Could not load voice file (" + e.Message + ")\n" + e.StackTrace);
                }
                return false;
            }

            if (!abGlobal)
            {
                // On success the document becomes LastFile, moves to the top of the recent list
                // and names the window, e.g. 'scripts\intro' gives 'Voice Handler: intro'.
                Properties.Settings.Default.LastFile = asFilename;
                PushRecentFile();

                AppTitle = "Voice Handler: " + Path.GetFileNameWithoutExtension(asFilename);
            }

            // Runs after every successful load, global or not.
            ApplicationSettings.CacheAudioFiles("");
            return true;
        }


        /// <summary>
        /// Load an event file (in addition to voice file)
        /// </summary>
        private void LoadEvent(string asFilename, bool abGlobal)
        {
            // Reads and escapes a .event file as LoadVoice does, but returns nothing. A read or
            // parse failure shows a message and stops; exceptions while applying the data are not
            // caught here.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                StreamReader sr = new StreamReader(Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location) + "\\" + asFilename + ".event");
                string sText = sr.ReadToEnd();
                sr.Close();

                // Needed since localizations allow quotes and < in speech;
                sText = EscapeCharacters(sText);

                doc.LoadXml(sText);
            }
            catch (Exception e)
            {
                if (abGlobal)
                {
                    MessageBox.Show("Error: Could not load global event file");
                }
                else
                {
                    MessageBox.Show("Error: Could not load event file");
                }
                return;
            }

            XmlNode xmlNode = doc.LastChild;
            // The root always goes to GlobalData; for a non-global file, each element under Events
            // is also passed to the subject named by its Output attribute.
            GlobalData.LoadEvents(xmlNode, abGlobal);

            if (abGlobal == false)
            {
                foreach (XmlNode node in xmlNode.ChildNodes)
                {
                    if (node.Name == "Events")
                    {
                        foreach (XmlNode eventNode in node.ChildNodes)
                        {
                            if (eventNode is XmlElement)
                            {
                                string output = "";
                                if (eventNode.Attributes["Output"] != null)
                                {
                                    output = eventNode.Attributes["Output"].Value;
                                }
                                string outputType = "0";
                                if (eventNode.Attributes["OutputType"] != null)
                                {
                                    outputType = eventNode.Attributes["OutputType"].Value;
                                }

                                // Make sure this is the right subject
                                if (output != "" && outputType == "0")
                                {
                                    SubjectControl subject = mSubjectCollection.GetSubject(output);
                                    if (subject != null)
                                    {
                                        subject.LoadEvent(eventNode);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // If the Close command already asked, closing goes ahead without a second prompt;
            // otherwise HasChanges can cancel it. Settings, LastFile and the recent list included,
            // are saved even when the close is cancelled.
            e.Cancel = !mbChangesChecked && HasChanges();
            Properties.Settings.Default.Save();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The order matters: global data is cleared, the config then sets the global file
            // names that NewFile inside LoadLastFile needs, and only then is the last document
            // opened.
            GlobalData.ClearGlobalData();

            LoadDatabaseSettings();

            LoadLastFile();
            LoadRecentFiles();
        }

        #endregion // Button/Menu handling

        #region Recent Files
        void LoadRecentFiles()
        {
            // load last 5 files
            mMenuRecent.Items.Clear();
            // Reads settings LastFile1 to LastFile5 in order and stops at the first empty slot;
            // entries whose .voice file no longer exists are skipped but do not end the loop.
            for (int i = 1; i <= 5; ++i)
            {
                string sFilename = Properties.Settings.Default["LastFile" + i] as string;
                if (sFilename == null || sFilename.Length == 0)
                {
                    break;
                }

                if (File.Exists(Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location) + "\\" + sFilename + ".voice"))
                {
                    MenuItem item = new MenuItem();
                    item.Header = sFilename;
                    item.Click += MenuItem_LoadRecent;
                    mMenuRecent.Items.Add(item);
                }
            }

            // The Recent menu is disabled when no entry remains.
            mMenuRecent.IsEnabled = mMenuRecent.Items.Count > 0;
        }


        /// <summary>
        /// Handle loading recent files
        /// </summary>
        private void MenuItem_LoadRecent(object sender, RoutedEventArgs e)
        {
            if (HasChanges())
            {
                return;
            }
            // The header holds the relative, extension-less name as stored in settings; the load
            // is silent, so a file that can't be read leaves an empty document without a message.
            string sFilename = (sender as MenuItem).Header.ToString();
            NewFile();
            if (sFilename.Length > 0)
            {
                ApplicationSettings.FileName = sFilename;
                if (LoadVoice(ApplicationSettings.FileName, false, true))
                {
                    mpLocalVoiceFileWatcher = TrackFileChanges(ApplicationSettings.FileName + ".voice");
                }
            }
        }

        /// <summary>
        /// Remove the last file added and insert this one first
        /// </summary>
        void PushRecentFile()
        {
            // Builds a most-recent-first list without duplicates: LastFile first, then slots 1 to
            // 5 in order, skipping empty and repeated names. E.g. LastFile 'b' with slots a, b, c
            // gives b, a, c. The list is written back to the five slots with the rest cleared, so
            // a sixth name falls off the end.
            if (Properties.Settings.Default.LastFile == "")
            {
                return;
            }
            List<string> newStrings = new List<string>();
            string sFilename = Properties.Settings.Default.LastFile;
            if (sFilename != null && sFilename.Length > 0 && !newStrings.Contains(sFilename))
            {
                newStrings.Add(sFilename);
            }

            for (int i = 1; i <= 5; ++i)
            {
                sFilename = Properties.Settings.Default["LastFile" + i] as string;
                if (sFilename != null && sFilename.Length > 0 && !newStrings.Contains(sFilename))
                {
                    newStrings.Add(sFilename);
                }
            }

            for (int i = 1; i <= 5; ++i)
            {
                if (i <= newStrings.Count)
                {
                    Properties.Settings.Default["LastFile" + i] = newStrings[i - 1];
                }
                else
                {
                    Properties.Settings.Default["LastFile" + i] = "";
                }
            }

            // Rebuilds the menu at once, so it shows the new order.
            LoadRecentFiles();
        }
        #endregion // Recent Files

        #region Tools
        private void MenuItem_AutogenerateSpeech(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog(); 
            dlg.Description = "Select a folder to save the generated speech files to:";
            // The dialog starts at <appdir>\lang unless _SpeechPath is set.
            if (String.IsNullOrWhiteSpace(_SpeechPath))
            {
                dlg.SelectedPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location), "lang");
            }
            else
            {
                dlg.SelectedPath = _SpeechPath;
            }

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                GenerateSpeech speech = new GenerateSpeech();
                // Both items share this handler: the first writes only changed sounds, the
                // second (Overwrite) regenerates every sound.
                speech.BeginGenerateSpeech(mSubjectCollection, dlg.SelectedPath, sender == mAutoGenerate1);
                // The generator is started before its window is shown modally with ShowDialog.
                speech.ShowDialog();
            }
        }

        private void MenuItem_Stats(object sender, RoutedEventArgs e)
        {
            // The WinForms folder dialog starts at the application base directory unless
            // _SpeechPath is set.
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.Description = "Get stats for voice files in folder:";
            dlg.RootFolder = Environment.SpecialFolder.Desktop;
            if (String.IsNullOrWhiteSpace(_SpeechPath))
            {
                dlg.SelectedPath = AppDomain.CurrentDomain.BaseDirectory;
            }
            else
            {
                dlg.SelectedPath = _SpeechPath;
            }

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Here ScriptExporter is only used to analyse the folder; this handler never shows
                // its window.
                ScriptExporter exporter = new ScriptExporter();
                exporter.AnalyseFolder(dlg.SelectedPath);

                int maxNameWidth = 30;
                int maxValuesWidth = 15;
                int index = 0;

                // Builds a fixed-width table: a 5-character index, two 30-character name columns
                // and two 20-character count columns (15 + 5). PadRight does not shorten text, so
                // names longer than 30 characters push the rest of that row to the right.
                string result = "ID.  ".PadLeft(5);
                result += "Display Name".PadRight(maxNameWidth);
                result += "Actor".PadRight(maxNameWidth);
                result += "Line Count".PadLeft(maxValuesWidth + 5);
                result += "Word Count".PadLeft(maxValuesWidth + 5);
                result += "\n\n";

                ScriptExporter.StatsData statsData = exporter.GetStatsData();

                foreach (KeyValuePair<string,ScriptExporter.StatsData.CharacterData> pair in statsData.characters)
                {
                    index++;
                    result += (index.ToString() + ".  ").PadLeft(5);
                    result += pair.Value.displayName.PadRight(maxNameWidth);
                    if (String.IsNullOrWhiteSpace(pair.Value.actor))
                    {
                        result += "<none>".PadRight(maxNameWidth);
                    }
                    else
                    {
                        result += pair.Value.actor.PadRight(maxNameWidth);
                    }
                    result += pair.Value.nLines.ToString().PadLeft(maxValuesWidth + 5);
                    result += pair.Value.nWords.ToString().PadLeft(maxValuesWidth + 5);
                    result += "\n";
                }

                result += "\n";

                index = 0;

                foreach (KeyValuePair<string, ScriptExporter.StatsData.ActorData> pair in statsData.actors)
                {
                    index++;
                    result += (index.ToString() + ".  ").PadLeft(5);
                    result += pair.Key.PadRight(maxNameWidth);
                    result += pair.Value.nLines.ToString().PadLeft(maxValuesWidth + 5);
                    result += pair.Value.nWords.ToString().PadLeft(maxValuesWidth + 5);
                    result += "\n";
                }

                // Each label begins with its newline, and PadRight(20) counts it: '\nTotal Lines:
                // ' is 14 characters, so 6 spaces are added.
                result += "\nTotal Lines: ".PadRight(20) + statsData.nTotalLines.ToString();
                result += "\nTotal Words: ".PadRight(20) + statsData.nTotalWords.ToString();

                result += "\nLine Status ";
                result += "\n    Placeholder: ".PadRight(20) + statsData.nTotalTextPlaceholder.ToString();
                result += "\n    Written: ".PadRight(20) + statsData.nTotalTextWritten.ToString();
                result += "\n    Recordable: ".PadRight(20) + statsData.nTotalTextRecordable.ToString();
                result += "\n    Shippable: ".PadRight(20) + statsData.nTotalTextShippable.ToString();
                result += "\n    To Translators: ".PadRight(20) + statsData.nTotalTextToTranslators.ToString();

                result += "\nAudio Status ";
                result += "\n    Missing:".PadRight(20) + statsData.nTotalAudioMissing.ToString();
                result += "\n    Temp: ".PadRight(20) + statsData.nTotalAudioTemp.ToString();
                result += "\n    Rerecord: ".PadRight(20) + statsData.nTotalAudioRerecord.ToString();
                result += "\n    Final: ".PadRight(20) + statsData.nTotalAudioFinal.ToString();

                StatMessageBox.Show(result);
            }
        }
        #endregion // Tools

        private void mSubjectCollection_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Finds the SubjectControl that holds the focused element in this window's focus scope and
        /// calls its test button handler as if the button were clicked; nothing happens when focus
        /// is outside every subject.
        /// </summary>
        private void PlayVoiceOver()
        {
            var element = System.Windows.Input.FocusManager.GetFocusedElement(this);
            var subject = GetParentSubject(element);
            if(subject != null)
            {
                subject.mBtnVOTest_Click(null, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Climbs the logical tree through FrameworkElement.Parent until it reaches a
        /// SubjectControl; it returns null at an element without a logical parent or at one that
        /// isn't a FrameworkElement.
        /// </summary>
        private SubjectControl GetParentSubject(IInputElement aObject)
        {
            if (aObject == null)
            {
                return null;
            }
            else if(aObject is SubjectControl)
            {
                return aObject as SubjectControl;
            }
            else if( aObject is FrameworkElement)
            {
                return GetParentSubject((aObject as FrameworkElement).Parent as IInputElement);
            }

            return null;
        }

        private void MenuItem_Clean(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.Description = "Folder to delete old voice files in:";
            if (String.IsNullOrWhiteSpace(_SpeechPath))
            {
                // The dialog starts at <appdir>\lang\eng\voices unless _SpeechPath is set.
                dlg.SelectedPath = System.IO.Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location) + "\\lang\\eng\\voices\\";
            }
            else
            {
                dlg.SelectedPath = _SpeechPath;
            }

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (MessageBox.Show("This will delete any voice files (.ogg) that are not part of the current (.voice) file Do you want to continue?", "Warning: Want to continue?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }

                // Names are lower-cased before being looked up in the set of file names used by
                // the current document.
                HashSet<string> validFileNames = mSubjectCollection.GetFileNames();

                // Only the selected folder is searched, not its subfolders.
                string[] filePaths = Directory.GetFiles(dlg.SelectedPath, "*.ogg");
                List<string> filesToDelete = new List<string>();

                foreach (string s in filePaths)
                {
                    string fileName = Path.GetFileNameWithoutExtension(s).ToLower();

                    if(!validFileNames.Contains(fileName))
                    {
                        filesToDelete.Add(s);
                    }
                }

                // A second confirmation is asked when every .ogg in a non-empty folder would be
                // deleted, as happens when the folder's files match none of the document's names.
                if(filesToDelete.Count == filePaths.Length && filePaths.Length != 0)
                {
                    if (MessageBox.Show("Warning: None of the files in the folder '" + Path.GetFileName(dlg.SelectedPath) + "' matched the voice file '" + Path.GetFileName(ApplicationSettings.FileName) + "'. All " + filesToDelete.Count + " files will be deleted. Do you still want to continue?", "Warning: Want to continue?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        return;
                    }
                }

                foreach (string s in filesToDelete)
                {
                    File.Delete(s);

                    // Each deleted sound's annotation at <folder>\lipsync\<name>.anno is deleted
                    // too when it exists.
                    string lipsyncFilePath = Path.Combine(Path.Combine(Path.GetDirectoryName(s), "lipsync"), Path.GetFileNameWithoutExtension(s) + ".anno");
                    if (File.Exists(lipsyncFilePath))
                    {
                        File.Delete(lipsyncFilePath);
                    }
                }
                // After deleting, the audio file cache is refreshed, the deleted paths are listed,
                // and the section lists are updated.
                ApplicationSettings.CacheAudioFiles("");
                MessageBox.Show("Deleted " + filesToDelete.Count + " files:\n" + String.Join("\n", filesToDelete));
                mSubjectCollection.UpdateSectionLists();
            }
        }

        private void MenuItem_AutogenerateFilenames(object sender, RoutedEventArgs e)
        {
            mSubjectCollection.AutogenerateFileNames();
        }
        /// <summary>
        /// These menu handlers call mSubjectCollection directly; the subject-level ones match the
        /// tool commands handled in CommandBinding_Executed.
        /// </summary>
        private void MenuItem_ToolSingleLineInOrder(object sender, RoutedEventArgs e)
        {
            mSubjectCollection.MakeLastSubjectSingleLineInOrder();
        }
        private void MenuItem_ToolSingleRandomLine(object sender, RoutedEventArgs e)
        {
            mSubjectCollection.MakeLastSubjectSingleRandomLine();
        }
        private void MenuItem_ToolAudioStatusSectionFinal(object sender, RoutedEventArgs e)
        {
            mSubjectCollection.MakeLastSectionAudioStatusFinal();
        }
        private void MenuItem_ToolAudioStatusSubjectFinal(object sender, RoutedEventArgs e)
        {
            mSubjectCollection.MakeLastSubjectAudioStatusFinal();
        }
        private void MenuItem_ToolTextStatusSectionShippable(object sender, RoutedEventArgs e)
        {
            mSubjectCollection.MakeLastSectionTextStatusShippable();
        }
        private void MenuItem_ToolTextStatusSubjectShippable(object sender, RoutedEventArgs e)
        {
            mSubjectCollection.MakeLastSubjectTextStatusShippable();
        }
        private void MenuItem_ToolTextStatusSectionToTranslators(object sender, RoutedEventArgs e)
        {
            mSubjectCollection.MakeLastSectionTextStatusToTranslators();
        }
        private void MenuItem_ToolTextStatusSubjectToTranslators(object sender, RoutedEventArgs e)
        {
            mSubjectCollection.MakeLastSubjectTextStatusToTranslators();
        }

        private void MenuItem_ExportScript(object sender, RoutedEventArgs e)
        {
            OpenScriptExporter();
        }

        private void OpenScriptExporter()
        {
            // Shown modally with this window as owner, so the main window is blocked until the
            // exporter closes.
            ScriptExporter dialog = new ScriptExporter();
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        private void mBtnOptionsShow_Click(object sender, RoutedEventArgs e)
        {
            mSubjectCollection.ShowAllOptions();
        }

        private void mBtnOptionsHide_Click(object sender, RoutedEventArgs e)
        {
            mSubjectCollection.HideAllOptions();
        }

        /// <summary>
        /// Window title text kept in a dependency property, so bindings are told about changes;
        /// LoadVoice appends the document name and New resets it.
        /// </summary>
        public string AppTitle
        {
            get { return (string)GetValue(AppTitleProperty); }
            set { SetValue(AppTitleProperty, value); }
        }

        /// <summary>
        /// Registered with a null default; the constructor sets the first value.
        /// </summary>
        public static readonly DependencyProperty AppTitleProperty =
            DependencyProperty.Register("AppTitle", typeof(string), typeof(MainWindow), new UIPropertyMetadata(null));
    }
}
