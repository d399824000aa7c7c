namespace SolbeVan.Client.Handlers;

/// <summary>
/// Paging of the list pages.
/// </summary>
public static class Endpoints
{
    /// <summary>
    /// Returns page pageNumber (zero-based) of list: itemsPerPage items, fewer on the last page. A
    /// page past the end is empty and a negative page counts as the first, since a search without
    /// results leaves the page number at -1.
    /// </summary>
    public static List<T> GetPage<T>(this List<T> list, int itemsPerPage, int pageNumber)
    {
        return list.Skip(pageNumber * itemsPerPage).Take(itemsPerPage).ToList();
    }
}
