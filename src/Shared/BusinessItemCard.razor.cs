/*
 * Renders one location item as a small card, either as read-only text or as an editable form,
 * depending on Editable. In the editable form, the name, sub-name and description inputs read and
 * write the item's localized text for the current Language, and the price input writes the item's
 * Price directly. Edits change the shared LocationItem in place, and ChangeCallback tells the
 * parent when focus leaves a field or an image upload ends. Picking a file sends it through
 * DataBaseHandler, and a spinner shows while the upload runs.
 */
#nullable enable

using Culture_Models.Models;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using static SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Client.Shared;

public class BusinessItemCard : ComponentBase
{
	/// <summary>
	/// Added as a valueless attribute to each plain element, so stylesheet rules keyed to it match
	/// only this component's markup; the child components do not receive it.
	/// </summary>
	private const string CssScope = "b-6e5rssuwx4";

	[Parameter]
	public bool Editable { get; set; }

	/// <summary>
	/// When null, the card renders nothing, and the text setters below ignore writes.
	/// </summary>
	[Parameter]
	public LocationItem? Item { get; set; }

	/// <summary>
	/// Selects which localized entry of each text field is shown and edited.
	/// </summary>
	[Parameter]
	public Language Language { get; set; }

	/// <summary>
	/// Passed unchanged to the upload call; the card never invokes this handler or
	/// HttpErrorOccurred itself.
	/// </summary>
	[Parameter]
	public Action<Culture_Models.Models.ImageError>? ImageErrorOccurred { get; set; }

	[Parameter]
	public Action<SyncRequestResponse, Action>? HttpErrorOccurred { get; set; }
	/// <summary>
	/// Invoked when any input loses focus and again after an image upload completes.
	/// </summary>
	[Parameter]
	public EventCallback ChangeCallback { get; set; }

	/// <summary>
	/// Receives the Id of the rendered item when its trash button is clicked.
	/// </summary>
	[Parameter]
	public Action<string>? RemoveItem { get; set; }

	[Inject]
	private IStringLocalizer<GeneralLocalization> Loc { get; set; } = null!;

	[Inject]
	private DataBaseHandler DataHandler { get; set; } = null!;

	[Inject]
	private NavigationManager Navigation { get; set; } = null!;
	/// <summary>
	/// True only while UploadImg awaits the upload; the Processing component uses it to swap the
	/// upload label for a busy state.
	/// </summary>
	private bool IsProcessingImg { get; set; }
	/// <summary>
	/// Reads the current language's entry, or an empty string without an Item; a write without an
	/// Item is silently dropped. Description and SubName below follow the same pattern.
	/// </summary>
	private string Name
	{
		get => Item?.NameLoc.Get(Language) ?? string.Empty;
		set
		{
			if (Item is not null)
			{
				Item.NameLoc.Set(Language, value);
			}
		}
	}

	private string Description
	{
		get => Item?.DescLoc.Get(Language) ?? string.Empty;
		set
		{
			if (Item is not null)
			{
				Item.DescLoc.Set(Language, value);
			}
		}
	}

	private string SubName
	{
		get => Item?.SubNameLoc.Get(Language) ?? string.Empty;
		set
		{
			if (Item is not null)
			{
				Item.SubNameLoc.Set(Language, value);
			}
		}
	}

	/// <summary>
	/// Sequence numbers are constants per call site and must stay unique. The view branch uses 0–28
	/// and the edit branch uses 29–95, so the renderer can diff the two layouts apart.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// A local copy, so the click and binder lambdas keep pointing at the item this render
		// used.
		LocationItem? item = Item;
		if (item is null)
		{
			return;
		}

