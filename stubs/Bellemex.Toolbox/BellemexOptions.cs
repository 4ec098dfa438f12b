// Stand-in for the maker's toolbox options base (Bellemex.Toolbox / Talaryon.Toolbox): the
// project's option classes derive from it and are read through IOptions<T>.
namespace Bellemex.Toolbox;

public abstract class BellemexOptions<T> where T : BellemexOptions<T>
{
}
