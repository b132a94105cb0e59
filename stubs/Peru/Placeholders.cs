// Stand-in for the maker's Peru library: namespaces the program imports and takes no name from.
namespace Peru.ID3
{
    internal class Placeholder { }
}

namespace Peru.Interop.FileSystem
{
    internal class Placeholder { }
}

namespace Peru.ObjectModel
{
    internal class Placeholder { }
}

namespace Peru.Interface
{
    internal class Placeholder { }
}
