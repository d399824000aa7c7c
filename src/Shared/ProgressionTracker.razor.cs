/*
 * Draws a horizontal row of Total circles joined by short bars and fills the first Complete
 * circles to show progress. The Size parameter becomes a wrapper class through BubbleSize, and the
 * matching CSS is written inline on every render.
 */
using SolbeVan.Client.Handlers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SolbeVan.Client.Shared;

public class ProgressionTracker : ComponentBase
{

    [Parameter]
    public int Complete { get; set; }
    
    [Parameter]
    public int Total { get; set; }

    [Parameter] public SharedConstants.ProgressionTrackerSize Size { get; set; } =
        SharedConstants.ProgressionTrackerSize.Normal;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<style>\n    .bubble {\n        border: 4px solid var(--primary-1);\n        border-radius: 50%;\n        aspect-ratio: 1;\n        width: 48px;\n        min-width: 30px;\n    }\n\n    .largeBubble .bubble {\n        width: 56px;\n        min-width: 36px;\n        border: 5px solid var(--primary-1);\n    }\n\n    .smallBubble .bubble {\n        width: 28px;\n        min-width: 14px;\n        border: 3px solid var(--primary-1);\n    }\n    .tinyBubble .bubble {\n        width: 22px;\n        min-width: 12px;\n        border: 3px solid var(--primary-1);\n    }\n\n    .bubble-on {\n        background: var(--primary-1);\n    }\n</style>\n");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "fullWidth " + BubbleSize);
        builder.AddAttribute(3, "style", "display: flex; justify-content: space-evenly;  place-items: center");
        // For Complete = 2 and Total = 4 this emits filled, filled, empty, empty with three
        // connectors between them. A Total of zero or less leaves the flex row empty, and a
        // Complete above Total fills every circle.
        for (int index = 0; index < Total; ++index)
        {
          if (index < Complete)
            builder.AddMarkupContent(4, "<div class=\"bubble bubble-on\"></div>");
          else
            builder.AddMarkupContent(5, "<div class=\"bubble\"></div>");
          // No connector follows the last circle, so n circles get n minus 1 bars.
          if (index != Total - 1)
            builder.AddMarkupContent(6, "<div class=\"grow\" style=\" height: 4px; min-width: 16px; position: relative;\"><div style=\"position: absolute; background: var(--primary-1); width: calc(100% + 4px); height: 100%; left: -2px \"></div></div>");
        }
        builder.CloseElement();
    }

    private string BubbleSize
    {
        get
        {
            // Normal maps to an empty string, so the row carries only 'fullWidth ' and the base
            // .bubble sizes apply; a value outside the four listed throws during rendering.
            return Size switch
            {
                SharedConstants.ProgressionTrackerSize.Tiny => "tinyBubble",
                SharedConstants.ProgressionTrackerSize.Small => "smallBubble",
                SharedConstants.ProgressionTrackerSize.Normal => "",
                SharedConstants.ProgressionTrackerSize.Large => "largeBubble",
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }
}
