// Stand-in for the maker's Common library: AshBackgroundWorker, the maker's BackgroundWorker.
using System.ComponentModel;

namespace Common
{
    public class AshBackgroundWorker : BackgroundWorker
    {
    }
}
