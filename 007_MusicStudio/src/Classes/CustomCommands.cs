/*
 * Declares two routed UI commands as static fields so that views can bind to them. Each command
 * uses its field name as both its text and its name, and CustomCommands is its owner type.
 */
using System.Windows.Input;

namespace MusicStudio.Classes
{
    public static class CustomCommands
    {
        public static readonly RoutedUICommand DriveSelectionPage_OpenTrayClicked = 
            new RoutedUICommand("DriveSelectionPage_OpenTrayClicked", 
                                "DriveSelectionPage_OpenTrayClicked", typeof(CustomCommands));
        
        public static readonly RoutedUICommand RecordPage_PlayTrackClicked = 
            new RoutedUICommand("RecordPage_PlayTrackClicked", 
                                "RecordPage_PlayTrackClicked", typeof(CustomCommands));
    }
}