		if (!Editable)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "smallHorizontalCardViewLayout");
			builder.AddAttribute(2, CssScope);
			builder.OpenComponent<ImageDisplayDiv>(3);
			builder.AddAttribute(4, "ImageUrl", item.ImageUrl);
			builder.AddAttribute(5, "Type", Culture_Models.Models.ImageUrls.ImageType.Location);
			builder.AddAttribute(6, "Class", "soundCardSmall");
			builder.CloseComponent();
			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "smallHorizontalViewCardDetails tinyGap");
			builder.AddAttribute(9, CssScope);
			builder.OpenElement(10, "div");
			builder.AddAttribute(11, "class", "cardViewTitle");
			builder.AddAttribute(12, CssScope);
			builder.OpenElement(13, "h3");
			builder.AddAttribute(14, "class", "body2");
			builder.AddAttribute(15, CssScope);
			builder.AddContent(16, Name);
			builder.CloseElement();
			builder.CloseElement();
			builder.OpenElement(17, "span");
			builder.AddAttribute(18, "class", "caption2");
			builder.AddAttribute(19, CssScope);
			builder.AddContent(20, item.Price);
			builder.CloseElement();
			// The sub-name line is omitted when empty, but the name, price and description
			// elements render even when blank.
			if (!string.IsNullOrEmpty(SubName))
			{
				builder.OpenElement(21, "span");
				builder.AddAttribute(22, "class", "caption2");
				builder.AddAttribute(23, CssScope);
				builder.AddContent(24, SubName);
				builder.CloseElement();
			}
			builder.OpenElement(25, "p");
			builder.AddAttribute(26, "class", "caption");
			builder.AddAttribute(27, CssScope);
			builder.AddContent(28, Description);
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			return;
		}

		// For Id "42", this gives "image480Upload42". That value serves as the file input's id and
		// the label's for attribute, so clicking the label opens the picker. Distinct Ids keep
		// several cards on one page from sharing an input.
		string uploadId = "image480Upload" + item.Id;

		builder.OpenElement(29, "div");
		builder.AddAttribute(30, "class", "smallHorizontalCardViewLayout");
		builder.AddAttribute(31, CssScope);
		builder.OpenComponent<ImageDisplayDiv>(32);
		builder.AddAttribute(33, "ImageUrl", item.ImageUrl);
		builder.AddAttribute(34, "Type", Culture_Models.Models.ImageUrls.ImageType.Location);
		builder.AddAttribute(35, "Class", "soundCardSmall mapContentList");
		// Overlays a trash button in the top-left corner and an upload control in the centre of
		// the image.
		builder.AddAttribute(36, "ChildContent", (RenderFragment)(content =>
		{
			content.OpenElement(37, "div");
			content.AddAttribute(38, "class", "placeTopLeft");
			content.AddAttribute(39, CssScope);
			content.OpenElement(40, "div");
			content.AddAttribute(41, "class", "ti-button-small ti ti-trash text-invert");
			content.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveItem?.Invoke(item.Id)));
			content.AddAttribute(43, CssScope);
			content.CloseElement();
			content.CloseElement();
			content.OpenElement(44, "div");
			content.AddAttribute(45, "class", "placeCenter");
			content.AddAttribute(46, CssScope);
			// Kept hidden; the label below is the visible trigger.
			content.OpenComponent<InputFile>(47);
			content.AddAttribute(48, "class", "");
			content.AddAttribute(49, "accept", "image/png,image/jpeg");
			content.AddAttribute(50, "name", uploadId);
			content.AddAttribute(51, "id", uploadId);
			content.AddAttribute(52, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, UploadImg));
			content.AddAttribute(53, "hidden", true);
			content.CloseComponent();
			content.OpenComponent<Processing>(54);
			content.AddAttribute(55, "IsProcessing", IsProcessingImg);
			content.AddAttribute(56, "ChildContent", (RenderFragment)(label =>
			{
				label.OpenElement(57, "label");
				label.AddAttribute(58, "class", "button regular primary");
				label.AddAttribute(59, "for", uploadId);
				label.AddAttribute(60, CssScope);
				label.AddContent(61, GeneralLocalization.UploadImage);
				label.CloseElement();
			}));
			content.CloseComponent();
			content.CloseElement();
		}));
		builder.CloseComponent();
		builder.OpenElement(62, "div");
		builder.AddAttribute(63, "class", "smallHorizontalViewCardDetails");
		builder.AddAttribute(64, CssScope);
		builder.OpenElement(65, "div");
		builder.AddAttribute(66, "class", "smallCardViewTitle");
		builder.AddAttribute(67, CssScope);

		// Each field pairs a binder on change, which writes through the localized setter, with
		// ChangeCallback on blur. Browsers fire change before blur, so the new value is already
		// stored when the parent is notified.
		builder.OpenElement(68, "input");
		builder.AddAttribute(69, "class", "inputSmallTitleName");
		builder.AddAttribute(70, "placeholder", GeneralLocalization.Name);
		builder.AddAttribute(71, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, ChangeCallback));
		builder.AddAttribute(72, "value", BindConverter.FormatValue(Name));
		builder.AddAttribute(73, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Name = value, Name));
		builder.SetUpdatesAttributeName("value");
		builder.AddAttribute(74, CssScope);
		builder.CloseElement();

		builder.OpenElement(75, "input");
		builder.AddAttribute(76, "class", "inputSmallTitleName");
		builder.AddAttribute(77, "placeholder", GeneralLocalization.SubName);
		builder.AddAttribute(78, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, ChangeCallback));
		builder.AddAttribute(79, "value", BindConverter.FormatValue(SubName));
		builder.AddAttribute(80, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => SubName = value, SubName));
		builder.SetUpdatesAttributeName("value");
		builder.AddAttribute(81, CssScope);
		builder.CloseElement();

		builder.OpenElement(82, "input");
		builder.AddAttribute(83, "class", "inputSmallTitleName");
		builder.AddAttribute(84, "placeholder", GeneralLocalization.Price);
		builder.AddAttribute(85, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, ChangeCallback));
		builder.AddAttribute(86, "value", BindConverter.FormatValue(item.Price));
		// Price is bound as plain text straight onto the item, with no per-language storage.
		builder.AddAttribute(87, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => item.Price = value, item.Price));
		builder.SetUpdatesAttributeName("value");
		builder.AddAttribute(88, CssScope);
		builder.CloseElement();

		builder.CloseElement();

		// Placed after the title block closes, so the description sits below the three inputs
		// rather than beside them.
		builder.OpenElement(89, "textarea");
		builder.AddAttribute(90, "class", "smallDescInput");
		builder.AddAttribute(91, "placeholder", GeneralLocalization.Description);
		builder.AddAttribute(92, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, ChangeCallback));
		builder.AddAttribute(93, "value", BindConverter.FormatValue(Description));
		builder.AddAttribute(94, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Description = value, Description));
		builder.SetUpdatesAttributeName("value");
		builder.AddAttribute(95, CssScope);
		builder.CloseElement();

		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Does nothing if the Item became null. Otherwise, it hands the item, the chosen file and the
	/// error handlers to the data handler.
	/// </summary>
	private async Task UploadImg(InputFileChangeEventArgs e)
	{
		if (Item is null)
		{
			return;
		}

		// Because this handler is an EventCallback on this component, a render happens when the
		// await first yields, which shows the busy state during the upload.
		IsProcessingImg = true;
		await DataHandler.UploadImageGeneric<LocationItem>(Item, e.File, Culture_Models.Models.ImageUrls.ImageType.Location, ImageErrorOccurred, HttpErrorOccurred);
		IsProcessingImg = false;
		// Re-renders to clear the busy state before the parent is told that the item changed.
		StateHasChanged();
		await ChangeCallback.InvokeAsync();
	}
}
