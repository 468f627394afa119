/*
 * Builds an Excel workbook with EPPlus from exported dialogue data, holding the package, the
 * active worksheet, a 1-based row cursor and a map from each logical column to its sheet column.
 * currentSheet and filter must be set before the writers run, because every writer dereferences
 * currentSheet and AddHeader reads filter. AddHeader runs first on a line sheet: it picks the
 * columns, fixes WIDTH and fills columnIndexMap. Section headers, subject headers and lines then
 * write at row and advance it. The GetColumn helpers return null or -1 for dropped columns, so
 * AddLine fills only the kept ones. NewFile swaps in a fresh package, while Reset clears the
 * collections, the flags and the cursor.
 */
using System;
using System.Collections.Generic;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Drawing;

namespace Voicehandler
{
    /// <summary>
    /// Record type for the characters dictionary, whose int keys are chosen by the caller;
    /// ExportState itself only clears that dictionary in Reset.
    /// </summary>
    internal class ExportCharacterData
    {
        public int id = 0;
        public String name = "";
        public String displayName = "";
        public String actor = "";
    };

    internal class ExportSceneData
    {
        public int id = 0;
        public String name = "";
    };

    /// <summary>
    /// Looked up or created by name in FindSection. AddSectionHeader writes name as a title row and
    /// desc as a second row only when desc is non-empty.
    /// </summary>
    internal class ExportSectionData
    {
        public String name = "";
        public String desc = "";
    };


    /// <summary>
    /// Export options. Of these fields, ExportState reads only translation, which AddHeader uses to
    /// choose the columns.
    /// </summary>
    public class ExportFilter
    {
        public bool selectCharacters = false;
        public HashSet<String> characters = new HashSet<string>();
        public HashSet<String> actors = new HashSet<string>();
        public bool includeTextPlaceholder = true;
        public bool includeTextWritten = true;
        public bool includeTextRecordable = true;
        public bool includeTextShippable = true;
        public bool includeTextToTranslators = true;
        public bool includeAudioTemp = true;
        public bool includeAudioRerecord = true;
        public bool includeAudioFinal = true;
        public bool includeAudioMissing = true;

        public bool includeStats = false;
        public bool showContext = false;

        /// <summary>
        /// When true, AddHeader keeps the language columns and drops actor, comment and both status
        /// columns; when false, it drops the six language columns instead.
        /// </summary>
        public bool translation = false;
        public String diffLang = "";
        public String langFileFolder = "";
        public String langFileSearchFilter = "";
        public List<String> ignoreFiles = new List<string>();

    };

    class ExportState
    {

        public String lastFile;
        /// <summary>
        /// Enum order is the left-to-right order of the kept header columns, and each value indexes
        /// columnNames and columnWidths. LastEnum must stay last, because AddHeader uses it as the
        /// column count (15), so a new column needs an entry at the same position in both lists.
        /// </summary>
        public enum eColumn
        {
            Character,
            Direction,
            Line,
            French,
            Italian,
            German,
            Spanish,
            Russian,
            Brazilian_Portuguese,
            Context,
            Actor,
            Comment,
            ID,
            AudioStatus,
            TextStatus,
            LastEnum
        };

        /// <summary>
        /// Static, so it is shared by every ExportState; AddHeader overwrites the initial 14 with
        /// the count of kept columns. Non-translation keeps 15 - 6 = 9, translation keeps 15 - 4 =
        /// 11, and translation with langFile keeps 11 - 2 = 9. Section, subject and line rows span
        /// columns 1..WIDTH.
        /// </summary>
        public static int WIDTH = 14;


        public ExportFilter filter = null;
        public ExcelPackage excel = new ExcelPackage();
        public ExcelWorksheet currentSheet = null;

        /// <summary>
        /// Must be set before AddHeader: in translation mode it also drops the Character and
        /// Direction columns, and AddSectionHeader then writes the bare section name. Reset sets it
        /// back to false.
        /// </summary>
        public bool langFile = false;

        public Dictionary<int, ExportCharacterData> characters = new Dictionary<int,ExportCharacterData>();
        public List<ExportSectionData> sections = new List<ExportSectionData>();
        public Dictionary<int, ExportSceneData> scenes = new Dictionary<int, ExportSceneData>();

