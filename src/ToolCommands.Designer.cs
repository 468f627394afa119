using System.Windows.Input;

namespace Voicehandler
{
    // Windows commands
    internal static class ToolCommands
    {
        public static RoutedCommand AudioStatusSubjectFinal = new RoutedCommand ();
        public static RoutedCommand TextStatusSubjectShippable = new RoutedCommand ();
        public static RoutedCommand TextStatusSubjectToTranslators = new RoutedCommand ();
    }
}
