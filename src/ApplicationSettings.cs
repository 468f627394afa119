/*
 * Holds process-wide settings as static members, along with a lazily built index of .ogg voice
 * files whose lookup ignores case. FindAudioFile triggers the first scan through GetAudioFiles.
 * CacheAudioFiles rebuilds the index, by default from lang\eng\voices\ plus the current FileName
 * without its extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;

namespace Voicehandler
{
    static class ApplicationSettings
    {
        public static List<string> OutputTypes = new List<string>();
        
        public static bool HideOptions { get; set; }
        public static bool DisableLocalId { get; set; }

        public static string FileName { get; set; }
        public static string ShortFileName { get { return Path.GetFileNameWithoutExtension(FileName); } }

        public static bool EventOnly { get; set; }
        public static bool VoiceOnly { get; set; }
        public static string GlobalEventFile { get; set; }
        public static string GlobalVoiceFile { get; set; }

        /// <summary>
        /// Stays null until the first lookup or an explicit CacheAudioFiles call. Its keys are
        /// lower-cased file names without folders, and its values are full paths.
        /// </summary>
        static Dictionary<string, string> _cachedAudioFiles = null;

        static Dictionary<string, string> GetAudioFiles()
        {
            if (_cachedAudioFiles == null)
            {
                CacheAudioFiles();
            }
            return _cachedAudioFiles;
        }
        
        public static string FindAudioFile(string audioFile)
        {

            var files = GetAudioFiles();
            // Lower-casing matches the keys DirSearch stores, so "Line.OGG" finds "line.ogg". A
            // miss returns an empty string, not null.
            var search = audioFile.ToLower();

            if (files.ContainsKey(search))
            {
                return files[search];
            }
            else
            {
                return "";
            }
        }
        public static void CacheAudioFiles(string sFile = "")
        {
            if(sFile == "" && FileName != "")
            {
                sFile = ShortFileName;
            }

            // The path is relative to the working directory. With FileName "x\scene.xml" and no
            // argument, it becomes lang\eng\voices\scene.
            _cachedAudioFiles = DirSearch(@"lang\eng\voices\" + sFile);
        }

        static Dictionary<string, string> DirSearch(string sDir)
        {
            Dictionary<string, string> files = new Dictionary<string, string>();
            if (!Directory.Exists(sDir))
            {
                return files;
            }
            try
            {
                foreach (string f in Directory.GetFiles(sDir, "*.ogg"))
                {
                    string lowerF = Path.GetFileName(f).ToLower();
                    files[lowerF] = f;
                }
                // Subfolders are merged after the folder's own files, and only the bare name is
                // used as a key. A same-named file deeper in the tree therefore replaces the
                // earlier entry.
                foreach (var d in Directory.GetDirectories(sDir))
                {
                    DirSearch(d).ToList().ForEach(x =>
                    {
                        files[x.Key] = x.Value;
                    });
                }

            }
            catch (Exception excpt)
            {
                // An IO error is reported in a message box, and the files collected before it are
                // still returned.
                MessageBox.Show(excpt.Message);
            }
            return files;
        }
    }
}
