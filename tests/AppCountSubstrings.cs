using System;

namespace Voicehandler
{
    /// <summary>
    /// Test helper: ExportState.cs calls App.CountSubstrings, and App.xaml.cs is WPF, so the
    /// tests give it this App with the same counting (non-overlapping matches).
    /// </summary>
    public static class App
    {
        public static int CountSubstrings(string sText, string sSubString)
        {
            return sSubString == "" ? 0 : (sText.Length - sText.Replace(sSubString, "", StringComparison.InvariantCulture).Length) / sSubString.Length;
        }
    }
}