        /// <summary>
        /// Maps each kept column to its 1-based sheet column. AddHeader fills it with
        /// Dictionary.Add, so running AddHeader twice without Reset throws on the duplicate key.
        /// </summary>
        public Dictionary<eColumn, int> columnIndexMap = new Dictionary<eColumn, int>();
        public List<String> columnNames = new List<string> { "Character", "Direction", "Line", "French", "Italian", "German", "Spanish", "Russian", "Brazilian Portuguese", "Context", "Actor", "Comment", "ID", "AudioStatus", "TextStatus" };
        public List<int> columnWidths = new List<int> { 16, 20, 50, 50, 50, 50, 50, 50, 50, 30, 16, 50, 50, 16, 16 };
        /// <summary>
        /// Next 1-based sheet row to write; every Add method writes at row and then increments it,
        /// and RemoveSubjectHeader steps it back.
        /// </summary>
        public int row = 1;
        /// <summary>
        /// Incremented only by AddLine, so it counts line rows and not header or stats rows.
        /// </summary>
        public int lineCount = 0;

        public String currentVoiceFile = "";

        public Color COLOR_DARK_BG;
        public Color COLOR_MED_BG;
        public Color COLOR_LIGHT_BG;
        public Color COLOR_SECTION_BG;
        public Color COLOR_ALT1_BG;
        public Color COLOR_ALT2_BG;

        
        /// <summary>
        /// Colours are parsed from HTML hex strings by ColorTranslator.FromHtml; the section colour
        /// is a named system colour.
        /// </summary>
        public ExportState()
        {
            COLOR_DARK_BG = System.Drawing.ColorTranslator.FromHtml("#274e13");
            COLOR_MED_BG = System.Drawing.ColorTranslator.FromHtml("#6aa84f");
            COLOR_LIGHT_BG = System.Drawing.ColorTranslator.FromHtml("#b6d7a8");
            COLOR_ALT1_BG = System.Drawing.ColorTranslator.FromHtml("#ffffff");
            COLOR_ALT2_BG = System.Drawing.ColorTranslator.FromHtml("#f5f3ff");
            COLOR_SECTION_BG = System.Drawing.Color.LightSkyBlue;
        }

