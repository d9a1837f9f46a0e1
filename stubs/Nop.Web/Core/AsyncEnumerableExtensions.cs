// Stand-in for the host (nopCommerce): the async projection helper the plug-in's grids call. Not the real host.
namespace System.Linq;

public static class AsyncEnumerableExtensions
{
    public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, Task<TResult>> selector)
    {
        foreach (var item in source)
            yield return await selector(item);
    }
}
