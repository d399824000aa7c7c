using System.Net;
using Culture_Models.Models;

namespace SolbeVan.Client.Handlers;

/// <summary>
/// The client's own enums and the results DataBaseHandler hands back to the pages. Pages import it
/// with <c>using static</c>.
/// </summary>
public static class SharedConstants
{
    /// <summary>
    /// Order of a list. Unknown is the handler's default and sorts nothing.
    /// </summary>
    public enum SortMode
    {
        Unknown,
        Recent,
        Alphabetical,
        Popular,
        Garbage,
        Template
    }

    /// <summary>
    /// The page a shared card is shown on; each card picks its layout from it.
    /// </summary>
    public enum PageType
    {
        Experiences,
        ExperienceView,
        ExperienceAdd,
        ExperienceEdit,
        Sounds,
        SoundView,
        SoundAdd,
        SoundEdit,
        Outings,
        OutingView,
        OutingAdd,
        OutingEdit,
        Businesses,
        BusinessView,
        BusinessAdd,
        BusinessEdit,
        Anchors,
        AnchorView,
        AnchorEdit,
        AchievementAdmin,
        AchievementView,
        AchievementEdit,
        Contents,
        ContentView,
        ContentCreate,
        ContentEdit,
        Gatherings,
        GatheringView,
        GatheringCreate,
        GatheringEdit,
        CityView,
        CityEdit,
        LocationView,
        LocationEdit
    }

    public enum ButtonType
    {
        Primary,
        Secondary,
        Danger
    }

    public enum ButtonSize
    {
        Normal,
        Large,
        XLarge
    }

    /// <summary>
    /// How EnumSelection shows its choices.
    /// </summary>
    public enum DisplayType
    {
        Dropdown,
        HorizontalTabs,
        DropdownDesktopTabsMobile
    }

    public enum ProgressionTrackerSize
    {
        Tiny,
        Small,
        Normal,
        Large
    }

    /// <summary>
    /// The anchor filter on the anchors list. All means no filter; the others map onto the model's
    /// AnchorType.
    /// </summary>
    public enum AnchorType
    {
        All,
        AzureSpatialAnchor,
        GPSOnly,
        EasyAR
    }

    /// <summary>
    /// The step shown on the visitor onboarding content page.
    /// </summary>
    public enum OutingSelectionState
    {
        CurrentContentPreview,
        TypeSelect,
        ExperienceSelect,
        SoundSelect,
        SoundCreate,
        PoiSelect,
        PoiCreate,
        LocationSelect
    }

    /// <summary>
    /// The step of creating a sound during visitor onboarding.
    /// </summary>
    public enum SoundCreationState
    {
        UploadAudio,
        FillDetails
    }

    /// <summary>
    /// The location tabs of the onboarding pages. Selected comes first so that either page starts
    /// on a tab it shows.
    /// </summary>
    public enum Locations
    {
        Selected,
        Suggested,
        All
    }

    /// <summary>
    /// Outcome of a call to the API. StatusCode and Reason are null when the call was not made or
    /// carried nothing to report.
    /// </summary>
    public record SyncRequestResponse
    {
        public SyncRequestResponse(bool result, HttpStatusCode? statusCode = null, string? reason = null)
        {
            Result = result;
            StatusCode = statusCode;
            Reason = reason;
        }

        /// <summary>
        /// The same, under the argument names one page uses.
        /// </summary>
        public SyncRequestResponse(bool isSuccess, HttpStatusCode httpStatus, string? displayString)
            : this(isSuccess, (HttpStatusCode?)httpStatus, displayString)
        {
        }

        public bool Result { get; set; }

        public HttpStatusCode? StatusCode { get; set; }

        public string? Reason { get; set; }

        public bool IsSuccess() => Result;
    }

    /// <summary>
    /// Result of an image upload; Url is the stored image's address.
    /// </summary>
    public record UrlRequestResponse : SyncRequestResponse
    {
        public UrlRequestResponse(string? url, bool result, HttpStatusCode? statusCode, string? reason)
            : base(result, statusCode, reason)
        {
            Url = url;
        }

        public string? Url { get; set; }
    }

    /// <summary>
    /// Result of an audio upload: the stored file's address and its original file name.
    /// </summary>
    public record SoundUrlRequestResponse : SyncRequestResponse
    {
        public SoundUrlRequestResponse(bool result, HttpStatusCode? statusCode = null, string? reason = null)
            : base(result, statusCode, reason)
        {
        }

        public string? Url { get; set; }

        public string? Name { get; set; }
    }

    /// <summary>
    /// Result of putting a copy into the moderation queue, with the wrapper that was sent.
    /// </summary>
    public record ModeratedSyncResponse : SyncRequestResponse
    {
        public ModeratedSyncResponse(ModeratedEntity moderatedEntity, bool result, HttpStatusCode? statusCode,
            string? reason)
            : base(result, statusCode, reason)
        {
            ModeratedEntity = moderatedEntity;
        }

        public ModeratedEntity ModeratedEntity { get; set; }
    }
}
