/*
 * A background conversion of one track: UserData holds the TrackConverter the project's DoWork
 * handler runs.
 */
using System.ComponentModel;

namespace MusicStudio.Classes.Worker
{
    public class TrackConverterWorker : BackgroundWorker
    {
        public object UserData { get; set; }

        public TrackConverter TrackConverter
        {
            get { return UserData as TrackConverter; }
        }
    }
}
