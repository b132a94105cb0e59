// Stand-in for the maker's LangID2 library: namespaces the program imports and takes no name from.
namespace LangID2.Classes
{
    internal class Placeholder { }
}
