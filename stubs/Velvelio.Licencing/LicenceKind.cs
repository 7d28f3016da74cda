// Stand-in for the maker's licensing library (not available): the kinds of licence.
namespace Velvelio.Licencing
{
    public enum LicenceKind
    {
        Trial,
        Full,
    }
}
