/*
 * Renders one HTML button whose look and behavior depend on three checks in a fixed order:
 * processing, then enabled, then style. While IsProcessing is true it shows a disabled button
 * holding only a spinner, sized by ButtonSize, with no text and no click handler. Otherwise an
 * enabled button takes its CSS classes from ButtonType and ButtonSize and forwards clicks to
 * ButtonClicked. A disabled button shows ButtonText with a plain class and no handler. The parent
 * drives every change through parameters, and the component keeps no state of its own.
 */
using SolbeVan.Client.Handlers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace SolbeVan.Client.Shared;

public class ProcessingButton : ComponentBase
{
    /// <summary>
    /// True switches the whole render to the spinner variant and wins over IsEnabled, so a
    /// processing button is disabled whatever IsEnabled says.
    /// </summary>
    [Parameter]
    public bool IsProcessing { get; set; }
    
    /// <summary>
    /// Defaults to true, so a parent that omits it gets a clickable button; false renders the
    /// disabled variant with text but no onclick.
    /// </summary>
    [Parameter]
    public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// Wired to onclick only in the enabled branch; in the processing and disabled variants a click
    /// reaches nothing.
    /// </summary>
    [Parameter]
    public EventCallback<MouseEventArgs> ButtonClicked { get; set; }

    /// <summary>
    /// Shown in the enabled and disabled states but not while processing, where the spinner takes
    /// its place.
    /// </summary>
    [Parameter]
    public string ButtonText { get; set; } = "";

    /// <summary>
    /// Selects the primary, secondary or danger class set; any other value falls through to the
    /// plain 'button regular' markup.
    /// </summary>
    [Parameter]
    public SharedConstants.ButtonType ButtonType { get; set; }

    /// <summary>
    /// Large and XLarge map to the 'large' and 'x-large' classes. The enabled branches send every
    /// other size to 'regular', but the processing branch accepts only Normal, Large and XLarge.
    /// </summary>
    [Parameter]
    public SharedConstants.ButtonSize ButtonSize { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // Processing is checked before IsEnabled and ButtonType, so the spinner wins over every
        // other parameter.
        if (IsProcessing)
        {
            // The spinner markup is static, so each size adds it as one markup block; each block
            // has its own sequence number so the diff treats a size change as a different frame.
            switch (ButtonSize)
            {
                case SharedConstants.ButtonSize.Normal:
                builder.AddMarkupContent(44,
                    "<button class=\"button regular\" disabled><div class=\"spinnerDivSmall spinner\"></div></button>");
                break;
                case SharedConstants.ButtonSize.Large:
                builder.AddMarkupContent(45,
                    "<button class=\"button large\" disabled><div class=\"spinnerDivSmall spinner\"></div></button>");
                break;
                case SharedConstants.ButtonSize.XLarge:
                builder.AddMarkupContent(46,
                    "<button class=\"button x-large\" disabled><div class=\"spinnerDivSmall spinner\"></div></button>");
                break;
                default:
                    // Unlike the enabled branches, which fall back to a regular size, a size other
                    // than the three listed here throws and the render fails.
                    throw new ArgumentOutOfRangeException();
            }
        }
        else
        {
            if (IsEnabled)
            {
                // Each type-and-size pair opens its own element with its own block of sequence
                // numbers, for example 4 to 7 for Primary Large and 0 to 3 for Primary XLarge.
                // Keeping the numbers distinct lets Blazor's diff replace the element when the
                // style changes instead of patching attributes across branches.
                switch (ButtonType)
                {
                    case SharedConstants.ButtonType.Primary:
                        {
                            switch (ButtonSize)
                            {
                                case SharedConstants.ButtonSize.Large:
                                    builder.OpenElement(4, "button");
                                    builder.AddAttribute(5, "class", "button primary large");
                                    // The handler is created with this component as receiver and
                                    // wraps the parent's ButtonClicked, so a click invokes the
                                    // parent's callback with the mouse event.
                                    builder.AddAttribute(6, "onclick",
                                        EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClicked));
                                    builder.AddContent(7, ButtonText);
                                    builder.CloseElement();
                                    break;
                                case SharedConstants.ButtonSize.XLarge:
                                    builder.OpenElement(0, "button");
                                    builder.AddAttribute(1, "class", "button primary x-large");
                                    builder.AddAttribute(2, "onclick",
                                        EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClicked));
                                    builder.AddContent(3, ButtonText);
                                    builder.CloseElement();
                                    break;
                                // Any size other than Large or XLarge, Normal included, gets the
                                // regular class here.
                                default:
                                    builder.OpenElement(8, "button");
                                    builder.AddAttribute(9, "class", "button primary regular");
                                    builder.AddAttribute(10, "onclick",
                                        EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClicked));
                                    builder.AddContent(11, ButtonText);
                                    builder.CloseElement();
                                    break;
                            }
                            break;
                        }
                    case SharedConstants.ButtonType.Secondary:
                        // Same three-way size split as Primary, with only the class prefix changed
                        // to 'secondary'; sequence numbers 12 to 23 keep it apart from the Primary
                        // branch.
                        switch (ButtonSize)
                            {
                                case SharedConstants.ButtonSize.Large:
                                    builder.OpenElement(16, "button");
                                    builder.AddAttribute(17, "class", "button secondary large");
                                    builder.AddAttribute(18, "onclick",
                                        EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClicked));
                                    builder.AddContent(19, ButtonText);
                                    builder.CloseElement();
                                    break;
                                case SharedConstants.ButtonSize.XLarge:
                                    builder.OpenElement(12, "button");
                                    builder.AddAttribute(13, "class", "button secondary x-large");
                                    builder.AddAttribute(14, "onclick",
                                        EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClicked));
                                    builder.AddContent(15, ButtonText);
                                    builder.CloseElement();
                                    break;
                                default:
                                    
