/*
 * Declares the "export" verb, whose options CommandLineParser fills from the startup arguments
 * before the filled object is passed to ScriptExporter.CommandLineExport. Options marked Required
 * make parsing fail when they are absent, and the export then does not run.
 */
using System.Collections.Generic;
using CommandLine;

namespace Voicehandler
{
    [Verb("export", HelpText = "Export project to Excel files.")]
    public class ExportOptions
    {
        [Option("destFolder", Required = true, HelpText = "Destination Folder")]
        public string DestFolder { get; set; }

        [Option("destSuffix", Default = "")]
        public string DestSuffix { get; set; }

        [Option("sourceFolder", Required = true, HelpText = "Source Folder")]
        public string SourceFolder { get; set; }

        /// <summary>
        /// Each letter is one status flag from the help text, and the default includes all four
        /// letters.
        /// </summary>
        [Option("audioStatus", Default ="TRFM", HelpText = "Audio Status Flags - (T)emp/(R)erecord/(F)inal/(M)issing")]
        public string AudioStatus { get; set; }
    
        /// <summary>
        /// Uses the same letter scheme as audioStatus and again defaults to all four letters.
        /// </summary>
        [Option("textStatus", Default ="PWRS", HelpText = "Text Status - (P)laceholder/(W)ritten/(R)ecordable/(S)hippable")]
        public string TextStatus { get; set; }
    
        /// <summary>
        /// Takes a value, so "--singleFile false" writes one workbook per voice file.
        /// </summary>
        [Option("singleFile", Default = true, HelpText = "One Excel file or many?")]
        public bool? SingleFile { get; set; }
    
        /// <summary>
        /// A plain bool is a switch, so "--stats" alone sets it without a value, unlike the
        /// nullable singleFile.
        /// </summary>
        [Option("stats", Default = false, HelpText = "Include stats sheet?")]
        public bool Stats { get; set; }
    
        [Option("showContext", Default = false, HelpText = "Show surrounding lines?")]
        public bool ShowContext { get; set; }

        /// <summary>
        /// The values are comma-separated, so "--ignoreFiles a,b" yields two entries. The
        /// characters and actors options split the same way.
        /// </summary>
        [Option("ignoreFiles", Separator = ',')]
        public IEnumerable<string> IgnoreFiles { get; set; }

        [Option("characters", Separator = ',')]
        public IEnumerable<string> Characters { get; set; }

        [Option("actors", Separator = ',')]
        public IEnumerable<string> Actors { get; set; }
    
        [Option("translations", Default = false, HelpText = "Will output file for translations")]
        public bool Translation { get; set; }
    
        [Option("diffLang", Default = "", HelpText = "Will only output entries that are changed or missing from this lang file")]
        public string DiffLang { get; set; }

        [Option("langFileFolder", Default = "", HelpText = "The directory of where to look for lang files")]
        public string LangFileFolder { get; set; }

        [Option("langFileSearchFilter", Default = "", HelpText = "File name has to contain this to be processed")]
        public string LangFileSearchFilter { get; set; }
     }    
}
