/*
 * Shows the message threads attached to a moderated entity and lets users add to them through a
 * popup. Each thread lists its messages with a localized sender label and local time, and has a
 * reply button. Users who pass the Admin policy also get a button to start a new thread. Either
 * button sets ActiveThread, which alone opens the popup, and Reply decides whether the title is a
 * fixed heading or an editable input. Confirm appends a message to the active thread, adds the
 * thread to the entity when it is new, closes the popup and tells the parent through
 * CheckForChanges; Cancel just closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeVan.Client.Handlers;
using SolbeVan.Client.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Culture_Models.Models;

namespace SolbeVan.Client.Shared;

public class ModeratedMessages : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders until the entity and its message list exist; OnParametersSet creates the
        // list so an entity without messages still shows the panel.
        if (Entity is {Messages: not null})
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "verticalGroup mediumGap");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "horizontalGroupSpaceBetween");
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "pageHeading");
            builder.AddContent(6, GeneralLocalization.Messages);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\n            ");
            // AuthorizeView renders the Authorized fragment only for users who meet the Admin
            // policy, so others see no new-thread button, though every user gets the reply buttons
            // below.
            builder.OpenComponent<AuthorizeView>(8);
            builder.AddAttribute(9, "Policy", "Admin");
            builder.AddAttribute(10, "Authorized", (RenderFragment<AuthenticationState>)((context) => authorized => {
                authorized.OpenElement(11, "button");
                authorized.AddAttribute(12, "class", "button regular primary horizontalGroup tinyGap");
                authorized.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewMessageThread));
                authorized.AddMarkupContent(14, "<span class=\"ti ti-message-plus ti-icon-small\"></span>\n                        ");
                authorized.AddContent(15, GeneralLocalization.NewThread);
                authorized.CloseElement();
            }
            ));
            builder.CloseComponent();
            builder.CloseElement();

            // Threads appear in list order, so a thread posted from the popup shows up last.
            foreach (var currentThread in Entity.Messages)
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "verticalGroup smallGap");
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "horizontalGroupSpaceBetween");
                builder.OpenElement(20, "h3");
                builder.AddContent(21, currentThread.Title);
                builder.CloseElement();
                builder.AddMarkupContent(22, "\n                    ");
                builder.OpenElement(23, "button");
                builder.AddAttribute(24, "class", "button regular secondary horizontalGroup tinyGap");
                // A foreach loop variable is fresh on each iteration, so each reply button's
                // lambda holds its own thread.
                builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => ReplyToThread(currentThread))));
                builder.AddMarkupContent(26, "<div class=\"ti-icon-small ti ti-message-reply\"></div>\n                        ");
                builder.AddContent(27, GeneralLocalization.Reply);
                builder.CloseElement();
                builder.CloseElement();
                if (currentThread.Messages != null)
                {
                    foreach (var entityMessage in currentThread.Messages)
                    {
                        builder.OpenElement(28, "div");
                        builder.OpenElement(29, "div");
                        builder.AddAttribute(30, "class", "horizontalGroupSpaceBetween");
                        builder.OpenElement(31, "span");
                        builder.AddAttribute(32, "class", "caption");
                        // The localizer key is the enum member name, such as Admin or Creator.
                        builder.AddContent(33, (string)Loc[entityMessage.Source.ToString()]);
                        builder.CloseElement();
                        builder.AddMarkupContent(34, "\n                                ");
                        builder.OpenElement(35, "span");
                        builder.AddAttribute(36, "class", "caption2-bold");
                        // The "G" format uses the current culture; the timestamp is stored in UTC
                        // and shown converted to local time.
                        builder.AddContent(37, entityMessage.Timestamp.ToLocalTime().ToString("G"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(38, "\n                            ");
                        builder.OpenElement(39, "p");
                        builder.AddContent(40, entityMessage.Message);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            // The popup sits inside the outer check, so it can only open while the entity and its
            // message list exist.
            if (ActiveThread != null)
            {
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "overlay");
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "cardPopup smallPadding");
                builder.AddAttribute(45, "style", "max-width: 400px");
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "verticalGroup smallGap grow");
                // A reply keeps the existing title fixed; only a new thread, which is not yet in
                // Entity.Messages, gets an editable title.
                if (Reply)
                {
                    builder.OpenElement(48, "h1");
                    builder.AddContent(49, ActiveThread.Title);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(50, "input");
                    builder.AddAttribute(51, "type", "text");
                    builder.AddAttribute(52, "class", "inputTitleName");
                    builder.AddAttribute(53, "value", BindConverter.FormatValue(ActiveThread.Title));
                    // The binder writes straight into ActiveThread.Title; a new thread's object is
                    // dropped on cancel, and its typed title goes with it.
                    builder.AddAttribute(54, "onchange", EventCallback.Factory.CreateBinder(this, value => ActiveThread.Title = value, ActiveThread.Title));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                }

                builder.OpenElement(55, "input");
                builder.AddAttribute(56, "type", "text");
                builder.AddAttribute(57, "class", "descInput");
                builder.AddAttribute(58, "value", BindConverter.FormatValue(MessageContent));
                // MessageContent is one field shared by every popup and is cleared only after
                // posting, so text typed before a cancel reappears in the next popup.
                builder.AddAttribute(59, "onchange", EventCallback.Factory.CreateBinder(this, value => MessageContent = value, MessageContent));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(60, "\n                    ");
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "horizontalGroupSpaceEvenly smallGap");
                builder.OpenElement(63, "button");
                builder.AddAttribute(64, "class", "button regular danger secondary");
                builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelMessage));
                builder.AddContent(66, GeneralLocalization.Cancel);
                builder.CloseElement();
                builder.AddMarkupContent(67, "\n                        ");
                builder.OpenElement(68, "button");
                builder.AddAttribute(69, "class", "button regular primary");
                builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PostMessage));
                builder.AddContent(71, GeneralLocalization.Confirm);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
    }

    [Parameter]
    public ModeratedEntity? Entity { get; set; } 

    [Inject]
    private IStringLocalizer<GeneralLocalization> Loc { get; set; } = default!;

    [Inject]
    private System.Net.Http.HttpClient Http { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private DataBaseHandler DataHandler { get; set; } = default!;

    private string MessageContent { get; set; } = string.Empty;

    /// <summary>
    /// Non-null means the popup is open; it points either at a new thread or at a thread already in
    /// Entity.Messages.
    /// </summary>
    private ModeratedEntity.ModerationThread? ActiveThread { get; set; } = null;

    /// <summary>
    /// True when ActiveThread came from ReplyToThread, false when NewMessageThread created it.
    /// </summary>
    private bool Reply { get; set; }

    [Parameter] public EventCallback CheckForChanges { get; set; }

    /// <summary>
    /// Runs each time the parameters are set, so an Entity passed in later also gets its list;
    /// PostMessage repeats the null guard all the same.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Entity == null) return;
        Entity.Messages ??= new List<ModeratedEntity.ModerationThread>();
    }

    /// <summary>
    /// The new thread stays outside Entity.Messages until PostMessage adds it, so cancelling leaves
    /// the entity untouched.
    /// </summary>
    private void NewMessageThread()
    {
        if (Entity == null) return;
        Reply = false;
        ActiveThread = new ModeratedEntity.ModerationThread();
    }

    /// <summary>
    /// The existing thread object is edited in place, so the message added on confirm shows under
    /// it at once.
    /// </summary>
    private void ReplyToThread(ModeratedEntity.ModerationThread messageThread)
    {
        ActiveThread = messageThread;
        Reply = true;
    }

    private void CancelMessage()
    {
        ActiveThread = null;
        StateHasChanged();
    }

    private void PostMessage()
    {
        if (ActiveThread == null || Entity == null) return;
        Entity.Messages ??= new List<ModeratedEntity.ModerationThread>();
        // Source is set by DataHandler.IsAdmin at posting time: an admin's message is tagged Admin
        // and anyone else's Creator. The timestamp is UTC, and the list converts it to local time
        // for display.
        var message = new ModeratedEntity.ModerationMessage()
        {
            Message = MessageContent,
            Timestamp = DateTime.UtcNow,
            Source = DataHandler.IsAdmin ? ModeratedEntity.MessageSource.Admin : ModeratedEntity.MessageSource.Creator
        };
        ActiveThread.Messages ??= new List<ModeratedEntity.ModerationMessage>();
        ActiveThread.Messages.Add(message);
        // A reply's thread is already in the list, so in practice this adds only a thread made by
        // NewMessageThread.
        if (!Entity.Messages.Contains(ActiveThread))
        {
            Entity.Messages.Add(ActiveThread);
        }

        ActiveThread = null;
        MessageContent = string.Empty;
        StateHasChanged();
        // The parent is notified only after the popup state has been cleared and a re-render
        // queued.
        CheckForChanges.InvokeAsync();
    }
}
