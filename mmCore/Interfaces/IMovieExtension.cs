/*
 * A marker interface for series extensions; it has no members.
 */
namespace mmCore.Interfaces
{
    public interface IMovieExtension
    {
    }
}
