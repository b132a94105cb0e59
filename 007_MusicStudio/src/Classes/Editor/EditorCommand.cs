/*
 * A routed command that also carries the key and modifier combination assigned to it.
 */
using System.Windows.Input;

namespace MusicStudio.Classes.Editor
{
    class EditorCommand : RoutedCommand
    {
        public Key Key { get; set; }
        public ModifierKeys ModifierKeys { get; set; }

        public EditorCommand(Key key, ModifierKeys modifiers)
        {
            Key = key;
            ModifierKeys = modifiers;
        }
    }
}