        /// <summary>
        /// Drops the sheet reference so a new one must be assigned before writing. The row cursor,
        /// maps and WIDTH are untouched, so Reset is a separate step.
        /// </summary>
        public void NewFile()
        {
            currentSheet = null;
            excel = new ExcelPackage();
        }
        /// <summary>
        /// Leaves excel, currentSheet, filter and the static WIDTH as they are; clearing
        /// columnIndexMap is what lets AddHeader run again.
        /// </summary>
        public void Reset()
        {
            characters.Clear();
            sections.Clear();
            scenes.Clear();
            columnIndexMap.Clear();
            langFile = false;
            row = 1;
            lineCount = 0;
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name; the first match wins. When nothing matches,
        /// a new section with an empty desc is appended and returned, so a lookup never yields null
        /// and the list keeps first-seen order.
        /// </summary>
        public ExportSectionData FindSection( String sName, bool abCreate=true)
        {
            foreach (ExportSectionData section in sections)
            {
                if ( section.name == sName)
                    return section;
            }
            ExportSectionData newSection = new ExportSectionData();
            newSection.name = sName;
            sections.Add(newSection);
            return newSection;
        }

        public void AddHeader()
        {            
            int curColIdx = 0;
            // Walks the columns in enum order and skips the dropped ones, so the kept columns are
            // packed left with no gaps.
            for (int i = 0; i < (int)eColumn.LastEnum; i++)
            {
                eColumn column = (eColumn)i;
                // Translation mode always drops the actor, comment and status columns, and drops
                // character and direction too for a language file.
                if (filter.translation)
                {
                    if (column == eColumn.Actor ||
                        column == eColumn.Comment ||
                        column == eColumn.AudioStatus ||
                        column == eColumn.TextStatus)
                    {
                        continue;
                    }
                    if (langFile)
                    {
                        if (column == eColumn.Character ||
                            column == eColumn.Direction)
                        {
                            continue;
                        }
                    }
                }
                else
                {
                    if (column == eColumn.French ||
                        column == eColumn.Italian ||
                        column == eColumn.German ||
                        column == eColumn.Spanish ||
                        column == eColumn.Russian ||
                        column == eColumn.Brazilian_Portuguese)
                    {
                        continue;
                    }
                }
                columnIndexMap.Add(column, curColIdx + 1);
                GetColumnRange(row, column).Value = columnNames[(int)column];
                GetColumn(column).Width = columnWidths[(int)column];
                curColIdx++;
            }
            // After the loop curColIdx equals the number of kept columns, which becomes the width
            // of every full-row range.
            WIDTH = curColIdx;
            var header_range = currentSheet.Cells[row, 1, row, WIDTH];
            SetCellColor(header_range, Color.White, COLOR_DARK_BG);
            SetCellFont(header_range, 12, true, false);
            // Character is absent in translation mode with langFile, so the range may be null.
            if (GetColumnRange(row, eColumn.Character)!=null)
                GetColumnRange(row, eColumn.Character).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            row++;

            // Freezes the rows above row 2; that is the header only when AddHeader ran with row at
            // 1.
            currentSheet.View.FreezePanes(2, 1);
        }

        /// <summary>
        /// Needs WIDTH from AddHeader. It writes a title row and, when desc is non-empty, a second
        /// row with a height worked out from the text's line count.
        /// </summary>
        public void AddSectionHeader( ExportSectionData data)
        {
            ExcelRange section_range = currentSheet.Cells[row, 1, row, WIDTH];
            section_range.Merge = false;
            section_range.Style.WrapText = false;
            section_range.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            section_range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
            SetCellColor(section_range, Color.Black, COLOR_SECTION_BG);
            SetCellFont(section_range, 18, true, false);
            currentSheet.Cells[row, 1].Value = "Section: " + data.name;
            // A language file shows the bare name and overwrites the prefixed value written just
            // above.
            if (langFile)
                currentSheet.Cells[row, 1].Value = data.name;
            row++;

            if (data.desc.Length > 0)
            {
                section_range = currentSheet.Cells[row, 1, row, WIDTH];
                section_range.Style.WrapText = true;
                section_range.Style.VerticalAlignment = ExcelVerticalAlignment.Top;
                section_range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                SetCellColor(section_range, Color.Black, COLOR_SECTION_BG);
                SetCellFont(section_range, 12, false, false);
                section_range.Merge = false;
                section_range.Style.WrapText = false;
                String sDesc = data.desc;
                // Each tab becomes eight spaces before the text is written.
                sDesc = sDesc.Replace("\t", "        ");
                currentSheet.Cells[row, 1].Value = sDesc;
                // This local shadows the lineCount field, so section descriptions never change the
                // line counter. Height is 4 points of padding plus 15 per line: a count of 2 gives
                // 4 + 15 * 3 = 49.
                int lineCount = App.CountSubstrings(sDesc, "\r\n");
                currentSheet.Row(row).CustomHeight = true;
                currentSheet.Row(row).Height = 4 + (15 * (lineCount + 1));
                row++;
            }
        }

        /// <summary>
        /// Same two-row layout as AddSectionHeader, in the medium colour. The second row appears
        /// when either desc or type is non-empty, and RemoveSubjectHeader relies on that same test.
        /// </summary>
        public void AddSubjectHeader(string sName, string sSubjectDesc, string sSubjectType)
        {
            ExcelRange section_range = currentSheet.Cells[row, 1, row, WIDTH];
            section_range.Merge = false;
            section_range.Style.WrapText = false;
            SetCellColor(section_range, Color.White, COLOR_MED_BG);
            SetCellFont(section_range, 14, true, false);
            currentSheet.Cells[row, 1].Value = sName;
            row++;

            if (sSubjectDesc.Length > 0 || sSubjectType.Length > 0)
            {
                section_range = currentSheet.Cells[row, 1, row, WIDTH];
                section_range.Style.WrapText = true;
                section_range.Style.VerticalAlignment = ExcelVerticalAlignment.Top;
                section_range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                SetCellColor(section_range, Color.White, COLOR_MED_BG);
                SetCellFont(section_range, 12, false, false);
                section_range.Merge = false;
                section_range.Style.WrapText = false;
                string desc = "";
                // The type is prefixed in brackets, so type "NPC" with desc "Guard" gives "(NPC)
                // Guard", and a type with an empty desc gives "(NPC) ".
                if (sSubjectType.Length > 0)
                    desc = "(" + sSubjectType + ") ";
                desc += sSubjectDesc;
                currentSheet.Cells[row, 1].Value = desc;
                int lineCount = App.CountSubstrings(desc, "\r\n");
                currentSheet.Row(row).CustomHeight = true;
                currentSheet.Row(row).Height = 4 + (15 * (lineCount + 1));
                row++;
            }
        }

        /// <summary>
        /// Undoes the AddSubjectHeader call just made, when no lines followed it, and must be
        /// passed the same desc and type. --row steps back onto each written header row before
        /// deleting it, so the next row is written where the header was.
        /// </summary>
        public void RemoveSubjectHeader(string sName, string sSubjectDesc, string sSubjectType)
        {
            currentSheet.DeleteRow(--row);
            // The first DeleteRow removed the description row when one was written; this second
            // one removes the name row above it.
            if (sSubjectDesc.Length > 0 || sSubjectType.Length > 0)
            {
                currentSheet.DeleteRow(--row);
            }
        }

        /// <summary>
        /// Sets fixed widths for the five columns the stats writers use. It acts on currentSheet,
        /// so that sheet must be the stats sheet.
        /// </summary>
        public void FormatStatsSheet()
        {
            currentSheet.Column(1).Width = 15;
            currentSheet.Column(2).Width = 15;
            currentSheet.Column(3).Width = 15;
            currentSheet.Column(4).Width = 10;
            currentSheet.Column(5).Width = 10;
        }

        /// <summary>
        /// Bold label in column 1 with its number in column 2.
        /// </summary>
        public void AddStatsPair(string sLabel, int nValue)
        {
            currentSheet.Cells[row, 1].Value = sLabel;
            SetCellStyle(currentSheet.Cells[row, 1], true, false);
            currentSheet.Cells[row, 2].Value = nValue;
            row++;
        }
        public void AddStatsHeader(string sLabel)
        {
            currentSheet.Cells[row, 1].Value = sLabel;
            SetCellStyle(currentSheet.Cells[row, 1], true, false);
            row++;
        }

        /// <summary>
        /// Indented one column from AddStatsPair: a centred bold label in column 2 with its number
        /// in column 3.
        /// </summary>
        public void AddStatsSubPair(string sLabel, int nValue)
        {
            currentSheet.Cells[row, 2].Value = sLabel;
            SetCellStyle(currentSheet.Cells[row, 2], true, false);
            currentSheet.Cells[row, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            currentSheet.Cells[row, 3].Value = nValue;
            row++;
        }

        /// <summary>
        /// Five cells whose order must match the headings written by AddStatsCharacterHeader.
        /// </summary>
        public void AddStatsCharacter(int id, string sDisplayName, string sActorName, int nLines, int nWords)
        {
            currentSheet.Cells[row, 1].Value = id;
            currentSheet.Cells[row, 2].Value = sDisplayName;
            currentSheet.Cells[row, 3].Value = sActorName;
            currentSheet.Cells[row, 4].Value = nLines;
            currentSheet.Cells[row, 5].Value = nWords;
            row++;
        }

        /// <summary>
        /// The ID, Lines and Words headings are centred; Name and Actor keep the default alignment.
        /// </summary>
        public void AddStatsCharacterHeader()
        {

            currentSheet.Cells[row, 1].Value = "ID";
            currentSheet.Cells[row, 2].Value = "Name";
            currentSheet.Cells[row, 3].Value = "Actor";
            currentSheet.Cells[row, 4].Value = "Lines";
            currentSheet.Cells[row, 5].Value = "Words";
            SetCellStyle(currentSheet.Cells[row, 1, row, 5], true, false);
            currentSheet.Cells[row, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            currentSheet.Cells[row, 4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            currentSheet.Cells[row, 5].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;

            row++;
        }

        /// <summary>
        /// Four cells whose order must match AddStatsActorHeader; there is no actor column here,
        /// unlike the character rows.
        /// </summary>
        public void AddStatsActor(int id, string sName, int nLines, int nWords)
        {
            currentSheet.Cells[row, 1].Value = id;
            currentSheet.Cells[row, 2].Value = sName;
            currentSheet.Cells[row, 3].Value = nLines;
            currentSheet.Cells[row, 4].Value = nWords;
            row++;
        }

        public void AddStatsActorHeader()
        {

            currentSheet.Cells[row, 1].Value = "ID";
            currentSheet.Cells[row, 2].Value = "Name";
            currentSheet.Cells[row, 3].Value = "Lines";
            currentSheet.Cells[row, 4].Value = "Words";
            SetCellStyle(currentSheet.Cells[row, 1, row, 4], true, false);
            currentSheet.Cells[row, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            currentSheet.Cells[row, 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            currentSheet.Cells[row, 4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            row++;
        }



        /// <summary>
        /// Only advances the cursor, so the skipped row keeps no fill or font.
        /// </summary>
        public void AddBlankLine()
        {
            row++;
        }

        /// <summary>
        /// Writes one dialogue row into the kept columns only. There are no language parameters, so
        /// in translation mode those columns are left blank by this method. Rows that fail the
        /// filter are still written, but in grey text.
        /// </summary>
        public void AddLine(int nLine, String sCharacter, String sDirection, String sLine, String sContext, String sActor, String sComment, String sID, bool bPassesFilter, String sAudioStatus, String sTextStatus)
        {
            // The row range spans the AddHeader width, so the background stripe stops at the last
            // kept column.
            var range = currentSheet.Cells[row, 1, row, WIDTH];
            SetCellDefaults(range);
            if (GetColumnRange(row,eColumn.Character) != null)
                GetColumnRange(row, eColumn.Character).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            // Parity of nLine picks the stripe: 4 uses COLOR_ALT1_BG and 5 uses COLOR_ALT2_BG. A
            // negative odd number gives -1, not 0, so it also takes the second colour.
            if ((nLine % 2) == 0)
            {
                SetCellColor(range, bPassesFilter ? Color.Black : Color.Gray, COLOR_ALT1_BG);
            }
            else
            {
                SetCellColor(range, bPassesFilter ? Color.Black : Color.Gray, COLOR_ALT2_BG);
            }
            // Character is bold, while Direction and Context are italic; an index of -1 means the
            // column was dropped.
            if (GetColumnIndex(eColumn.Character) != -1)
                SetCellStyle(currentSheet.Cells[row, GetColumnIndex(eColumn.Character), row, GetColumnIndex(eColumn.Character)], true, false);

            if (GetColumnIndex(eColumn.Direction) != -1)
                SetCellStyle(currentSheet.Cells[row, GetColumnIndex(eColumn.Direction), row, GetColumnIndex(eColumn.Direction)], false, true);

            if (GetColumnIndex(eColumn.Context) != -1)
                SetCellStyle(currentSheet.Cells[row, GetColumnIndex(eColumn.Context), row, GetColumnIndex(eColumn.Context)], false, true);


            if (GetColumnRange(row, eColumn.Character) != null)
                GetColumnRange(row, eColumn.Character).Value = sCharacter;

            if (GetColumnRange(row, eColumn.Direction) != null)
                GetColumnRange(row, eColumn.Direction).Value = sDirection;

            if (GetColumnRange(row, eColumn.Line) != null)
                GetColumnRange(row, eColumn.Line).Value = sLine;

            if (GetColumnRange(row, eColumn.Context) != null)
                GetColumnRange(row, eColumn.Context).Value = sContext;

            if (GetColumnRange(row, eColumn.Actor) != null)
                GetColumnRange(row, eColumn.Actor).Value = sActor;

            if (GetColumnRange(row, eColumn.Comment) != null)
                GetColumnRange(row, eColumn.Comment).Value = sComment;

            if (GetColumnRange(row, eColumn.ID) != null)
                GetColumnRange(row, eColumn.ID).Value = sID;

            if (GetColumnRange(row, eColumn.AudioStatus) != null)
                GetColumnRange(row, eColumn.AudioStatus).Value = sAudioStatus;

            if (GetColumnRange(row, eColumn.TextStatus) != null)
                GetColumnRange(row, eColumn.TextStatus).Value = sTextStatus;

            // Runs after SetCellColor, so a status colour replaces the row's black or grey text in
            // that cell alone. Matching is exact and case-sensitive, and any other status string
            // keeps the row colour.
            if (GetColumnRange(row, eColumn.AudioStatus) != null)
            {
                ExcelRange audioStatusRange = GetColumnRange(row, eColumn.AudioStatus);
                if (sAudioStatus == "Missing")
                    SetTextColor(audioStatusRange, Color.Red);
                else if (sAudioStatus == "Temp")
                    SetTextColor(audioStatusRange, Color.Orange);
                else if (sAudioStatus == "Rerecord")
                    SetTextColor(audioStatusRange, Color.Green);
                else if (sAudioStatus == "Final")
                    SetTextColor(audioStatusRange, Color.Black);
            }
            if (GetColumnRange(row, eColumn.TextStatus) != null)
            {
                ExcelRange textStatusRange = GetColumnRange(row, eColumn.TextStatus);
                if (sTextStatus == "Placeholder")
                    SetTextColor(textStatusRange, Color.Red);
                else if (sTextStatus == "Written")
                    SetTextColor(textStatusRange, Color.Orange);
                else if (sTextStatus == "Recordable")
                    SetTextColor(textStatusRange, Color.Green);
                else if (sTextStatus == "Shippable")
                    SetTextColor(textStatusRange, Color.Black);
                else if (sTextStatus == "ToTranslators")
                    SetTextColor(textStatusRange, Color.Black);
            }
            // Both counters advance only after the full row has been written.
            row++;
            lineCount++;
        }

        /// <summary>
        /// Returns null for a dropped column; callers other than AddHeader must check for that.
        /// </summary>
        public ExcelColumn GetColumn(eColumn aColumn)
        {
            if (columnIndexMap.ContainsKey(aColumn))
                return currentSheet.Column(columnIndexMap[aColumn]);
            else
                return null;
        }

        /// <summary>
        /// Single cell at aRow in the mapped column, or null when the column was dropped.
        /// </summary>
        public ExcelRange GetColumnRange(int aRow, eColumn aColumn)
        {
            if (columnIndexMap.ContainsKey(aColumn))
                return currentSheet.Cells[aRow, columnIndexMap[aColumn]];
            else
                return null;
        }

        /// <summary>
        /// -1 marks a dropped column, since real indices start at 1.
        /// </summary>
        public int GetColumnIndex( eColumn aColumn)
        {
            if (columnIndexMap.ContainsKey(aColumn))
                return columnIndexMap[aColumn];
            else
                return -1;
        }


        /// <summary>
        /// Wrapping plus top-left alignment lets long lines grow the row height downward.
        /// </summary>
        public void SetCellDefaults(ExcelRange range)
        {
            range.Style.WrapText = true;
            range.Style.VerticalAlignment = ExcelVerticalAlignment.Top;
            range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
        }

        public void SetTextColor(ExcelRange range, Color fgCol)
        {
            range.Style.Font.Color.SetColor(fgCol);
        }
        /// <summary>
        /// PatternType is set to Solid first because EPPlus requires a fill pattern before it
        /// accepts a background colour.
        /// </summary>
        public void SetCellColor(ExcelRange range, Color fgCol, Color bgCol)
        {
            range.Style.Fill.PatternType = ExcelFillStyle.Solid;
            range.Style.Fill.BackgroundColor.SetColor(bgCol);
            range.Style.Font.Color.SetColor(fgCol);
        }

        /// <summary>
        /// Unlike SetCellStyle, this also sets the size; neither method touches the colour.
        /// </summary>
        public void SetCellFont(ExcelRange range, int size, bool bold, bool italic)
        {
            range.Style.Font.Italic = italic;
            range.Style.Font.Bold = bold;
            range.Style.Font.Size = size;
        }

        public void SetCellStyle(ExcelRange range, bool bold, bool italic)
        {
            range.Style.Font.Italic = italic;
            range.Style.Font.Bold = bold;
        }
    }
}
