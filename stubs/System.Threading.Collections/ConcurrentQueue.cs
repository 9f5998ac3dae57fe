// Stand-in for the .NET 3.5 Parallel Extensions backport (System.Threading.Collections): its thread-safe
// ConcurrentQueue<T>, handed on to System.Collections.Concurrent.
namespace System.Threading.Collections
{
    public class ConcurrentQueue<T> : System.Collections.Concurrent.ConcurrentQueue<T> { }
}
