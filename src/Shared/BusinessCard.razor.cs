/*
 * Renders one business as a card whose layout depends on Page: a portrait tile for lists and
 * outing views, a detail view with a language picker and an edit button, an editable form with
 * image upload for adding and editing, and a tile with a remove icon for outing editing. The
 * business comes from the Business parameter. When BusinessId is set and the page is not
 * BusinessAdd, OnInitializedAsync fetches it through DataHandler instead. Name and Description
 * read and write the localized text for the current Language, so the form inputs edit Business in
 * place. Edits, language changes and removals go back to the parent through ChangeCallback,
 * LanguageChanged and RemoveFromOuting, and upload failures go to the two error callbacks.
 */
using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using static SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Client.Shared;

public class BusinessCard: ComponentBase
{
    /// <summary>
    /// Scope attribute added to every rendered element so the component's scoped CSS rules match.
    /// The darkened overlay markup in the outing edit layout writes the same attribute inline, so
    /// both must change together.
    /// </summary>
    private const string CssScope = "b-nrfputrfpm";
    [Inject]
    private IStringLocalizer<SolbeVan.Client.Localization.GeneralLocalization> Loc { get; set; } = null!;
    [Inject]
    private DataBaseHandler DataHandler { get; set; } = null!;
    [Inject]
    private NavigationManager Navigation { get; set; } = null!;
    [Parameter]
    public PageType Page { get; set; } = PageType.Businesses;
    /// <summary>
    /// Used only by OnInitializedAsync to look up the business. It is ignored on BusinessAdd or
    /// when empty.
    /// </summary>
    [Parameter]
    public string BusinessId { get; set; } = null!;
    /// <summary>
    /// While this is null the card renders nothing. It is replaced by the fetched record when a
    /// lookup by BusinessId returns one.
    /// </summary>
    [Parameter]
    public BusinessLocation? Business { get; set; }
    [Parameter]
    public Language Language { get; set; }
    /// <summary>
    /// Checked only in the BusinessView layout.
    /// </summary>
    [Parameter]
    public bool ShowEditButton { get; set; } = true;
    /// <summary>
    /// Applied inline only in the Businesses and OutingView layout.
    /// </summary>
    [Parameter]
    public string Style { get; set; } = string.Empty;
    /// <summary>
    /// This and HttpErrorOccurred are only handed to DataHandler.UploadPrimaryImageGeneric during
    /// an image upload.
    /// </summary>
    [Parameter]
    public Action<ImageError>? ImageErrorOccurred { get; set; }
    [Parameter]
    public Action<SyncRequestResponse, Action>? HttpErrorOccurred { get; set; }
    /// <summary>
    /// Receives the business Id when the trash icon in the outing edit layout is clicked.
    /// </summary>
    [Parameter]
    public Action<string>? RemoveFromOuting { get; set; }
    /// <summary>
    /// Invoked on blur of the name and description inputs and after each image upload, letting the
    /// parent react to edits.
    /// </summary>
    [Parameter]
    public EventCallback ChangeCallback { get; set; }
    [Parameter]
    public Action<Language>? LanguageChanged { get; set; }
    /// <summary>
    /// True while an upload runs. It is passed to the Processing component that wraps the upload
    /// label.
    /// </summary>
    private bool IsProcessingImg { get; set; } = false;
    /// <summary>
    /// Setting does nothing while Business is null. Reading yields an empty string when Business is
    /// null or the localized lookup returns null. Writes go into NameLoc under the current
    /// Language.
    /// </summary>
    private string Name
    {
        set => Business?.NameLoc.Set(Language, value);
        get => Business?.NameLoc.Get(Language) ?? "";
    }
    /// <summary>
    /// Same rules as Name, applied to DescLoc.
    /// </summary>
    private string Description
    {
        set => Business?.DescLoc.Set(Language, value);
        get => Business?.DescLoc.Get(Language) ?? "";
    }
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Read once so every branch uses the same instance for the whole render. When it is null
        // no markup is produced, for example on the first render while OnInitializedAsync is still
        // awaiting the lookup and no Business parameter was given.
        var business = Business;
        if(business == null)
        {
            return;
        }
        // Sequence numbers are fixed literals, unique within the method, so Blazor's diff can
        // match frames across renders; replacing them with computed values would break that
        // matching. Page values not listed here render nothing.
        switch(Page)
        {
            case PageType.Businesses:
            case PageType.OutingView:
                // List and outing view tile: the image as background with the name overlaid.
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "portraitListCard");
                builder.AddAttribute(2, "style", Style);
                builder.AddAttribute(3, CssScope);
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "background-fullscreen");
                builder.AddAttribute(6, CssScope);
                builder.OpenComponent<ImageDisplayDiv>(7);
                builder.AddAttribute(8, "ImageUrls", business.ImageUrls);
                builder.AddAttribute(9, "Type", ImageUrls.ImageType.image480);
                builder.AddAttribute(10, "Class", "soundCardSmall");
                builder.CloseComponent();
                builder.CloseElement();
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "cardText");
                builder.AddAttribute(14, CssScope);
                builder.OpenElement(15, "h2");
                builder.AddAttribute(16, "class", "cardTitle text-shadow");
                builder.AddAttribute(17, CssScope);
                builder.AddContent(18, Name);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                break;
            case PageType.BusinessView:
                // Detail layout: the image beside the title, language picker, description and an
                // optional edit button.
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "horizontalCardViewLayout");
                builder.AddAttribute(21, CssScope);
                builder.OpenComponent<ImageDisplayDiv>(22);
                builder.AddAttribute(23, "ImageUrls", business.ImageUrls);
                builder.AddAttribute(24, "Type", ImageUrls.ImageType.image480);
                builder.AddAttribute(25, "Class", "soundCardSmallAuto");
                builder.CloseComponent();
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "horizontalViewCardDetails");
                builder.AddAttribute(29, CssScope);
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "cardViewTitle");
                builder.AddAttribute(32, CssScope);
                builder.OpenComponent<LangSelection>(33);
                builder.AddAttribute(34, "Selected", Language);
                // Lists only the languages that have a name entry.
                builder.AddAttribute(35, "Languages", business.NameLoc.Keys.ToArray());
                // A plain Action rather than an EventCallback, so ChangeLanguage has to call
                // StateHasChanged itself.
                builder.AddAttribute(36, "SelectionChanged", new Action<Language>(ChangeLanguage));
                builder.CloseComponent();
                builder.OpenElement(38, "h1");
                builder.AddAttribute(39, CssScope);
                builder.AddContent(40, Name);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(42, "p");
                builder.AddAttribute(43, CssScope);
                builder.AddContent(44, Description);
                builder.CloseElement();
                if(ShowEditButton)
                {
                    builder.OpenElement(45, "button");
                    builder.AddAttribute(46, "class", "button regular primary");
                    builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditBusiness));
                    builder.AddAttribute(48, CssScope);
                    builder.AddContent(49, SolbeVan.Client.Localization.GeneralLocalization.BusinessEdit);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                break;
            case PageType.BusinessAdd:
            case PageType.BusinessEdit:
                // Add and edit layout: the image doubles as an upload area, and the name and
                // description become inputs bound to Name and Description.
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "horizontalCardViewLayout");
                builder.AddAttribute(52, CssScope);
                builder.OpenComponent<ImageDisplayDiv>(53);
                builder.AddAttribute(54, "ImageUrls", business.ImageUrls);
                builder.AddAttribute(55, "Type", ImageUrls.ImageType.image480);
                builder.AddAttribute(56, "Class", "soundCardSmallAuto");
                builder.AddAttribute(57, "ChildContent", (RenderFragment)(imageContent =>
                {
                    imageContent.OpenElement(58, "div");
                    imageContent.AddAttribute(59, "class", "placeCenter");
                    imageContent.AddAttribute(60, CssScope);
                    // Hidden file input limited to PNG and JPEG. The visible label below opens it
                    // through its for attribute, so the id here and that for value must match.
                    imageContent.OpenComponent<InputFile>(61);
                    imageContent.AddAttribute(62, "class", "");
                    imageContent.AddAttribute(63, "accept", "image/png,image/jpeg");
                    imageContent.AddAttribute(64, "name", "image480Upload");
                    imageContent.AddAttribute(65, "id", "image480Upload");
                    imageContent.AddAttribute(66, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, UploadImg));
                    imageContent.AddAttribute(67, "hidden", true);
                    imageContent.CloseComponent();
                    // Receives IsProcessingImg so it can reflect a running upload. The upload
                    // label is its child content.
                    imageContent.OpenComponent<Processing>(69);
                    imageContent.AddAttribute(70, "IsProcessing", IsProcessingImg);
                    imageContent.AddAttribute(71, "ChildContent", (RenderFragment)(processingContent =>
                    {
                        processingContent.OpenElement(72, "label");
                        processingContent.AddAttribute(73, "class", "button regular primary");
                        processingContent.AddAttribute(74, "for", "image480Upload");
                        processingContent.AddAttribute(75, CssScope);
                        processingContent.AddContent(76, SolbeVan.Client.Localization.GeneralLocalization.UploadImage);
                        processingContent.CloseElement();
                    }));
                    imageContent.CloseComponent();
                    imageContent.CloseElement();
                }));
                builder.CloseComponent();
                builder.OpenElement(78, "div");
                builder.AddAttribute(79, "class", "horizontalViewCardDetails");
                builder.AddAttribute(80, CssScope);
                builder.OpenElement(81, "div");
                builder.AddAttribute(82, "class", "cardViewTitle");
                builder.AddAttribute(83, CssScope);
                builder.OpenComponent<LangSelection>(84);
                builder.AddAttribute(85, "Selected", Language);
                // Unlike the detail layout, no Languages list is passed here.
                builder.AddAttribute(86, "SelectionChanged", new Action<Language>(ChangeLanguage));
                builder.CloseComponent();
                builder.OpenElement(88, "input");
                builder.AddAttribute(89, "class", "inputTitleName");
                builder.AddAttribute(90, "placeholder", SolbeVan.Client.Localization.GeneralLocalization.Name);
                // Blur notifies the parent through ChangeCallback. The value and onchange pair
                // that follows is two-way binding, writing typed text through the Name setter into
                // the current language.
                builder.AddAttribute(91, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, ChangeCallback));
                builder.AddAttribute(92, "value", BindConverter.FormatValue(Name));
                builder.AddAttribute(93, "onchange", EventCallback.Factory.CreateBinder(this, value => Name = value, Name));
                // Marks value as the attribute that onchange updates, so the renderer keeps the
                // DOM value and the rendered value in step.
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(94, CssScope);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(96, "textarea");
                builder.AddAttribute(97, "class", "descInput");
                builder.AddAttribute(98, "placeholder", SolbeVan.Client.Localization.GeneralLocalization.Description);
                builder.AddAttribute(99, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, ChangeCallback));
                builder.AddAttribute(100, "value", BindConverter.FormatValue(Description));
                builder.AddAttribute(101, "onchange", EventCallback.Factory.CreateBinder(this, value => Description = value, Description));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(102, CssScope);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                break;
            case PageType.OutingEdit:
            case PageType.OutingAdd:
                // Outing editing tile: a darkened image background, the title with a trash icon,
                // and the description clipped by its CSS class.
                builder.OpenElement(103, "div");
                builder.AddAttribute(104, "class", "portraitListCard");
                builder.AddAttribute(105, CssScope);
                builder.OpenElement(106, "div");
                builder.AddAttribute(107, "class", "background-fullscreen");
                builder.AddAttribute(108, CssScope);
                builder.OpenComponent<ImageDisplayDiv>(109);
                builder.AddAttribute(110, "ImageUrls", business.ImageUrls);
                builder.AddAttribute(111, "Type", ImageUrls.ImageType.image480);
                builder.AddAttribute(112, "Class", "soundCardSmall");
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(113, "<div class=\"background-fullscreen background-darken\" b-nrfputrfpm></div>");
                builder.OpenElement(114, "div");
                builder.AddAttribute(115, "class", "cardText fullHeight");
                builder.AddAttribute(116, CssScope);
                builder.OpenElement(117, "div");
                builder.AddAttribute(118, "class", "horizontalGroupSmallGap");
                builder.AddAttribute(119, CssScope);
                builder.OpenElement(120, "h1");
                builder.AddAttribute(121, "class", "cardTitle text-shadow");
                builder.AddAttribute(122, CssScope);
                builder.AddContent(123, Name);
                builder.CloseElement();
                builder.OpenElement(125, "div");
                builder.AddAttribute(126, "class", "ti-button-small ti ti-trash text-shadow align-self-start");
                builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveBusinessFromOuting));
                builder.AddAttribute(128, CssScope);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(130, "div");
                builder.AddAttribute(131, "class", "descriptionSixLineWithEllipsis text-shadow");
                builder.AddAttribute(132, CssScope);
                builder.AddContent(133, Description);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                break;
        }
    }
    protected override async Task OnInitializedAsync()
    {
        // No lookup happens on BusinessAdd or without an id. A null result keeps whatever Business
        // the parent supplied, so the card renders from that or stays empty.
        if(Page != PageType.BusinessAdd && !string.IsNullOrEmpty(BusinessId))
        {
            var business = await DataHandler.GetBusinessById(BusinessId);
            if(business != null)
            {
                Business = business;
            }
        }
    }
    private async Task UploadImg(InputFileChangeEventArgs e)
    {
        if(Business == null)
        {
            return;
        }
        IsProcessingImg = true;
        await DataHandler.UploadPrimaryImageGeneric(Business, e.File, ImageUrls.ImageType.image480, ImageErrorOccurred, HttpErrorOccurred);
        IsProcessingImg = false;
        StateHasChanged();
        await ChangeCallback.InvokeAsync();
    }
    private void EditBusiness()
    {
        if(Business != null)
        {
            Navigation.NavigateTo($"businessedit/{Business.Id}");
        }
    }
    private void ChangeLanguage(Language language)
    {
        Language = language;
        LanguageChanged?.Invoke(Language);
        StateHasChanged();
    }
    private void RemoveBusinessFromOuting(MouseEventArgs e)
    {
        if(Business != null)
        {
            RemoveFromOuting?.Invoke(Business.Id);
        }
    }
}
