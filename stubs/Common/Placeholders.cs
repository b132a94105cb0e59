// Stand-in for the maker's Common library: namespaces the program imports and takes no name from.
namespace Common.Classes
{
    internal class Placeholder { }
}

namespace Common.ComponentAbout
{
    internal class Placeholder { }
}

namespace Common.Executables
{
    internal class Placeholder { }
}

namespace Common.Input
{
    internal class Placeholder { }
}

namespace Common.Interfaces
{
    internal class Placeholder { }
}

namespace Common.Lra
{
    internal class Placeholder { }
}

namespace Common.Settings
{
    internal class Placeholder { }
}

namespace Common.Shell
{
    internal class Placeholder { }
}

namespace Common.Types.Video
{
    internal class Placeholder { }
}