                                    builder.OpenElement(20, "button");
                                    builder.AddAttribute(21, "class", "button secondary regular");
                                    builder.AddAttribute(22, "onclick",
                                        EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClicked));
                                    builder.AddContent(23, ButtonText);
                                    builder.CloseElement();
                                    break;
                            }
                        break;
                    case SharedConstants.ButtonType.Danger:
                        {
                            // Danger follows the same pattern and uses sequence numbers 24 to 35.
                            switch (ButtonSize)
                            {
                            case SharedConstants.ButtonSize.Large:
                                builder.OpenElement(28, "button");
                                builder.AddAttribute(29, "class", "button danger large");
                                builder.AddAttribute(30, "onclick",
                                    EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClicked));
                                builder.AddContent(31, ButtonText);
                                builder.CloseElement();
                                break;
                            case SharedConstants.ButtonSize.XLarge:
                                builder.OpenElement(24, "button");
                                builder.AddAttribute(25, "class", "button danger x-large");
                                builder.AddAttribute(26, "onclick",
                                    EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClicked));
                                builder.AddContent(27, ButtonText);
                                builder.CloseElement();
                                break;
                            default:
                                builder.OpenElement(32, "button");
                                builder.AddAttribute(33, "class", "button danger regular");
                                builder.AddAttribute(34, "onclick",
                                    EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClicked));
                                builder.AddContent(35, ButtonText);
                                builder.CloseElement();
                                break;
                            }
                            break;
                        }
                    default:
                        // Default rendering if none of the cases are met.
                        builder.OpenElement(36, "button");
                        // This fallback ignores ButtonSize, so an unlisted type gets 'button
                        // regular' at every size, still with the click handler.
                        builder.AddAttribute(37, "class", "button regular");
                        builder.AddAttribute(38, "onclick", 
                            EventCallback.Factory.Create<MouseEventArgs>(this, ButtonClicked));
                        builder.AddContent(39, ButtonText);
                        builder.CloseElement();
                        break;
                }
            }
            else
            {
                // The disabled variant ignores both ButtonType and ButtonSize and adds no onclick,
                // so it looks the same for every style.
                builder.OpenElement(40, "button");
                builder.AddAttribute(41, "class", "button regular");
                // AddAttribute with only a name adds a boolean attribute set to true, which
                // renders as a bare disabled.
                builder.AddAttribute(42, "disabled");
                builder.AddContent(43, ButtonText);
                builder.CloseElement();
            }
        }
    }
}
