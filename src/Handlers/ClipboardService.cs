/*
 * Hands text to the browser's navigator.clipboard.writeText through the injected JS runtime and
 * returns that call's task.
 */
using Microsoft.JSInterop;

namespace SolbeVan.Client.Handlers;

/// <summary>
/// Copies text to the browser's clipboard.
/// </summary>
public class ClipboardService
{
    private readonly IJSRuntime _runtime;

    public ClipboardService(IJSRuntime runtime)
    {
        _runtime = runtime;
    }

    public ValueTask WriteTextAsync(string text)
    {
        // If the browser rejects the clipboard write, the exception surfaces when the caller
        // awaits the returned task.
        return _runtime.InvokeVoidAsync("navigator.clipboard.writeText", text);
    }
}
