/*
 * Keeps a client-side cache of content entities (cities, sounds, experiences, teams, users and
 * other types) and moves them to and from a REST API through one HttpClient. Reads go through
 * Load, which fetches a type's full list once and then serves it from memory until CacheStatus
 * marks that type stale. Saves go through SyncCosmosEntity, which checks the server copy's
 * modification date, sends a POST or PUT, and on success writes the entity into the matching All
 * list. Deletes go through DeleteCosmosEntity, which also strips the deleted id from cached
 * entities that refer to it. Assigning User, ActiveTeam or Authorized invokes StateHasChanged, and
 * each All list has a Selected counterpart that Sort methods rebuild and Search or Filter methods
 * narrow.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Serialization;
using Culture_Models.Interfaces;
using Culture_Models.Models;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Models;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using ImageType = Culture_Models.Models.ImageUrls.ImageType;
using AnchorType = Culture_Models.Models.AnchorType;
using static SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Client.Handlers;

public class DataBaseHandler
{
    /// <summary>
    /// Source of the signed-in principal; it is read only in GetClaimsPrincipalData.
    /// </summary>
    private readonly AuthenticationStateProvider _authenticationStateProvider;
    /// <summary>
    /// Carries every server call in this class; relative routes such as api/City/all resolve
    /// against its BaseAddress.
    /// </summary>
    private readonly HttpClient _http;
    /// <summary>
    /// Used only to read the browser culture in GetPrefferedLanguage.
    /// </summary>
    private readonly IJSRuntime _runtime;

    /// <summary>
    /// Backing field for User; write through the property so that StateHasChanged fires.
    /// </summary>
    private UserClaims? _user;

    /// <summary>
    /// Backing field for ActiveTeam; the property setter also keeps UserHasTeam in step, so assign
    /// through it.
    /// </summary>
    private TeamData? _activeTeam;

    /// <summary>
    /// Backing field for Authorized, which is written at the end of GetClaimsPrincipalData.
    /// </summary>
    private bool _authorized;

    /// <summary>
    /// Stores the three services and does no I/O; no user, team or list exists until
    /// GetClaimsPrincipalData or Load is called.
    /// </summary>
    public DataBaseHandler(AuthenticationStateProvider authenticationStateProvider,
        HttpClient http,
        IJSRuntime runtime)
    {
        _authenticationStateProvider = authenticationStateProvider;
        _http = http;
        _runtime = runtime;
    }

    /// <summary>
    ///     Returns true if a team is selected
    /// </summary>
    public bool? UserHasTeam { get; set; }

    #region UserData

    /// <summary>
    /// Evaluates to 0 when ActiveTeam is null, so callers cannot tell that case from a team whose
    /// GrafanaId is 0.
    /// </summary>
    public int GrafanaTeamId => ActiveTeam?.GrafanaId ?? 0;

    public GrafanaGetUserResponse GrafanaUser { get; set; } = new();

    /// <summary>
    /// Each Selected list is a view over its All list: Sort methods rebuild it from All, Search and
    /// Filter methods narrow it further, and none of them change the All list.
    /// </summary>
    public List<City> SelectedCities { get; private set; } = new();

    /// <summary>
    /// All lists are the cache that the Load methods fill and that SyncCosmosEntity and
    /// DeleteCosmosEntity patch. A Load replaces the whole list object, so a reference kept to an
    /// old list stops seeing later changes.
    /// </summary>
    public List<City> AllCities { get; private set; } = new();

    public List<Location> SelectedLocations { get; private set; } = new();

    public List<Location> AllLocations { get; private set; } = new();

    public List<Gathering> SelectedGatherings { get; private set; } = new();

    public List<Gathering> AllGatherings { get; private set; } = new();

    public List<Outing> SelectedOutings { get; private set; } = new();

    public List<Outing> AllOutings { get; private set; } = new();

    public List<Sound> SelectedSounds { get; private set; } = new();

    public List<Sound> AllSounds { get; private set; } = new();

    public List<Anchor> AllAnchors { get; private set; } = new();

    public List<Anchor> SelectedAnchors { get; private set; } = new();

    public List<Achievement> AllAchievements { get; private set; } = new();

    public List<Achievement> SelectedAchievements { get; private set; } = new();

    public List<Experience> SelectedExperiences { get; private set; } = new();

    public List<Experience> AllExperiences { get; private set; } = new();

    public List<BusinessLocation> SelectedBusinesses { get; private set; } = new();

    public List<BusinessLocation> AllBusinesses { get; private set; } = new();

    public List<AdditionalContent> AllAdditionalContent { get; private set; } = new();

    public List<AdditionalContent> SelectedAdditionalContent { get; private set; } = new();

    public List<WalkingTour> AllWalkingTours { get; private set; } = new();

    public List<WalkingTour> SelectedWalkingTours { get; private set; } = new();

    /// <summary>
    /// Also refreshed by LoadTeams and GetTeamFromServerById, and both re-point ActiveTeam at the
    /// fresh instance when the ids match.
    /// </summary>
    public List<TeamData> AllTeams { get; private set; } = new();

    /// <summary>
    /// Holds wrapper records whose Entity property carries the proposed content;
    /// FilterModeratedContent reads through them.
    /// </summary>
    public List<ModeratedEntity> AllModeratedEntities { get; private set; } = new();

    public List<UserClaims> AllUsers { get; private set; } = new();

    /// <summary>
    /// Filled from api/UserData/get rather than from an /all route.
    /// </summary>
    public List<UserData> AllUserData { get; private set; } = new();

    #endregion

    /// <summary>
    /// Assigning User invokes StateHasChanged. Changes to the object's own properties, such as Team
    /// in SetActiveTeam, do not.
    /// </summary>
    public UserClaims? User
    {
        get => _user;
        private set
        {
            _user = value;
            StateHasChanged?.Invoke();
        }
    }

    /// <summary>
    /// Assigning also sets UserHasTeam, so UserHasTeam stays null until the first assignment and
    /// afterwards mirrors whether a team is present.
    /// </summary>
    public TeamData? ActiveTeam
    {
        get => _activeTeam;
        private set
        {
            _activeTeam = value;
            UserHasTeam = _activeTeam != null;
            StateHasChanged?.Invoke();
        }
    }

    /// <summary>
    /// The role comparison is exact and case-sensitive, so "admin" does not count. With no User
    /// both properties are false.
    /// </summary>
    public bool IsAdmin => User?.Role == "Admin" || User?.Role == "SuperUser";

    public bool IsSuperAdmin => User?.Role == "SuperUser";

    /// <summary>
    /// Shared by every JSON request and response here: names are camelCase, null properties are
    /// left out when writing, and enums travel as camelCase strings, so an enum member Portrait is
    /// sent as "portrait". Routes that embed an enum, as in UploadImage, use ToString() instead and
    /// keep the declared casing.
    /// </summary>
    private readonly JsonSerializerOptions _options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) }
    };

    /// <summary>
    /// Sends the current User back as an update through PUT api/UserClaims/update. It calls
    /// UpdateEntityOnServer directly, so there is no modification-date check and AllUsers is not
    /// touched. With no signed-in user it returns new SyncRequestResponse(false) and makes no HTTP
    /// call.
    /// </summary>
    public async Task<SyncRequestResponse> SyncUsersData()
    {
        if (User == null)
        {
            return new SyncRequestResponse(false);
        }

        var response = await UpdateEntityOnServer(User, false);

        return new SyncRequestResponse(result: response.IsSuccessStatusCode,
            statusCode: response.StatusCode,
            reason: await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Saves an entity and keeps the cache in step. For an update of an ICosmosDate entity it first
    /// fetches the server copy and refuses with 409 if that copy is newer. Otherwise it stamps
    /// LastModifiedDate, posts a new item or puts an update, and on a 2xx writes the entity into
    /// its All list. Exceptions from the server fetch or the send propagate to the caller, and the
    /// returned Reason is the response body.
    /// </summary>
    public async Task<SyncRequestResponse> SyncCosmosEntity(ICosmosEntity entity, bool newItem = false)
    {
        if (!newItem)
        {
            if (entity is ICosmosDate date)
            {
                var lastModified = date.LastModifiedDate;

                // Each listed type fetches its server copy by id, and an ICosmosDate entity of any
                // other type throws here before anything is sent. A non-2xx GET throws out of this
                // method, and a null result skips the conflict check below.
                ICosmosDate? serverEntity = entity switch
                {
                    Achievement x => await GetAchievementFromServerById(x.Id),
                    AdditionalContent x => await GetAdditionalContentFromServerById(x.Id),
                    Anchor x => await GetAnchorFromServerById(x.Id),
                    BusinessLocation x => await GetBusinessFromServerById(x.Id),
                    City x => await GetCityFromServerById(x.Id),
                    Experience x => await GetExperienceFromServerById(x.Id),
                    Sound x => await GetSoundFromServerById(x.Id),
                    Gathering x => await GetGatheringFromServerById(x.Id),
                    Location x => await GetLocationFromServerById(x.Id),
                    ModeratedEntity x => await GetModeratedEntityFromServerById(x.Id),
                    Outing x => await GetOutingFromServerById(x.Id),
                    WalkingTour x => await GetWalkingTourFromServerById(x.Id),
                    _ => throw new ArgumentOutOfRangeException(nameof(date))
                };

                // There is a conflict only when the server's date is present and strictly later.
                // Example: local 12:00 and server 12:05 give 409, while server 12:00, a null
                // server date, or a local date later than the server's lets the update go on.
                if (serverEntity is { LastModifiedDate: not null }
                    && serverEntity.LastModifiedDate > lastModified)
                {
                    // Marks this type's cache stale, so the next Load of it refetches the whole
                    // list. The stale entry in the current list and the caller's object are left
                    // as they are, so a retry with the same object conflicts again.
                    switch (entity)
                    {
                        case Achievement:
                            CacheStatus.Set<Achievement>(false);
                            break;
                        case AdditionalContent:
                            CacheStatus.Set<AdditionalContent>(false);
                            break;
                        case Anchor:
                            CacheStatus.Set<Anchor>(false);
                            break;
                        case BusinessLocation:
                            CacheStatus.Set<BusinessLocation>(false);
                            break;
                        case Experience:
                            CacheStatus.Set<Experience>(false);
                            break;
                        case Sound:
                            CacheStatus.Set<Sound>(false);
                            break;
                        case City:
                            CacheStatus.Set<City>(false);
                            break;
                        case Gathering:
                            CacheStatus.Set<Gathering>(false);
                            break;
                        case Location:
                            CacheStatus.Set<Location>(false);
                            break;
                        case ModeratedEntity:
                            CacheStatus.Set<ModeratedEntity>(false);
                            break;
                        case Outing:
                            CacheStatus.Set<Outing>(false);
                            break;
                        case WalkingTour:
                            CacheStatus.Set<WalkingTour>(false);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(date));
                    }

                    // Built with result false and then overwritten, so StatusCode and Reason come
                    // from here and not from any server response.
                    return new SyncRequestResponse(false)
                    {
                        Result = false,
                        Reason = "Mismatch of data between server and local version",
                        StatusCode = HttpStatusCode.Conflict
                    };
                }
            }

            // Only updates are stamped, and the stamp is applied before sending, so the object
            // keeps the new UTC time even if the PUT then fails. New items go out with whatever
            // LastModifiedDate they already hold.
            if (entity is ICosmosDate created)
            {
                created.LastModifiedDate = DateTime.UtcNow;
            }
        }

        HttpResponseMessage result = await UpdateEntityOnServer(entity, newItem);

        // The cache is touched only on a 2xx. Every type that UpdateEntityOnServer routes has a
        // case below, and each case puts the object itself, not a copy, into its All list.
        if (result.IsSuccessStatusCode)
        {
            switch (entity)
            {
                case Experience x:
                    AddOrUpdateCachedCopy(AllExperiences, x);

                    break;
                case Outing x:
                    AddOrUpdateCachedCopy(AllOutings, x);

                    break;
                case Sound x:
                    AddOrUpdateCachedCopy(AllSounds, x);

                    break;
                case City x:
                    AddOrUpdateCachedCopy(AllCities, x);

                    break;
                case WalkingTour x:
                    AddOrUpdateCachedCopy(AllWalkingTours, x);

                    break;
                case AdditionalContent x:
                    AddOrUpdateCachedCopy(AllAdditionalContent, x);

                    break;
                case Gathering x:
                    AddOrUpdateCachedCopy(AllGatherings, x);

                    break;
                case Location x:
                    AddOrUpdateCachedCopy(AllLocations, x);

                    break;
                case Anchor x:
                    AddOrUpdateCachedCopy(AllAnchors, x);

                    break;
                case ModeratedEntity x:
                    AddOrUpdateCachedCopy(AllModeratedEntities, x);

                    break;
                case Achievement x:
                    AddOrUpdateCachedCopy(AllAchievements, x);

                    break;
                case BusinessLocation x:
                    AddOrUpdateCachedCopy(AllBusinesses, x);

                    break;
                case UserClaims x:
                    AddOrUpdateCachedCopy(AllUsers, x);

                    break;
                case UserData x:
                    AddOrUpdateCachedCopy(AllUserData, x);

                    break;
                case TeamData x:
                    AddOrUpdateCachedCopy(AllTeams, x);

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(entity));
            }
        }

        return new SyncRequestResponse(result: result.IsSuccessStatusCode,
            statusCode: result.StatusCode,
            reason: await result.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Maps each type to its route: POST api/{Type}/add for a new item, otherwise PUT
    /// api/{Type}/update, with the body serialized through _options. Any other type throws before a
    /// request is made. A non-2xx status is returned rather than thrown.
    /// </summary>
    private async Task<HttpResponseMessage> UpdateEntityOnServer(ICosmosEntity entity, bool newItem)
    {
        HttpResponseMessage result;

        switch (entity)
        {
            case Experience x:
                result = newItem
                    ? await _http.PostAsJsonAsync("api/Experience/add", x, _options)
                    : await _http.PutAsJsonAsync("api/Experience/update", x, _options);

                break;

            case BusinessLocation x:
                result = newItem
                    ? await _http.PostAsJsonAsync("api/BusinessLocation/add", x, _options)
                    : await _http.PutAsJsonAsync("api/BusinessLocation/update", x, _options);

                break;

            case Sound x:
                result = newItem
                    ? await _http.PostAsJsonAsync("api/Sound/add", x, _options)
                    : await _http.PutAsJsonAsync("api/Sound/update", x, _options);

                break;

            case Outing x:
                result = newItem
                    ? await _http.PostAsJsonAsync("api/Outing/add", x, _options)
                    : await _http.PutAsJsonAsync("api/Outing/update", x, _options);

                break;

            case City x:
                result = newItem
                    ? await _http.PostAsJsonAsync("api/City/add", x, _options)
                    : await _http.PutAsJsonAsync("api/City/update", x, _options);

                break;

            case WalkingTour x:
                result = newItem
                    ? await _http.PostAsJsonAsync("api/WalkingTour/add", x, _options)
                    : await _http.PutAsJsonAsync("api/WalkingTour/update/", x, _options);

                break;

            case AdditionalContent x:
                result = newItem
                    ? await _http.PostAsJsonAsync("api/AdditionalContent/add", x, _options)
                    : await _http.PutAsJsonAsync("api/AdditionalContent/update", x, _options);

                break;

            case Gathering x:
                result = newItem
                    ? await _http.PostAsJsonAsync("api/Gathering/add", x, _options)
                    : await _http.PutAsJsonAsync("api/Gathering/update", x, _options);

                break;

            case Location x:
                result = newItem
                    ? await _http.PostAsJsonAsync("api/Location/add", x, _options)
                    : await _http.PutAsJsonAsync("api/Location/update", x, _options);

                break;

            case Anchor x:
                result = newItem
                    ? await _http.PostAsJsonAsync("api/Anchor/add", x, _options)
                    : await _http.PutAsJsonAsync("api/Anchor/update", x, _options);

                break;

            case ModeratedEntity x:
                if (newItem)
                {
                    result = await _http.PostAsJsonAsync("api/ModeratedEntity/add", x, _options);
                }
                else
                {
                    result = await _http.PutAsJsonAsync("api/ModeratedEntity/update", x, _options);
                }

                break;

            case Achievement x:
                result = newItem
                    ? await _http.PostAsJsonAsync("api/Achievement/add", x, _options)
                    : await _http.PutAsJsonAsync("api/Achievement/update", x, _options);

                break;

            case UserClaims x:
                result = newItem
                    ? await _http.PostAsJsonAsync("api/UserClaims/add", x, _options)
                    : await _http.PutAsJsonAsync("api/UserClaims/update", x, _options);

                break;

            case UserData x:
                result = newItem
                    ? await _http.PostAsJsonAsync("api/UserData/add", x, _options)
                    : await _http.PutAsJsonAsync("api/UserData/update", x, _options);

                break;

            case TeamData x:
                result = newItem
                    ? await _http.PostAsJsonAsync("api/TeamData/add", x, _options)
                    : await _http.PutAsJsonAsync("api/TeamData/update", x, _options);

                break;

            default:
                throw new ArgumentOutOfRangeException(nameof(entity));
        }

        return result;
    }

    /// <summary>
    /// Writes entity into allEntities by Id: the first entry with the same Id is replaced, or the
    /// entity is appended when none matches. Duplicate ids already in the list stay, since only the
    /// first is replaced. For a TeamData whose Id equals the active team's, ActiveTeam is
    /// re-pointed at the new instance, which fires StateHasChanged.
    /// </summary>
    private void AddOrUpdateCachedCopy<T>(List<T> allEntities, T entity) where T : ICosmosEntity
    {
        if (entity is TeamData team)
        {
            if (ActiveTeam?.Id == team.Id)
            {
                ActiveTeam = team;
            }
        }

        // FindIndex finds the same first match that Any found, so the index is never -1 in this
        // branch.
        if (allEntities.Any(e => e.Id == entity.Id))
        {
            var index = allEntities.FindIndex(e => e.Id == entity.Id);
            allEntities[index] = entity;
        }
        else
        {
            allEntities.Add(entity);
        }
    }

    /// <summary>
    /// Soft-deletes an entity when it can. An IGarbage entity not yet binned gets IsGarbage set and
    /// IsActive and IsDevelopment cleared where present. It is then saved as an update, including
    /// the modification-date check. Anything else is deleted on the server outright through
    /// DeleteCosmosEntity.
    /// </summary>
    public async Task<SyncRequestResponse> GarbageCosmosEntity(ICosmosEntity entity)
    {
        // Reads as (not IGarbage) or (IGarbage with IsGarbage true), because not binds tighter
        // than or. An entity without IGarbage is deleted, an IGarbage entity with IsGarbage true
        // is deleted for good, and one with IsGarbage false is binned below.
        if (entity is not IGarbage or IGarbage { IsGarbage: true })
        {
            return await DeleteCosmosEntity(entity);
        }

        ((IGarbage)entity).IsGarbage = true;
        // The flags are changed on the caller's object before the sync, so they stay changed
        // locally even when the sync returns 409 or fails.
        if (entity is IActive activeEntity)
        {
            activeEntity.IsActive = false;
        }

        if (entity is IDevelopment developmentEntity)
        {
            developmentEntity.IsDevelopment = false;
        }

        return await SyncCosmosEntity(entity, false);
    }

    /// <summary>
    /// Deletes on the server by id and, only on a 2xx, removes the entity from its All list and
    /// cleans up references held by other cached entities. Each clean-up saves the changed entities
    /// through SyncCosmosEntity and discards their results, so the returned response reflects only
    /// the DELETE.
    /// </summary>
    public async Task<SyncRequestResponse> DeleteCosmosEntity(ICosmosEntity entity)
    {
        var result = await DeleteEntityOnServer(entity);

        if (result.IsSuccessStatusCode)
        {
            // There is no default case, so a deleted type without a case here leaves the cache
            // untouched instead of throwing.
            switch (entity)
            {
                case Achievement x:
                    Remove(AllAchievements, x);

                    break;
                case Experience x:
                    Remove(AllExperiences, x);
                    await RemoveExperienceFromCities(x.Id);

                    break;
                case Outing x:
                    Remove(AllOutings, x);
                    await RemoveOutingFromCities(x.Id);

                    break;
                case TeamData x:
                    Remove(AllTeams, x);

                    break;
                case UserClaims x:
                    Remove(AllUsers, x);

                    break;
                case Sound x:
                    Remove(AllSounds, x);
                    await RemoveSoundFromCities(x.Id);

                    break;
                case City x:
                    Remove(AllCities, x);

                    break;
                case Gathering x:
                    Remove(AllGatherings, x);

                    break;
                case Location x:
                    Remove(AllLocations, x);

                    break;
                case ModeratedEntity x:
                    Remove(AllModeratedEntities, x);

                    break;
                case WalkingTour x:
                    Remove(AllWalkingTours, x);

                    break;
                case AdditionalContent x:
                    Remove(AllAdditionalContent, x);
                    // The whole object is passed because the clean-up depends on its Type, not
                    // only its Id.
                    await RemoveContentFromEntities(x);

                    break;
                case Anchor x:
                    Remove(AllAnchors, x);
                    // Anchors are referenced from experiences by AnchorId, so only experiences are
                    // scanned.
                    await RemoveAnchorFromExperiences(x.Id);

                    break;
                case BusinessLocation x:
                    Remove(AllBusinesses, x);

                    break;
            }
        }

        return new SyncRequestResponse(result: result.IsSuccessStatusCode,
            statusCode: result.StatusCode,
            reason: await result.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Removes a deleted heading's id from the Headings lists of cached experiences, sounds and
    /// outings, and re-saves each one that held it. Only entities already in the cached lists are
    /// checked, and nothing is loaded first. Activity content needs no clean-up. Any other type
    /// throws after the server delete has succeeded and the cache entry is gone, so
    /// DeleteCosmosEntity throws instead of returning its result.
    /// </summary>
    private async Task RemoveContentFromEntities(AdditionalContent content)
    {
        switch (content.Type)
        {
            case AdditionalContentType.Heading:
                // ToList takes a snapshot, because SyncCosmosEntity swaps each saved experience
                // back into AllExperiences, and a List indexer assignment invalidates any open
                // enumerator over that list.
                var experiences = AllExperiences.Where(experience => experience.Headings.Contains(content.Id)).ToList();
                foreach (var experience in experiences)
                {
                    experience.Headings.Remove(content.Id);
                    await SyncCosmosEntity(experience);
                }

                var sounds = AllSounds.Where(sound => sound.Headings.Contains(content.Id)).ToList();
                foreach (var sound in sounds)
                {
                    sound.Headings.Remove(content.Id);
                    await SyncCosmosEntity(sound);
                }

                var outings = AllOutings.Where(outing => outing.Headings.Contains(content.Id)).ToList();
                foreach (var outing in outings)
                {
                    outing.Headings.Remove(content.Id);
                    await SyncCosmosEntity(outing);
                }

                break;
            case AdditionalContentType.Activity:
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Strips every sound with the given id from each cached city's Sounds and re-saves the city.
    /// Cities with a null or empty list are skipped, but any other city is saved whether or not it
    /// held the sound, and each save costs a GET for the conflict check plus a PUT. The index loop,
    /// unlike foreach, tolerates SyncCosmosEntity replacing the city in AllCities during the loop.
    /// </summary>
    private async Task RemoveSoundFromCities(string id)
    {
        for (var index = 0; index < AllCities.Count; index++)
        {
            var city = AllCities[index];
            if (city.Sounds == null || city.Sounds.Count == 0)
            {
                continue;
            }

            // FindAll followed by Remove drops every matching entry, duplicates included, without
            // changing city.Sounds while it is being searched.
            var toRemove = city.Sounds.FindAll(c => c.Id == id);

            foreach (var removableSound in toRemove)
            {
                city.Sounds.Remove(removableSound);
            }

            await SyncCosmosEntity(city);
        }
    }

    /// <summary>
    /// Same steps as RemoveSoundFromCities, applied to each city's Outings list.
    /// </summary>
    private async Task RemoveOutingFromCities(string id)
    {
        for (var index = 0; index < AllCities.Count; index++)
        {
            var city = AllCities[index];
            if (city.Outings == null || city.Outings.Count == 0)
            {
                continue;
            }

            var toRemove = city.Outings.FindAll(c => c.Id == id);

            foreach (var removableOuting in toRemove)
            {
                city.Outings.Remove(removableOuting);
            }

            await SyncCosmosEntity(city);
        }
    }

    /// <summary>
    /// Same steps as RemoveSoundFromCities, applied to each city's Experiences list.
    /// </summary>
    private async Task RemoveExperienceFromCities(string id)
    {
        for (var index = 0; index < AllCities.Count; index++)
        {
            var city = AllCities[index];
            if (city.Experiences == null || city.Experiences.Count == 0)
            {
                continue;
            }

            var toRemove = city.Experiences.FindAll(c => c.Id == id);

            foreach (var removableExperience in toRemove)
            {
                city.Experiences.Remove(removableExperience);
            }

            await SyncCosmosEntity(city);
        }
    }

    /// <summary>
    /// Removes the anchor link from each cached experience, in both Anchors and DevAnchors, and
    /// re-saves only the experiences that changed. Find removes just the first link in each list,
    /// so an experience listing the anchor twice keeps one. The index loop lets SyncCosmosEntity
    /// swap the experience in AllExperiences while the loop runs.
    /// </summary>
    private async Task RemoveAnchorFromExperiences(string id)
    {
        for (var index = 0; index < AllExperiences.Count; index++)
        {
            var hasChanged = false;
            var experience = AllExperiences[index];
            // An empty live list is not skipped: the anchor may still be among the DevAnchors.
            if (experience.Anchors == null)
            {
                continue;
            }

            var toRemove = experience.Anchors.Find(a => a.AnchorId == id);
            if (toRemove != null)
            {
                experience.Anchors.Remove(toRemove);
                hasChanged = true;
            }

            // DevAnchors is read without a null check, so it has to be non-null whenever Anchors
            // is.
            var toRemoveDev = experience.DevAnchors.Find(a => a.AnchorId == id);
            if (toRemoveDev != null)
            {
                experience.DevAnchors.Remove(toRemoveDev);
                hasChanged = true;
            }

            if (hasChanged)
            {
                await SyncCosmosEntity(experience);
            }
        }
    }

    /// <summary>
    /// Sends DELETE api/{Type}/{id}, with the id appended as given. The ActivityTypeContent case
    /// precedes AdditionalContent, and the first matching case wins, so an entity matching both
    /// goes to the ActivityType route. Any other type throws before a request is made.
    /// </summary>
    private async Task<HttpResponseMessage> DeleteEntityOnServer(ICosmosEntity entity)
    {
        HttpResponseMessage result;
        switch (entity)
        {
            case Experience x:
                result = await _http.DeleteAsync("api/Experience/" + x.Id);

                break;

            case Sound x:
                result = await _http.DeleteAsync("api/Sound/" + x.Id);

                break;

            case Outing x:
                result = await _http.DeleteAsync("api/Outing/" + x.Id);

                break;

            case City x:
                result = await _http.DeleteAsync("api/City/" + x.Id);

                break;

            case WalkingTour x:
                result = await _http.DeleteAsync("api/WalkingTour/" + x.Id);

                break;

            case ActivityTypeContent x:
                result = await _http.DeleteAsync("api/ActivityType/" + x.Id);

                break;

            case AdditionalContent x:
                result = await _http.DeleteAsync("api/AdditionalContent/" + x.Id);

                break;

            case Gathering x:
                result = await _http.DeleteAsync("api/Gathering/" + x.Id);

                break;

            case Location x:
                result = await _http.DeleteAsync("api/Location/" + x.Id);

                break;

            case BusinessLocation x:
                result = await _http.DeleteAsync("api/BusinessLocation/" + x.Id);

                break;

            case Anchor x:
                result = await _http.DeleteAsync("api/Anchor/" + x.Id);

                break;

            case Achievement x:
                result = await _http.DeleteAsync("api/Achievement/" + x.Id);

                break;

            case UserClaims x:
                result = await _http.DeleteAsync("api/UserClaims/" + x.Id);

                break;

            case TeamData x:
                result = await _http.DeleteAsync("api/TeamData/" + x.Id);

                break;

            case ModeratedEntity x:
                result = await _http.DeleteAsync("api/ModeratedEntity/" + x.Id);

                break;

            default:
                throw new ArgumentOutOfRangeException(nameof(entity), entity, null);
        }

        return result;
    }

    /// <summary>
    /// Removes the first entry whose Id matches. An id that is not in the list is ignored, so
    /// removing an entity that was never cached does nothing.
    /// </summary>
    private static void Remove<T>(List<T> allEntities, T entity) where T : ICosmosEntity
    {
        var index = allEntities.FindIndex(e => e.Id == entity.Id);

        if (index >= 0)
        {
            allEntities.RemoveAt(index);
        }
    }

    /// <summary>
    /// Saves cities one at a time and stops at the first failure, returning that result, while
    /// cities saved before it stay saved. An empty sequence returns success without any call, and
    /// an exception from SyncCosmosEntity propagates at the same point.
    /// </summary>
    public async Task<SyncRequestResponse> UpdateCities(IEnumerable<City> cities)
    {
        foreach (var city in cities)
        {
            var result = await SyncCosmosEntity(city);

            if (!result.IsSuccess())
            {
                return result;
            }
        }

        return new SyncRequestResponse(true);
    }

    /// <summary>
    /// Wraps an entity in a new ModeratedEntity, posts it as a new item and returns the wrapper
    /// with the response fields. A template becomes a fresh entity first: the caller's object gets
    /// a new GUID id and IsTemplate false, and that change stays even if the post fails. Because
    /// newItem is true, the wrapper skips the date check, and on success it joins
    /// AllModeratedEntities.
    /// </summary>
    public async Task<ModeratedSyncResponse> MakeModeratedCopy(ICosmosEntity entity)
    {
        if (entity is ITemplate { IsTemplate: true })
        {
            entity.Id = Guid.NewGuid().ToString();
            ((ITemplate)entity).IsTemplate = false;
        }

        var moderatedEntity = new ModeratedEntity { Entity = entity };

        var response = await SyncCosmosEntity(moderatedEntity, true);

        return new ModeratedSyncResponse(moderatedEntity,
            response.Result,
            response.StatusCode,
            response.Reason);
    }

    /// <summary>
    /// Streams a browser file to PUT api/file/uploadImage/{objectId}/{imageType} as the multipart
    /// field "files" and returns the response body as the URL. A 2xx returns the URL and result
    /// true, with a null status code and reason. A non-2xx returns its status and body. Any
    /// exception becomes UnsupportedMediaType (415) with the exception message.
    /// </summary>
    public async Task<UrlRequestResponse> UploadImage(IBrowserFile file, string objectId, ImageType imageType)
    {
        string? uploadedImageUrl = null;
        string? resultContent = null;
        HttpStatusCode? statusCode = null;

        using var content = new MultipartFormDataContent();
        try
        {
            // 5242880 bytes is 5 × 1024 × 1024. A larger file makes the stream throw inside the
            // try, and the catch below turns that into 415.
            using var streamContent = new StreamContent(file.OpenReadStream(maxAllowedSize: 5242880));

            streamContent.Headers.ContentType = new MediaTypeHeaderValue(file.ContentType);
            // The field name is sent with its quotes, and the content type reported by the browser
            // is used as given.
            content.Add(content: streamContent, name: "\"files\"", fileName: file.Name);

            using var result =
                await _http.PutAsync($"api/file/uploadImage/{objectId}/{imageType.ToString()}", content);

            if (result.IsSuccessStatusCode)
            {
                uploadedImageUrl = await result.Content.ReadAsStringAsync();
                return new UrlRequestResponse(uploadedImageUrl, true, statusCode, resultContent);
            }

            resultContent = await result.Content.ReadAsStringAsync();
            statusCode = result.StatusCode;
        }
        catch (Exception e)
        {
            statusCode = HttpStatusCode.UnsupportedMediaType;
            resultContent = e.Message;
        }

        return new UrlRequestResponse(uploadedImageUrl, false, statusCode, resultContent);
    }

    /// <summary>
    /// Re-reads the authentication state on every call and, when signed in, refetches the user and
    /// the active team, so each call can cost up to two requests.
    /// </summary>
    public async Task<bool> IsUserAuthenticated()
    {
        await GetClaimsPrincipalData();
        return Authorized;
    }

    /// <summary>
    /// Fills User from the token claims, replaces it with the server's record when one comes back,
    /// and then loads the team named in User.Team. Authorized is set last, from the same principal.
    /// When signed out, User and ActiveTeam keep whatever they held and only Authorized turns
    /// false. An HTTP error from the user fetch propagates and leaves Authorized unchanged.
    /// </summary>
    public async Task GetClaimsPrincipalData()
    {
        var authenticationState = await _authenticationStateProvider.GetAuthenticationStateAsync();
        var user = authenticationState.User;

        if (user.Identity is { IsAuthenticated: true })
        {
            // Assigned before the server fetch, so a User exists even when the server returns
            // null. Each assignment fires StateHasChanged.
            User = FromClaims(user.Claims);

            if (await GetCurrentUserFromServer() is { } serverUser)
            {
                User = serverUser;
            }

            // Runs after the server record is in place, so the team id comes from that record when
            // one was returned, otherwise from the extension_Team claim.
            await SetActiveTeam(User.Team);
        }

        Authorized = user.Identity is { IsAuthenticated: true };
    }

    /// <summary>
    /// Builds a UserClaims from token claims looked up by type. Missing optional claims fall back
    /// to "", "False" or "0". A missing name or emails claim makes First throw, and a non-numeric
    /// extension_TeamId makes int.Parse throw; either exception leaves GetClaimsPrincipalData.
    /// </summary>
    private UserClaims FromClaims(IEnumerable<Claim> userClaims)
    {
        var claims = userClaims.ToList();

        // The access flags are true only for the exact text "True", so "true" reads as false. The
        // emails value is trimmed at both ends in three steps: ["user"] loses the bracket to give
        // "user"], then the closing bracket to give "user", then the quotes to give user.
        return new UserClaims
        {
            Id = claims.FirstOrDefault(c => c.Type == "oid")?.Value ?? "",
            Role = claims.FirstOrDefault(c => c.Type == "extension_AuthorizationCode")?.Value ?? "",

            CompanyName = claims.FirstOrDefault(c => c.Type == "extension_Company")?.Value ?? "",
            StripeId = claims.FirstOrDefault(c => c.Type == "extension_StripeId")?.Value ?? "",

            SoundAccess = (claims.FirstOrDefault(c => c.Type == "extension_SoundAccess")?.Value ?? "False") == "True",
            ExperienceAccess = (claims.FirstOrDefault(c => c.Type == "extension_ExperienceAccess")?.Value ?? "False")
            == "True",
            OutingAccess = (claims.FirstOrDefault(c => c.Type == "extension_OutingAccess")?.Value ?? "False")
            == "True",

            TeamId = int.Parse(claims.FirstOrDefault(c => c.Type == "extension_TeamId")?.Value ?? "0"),
            Team = claims.FirstOrDefault(c => c.Type == "extension_Team")?.Value ?? "",

            DisplayName = claims.First(c => c.Type == "name").Value ?? "",
            Email = claims.First(c => c.Type == "emails").Value.Trim('[').Trim(']').Trim('"')
        };
    }

    /// <summary>
    /// True when the last GetClaimsPrincipalData saw an authenticated identity, and false until
    /// that first runs.
    /// </summary>
    public bool Authorized
    {
        get => _authorized;
        private set
        {
            _authorized = value;
            StateHasChanged?.Invoke();
        }
    }

    /// <summary>
    /// This is a single callback, not an event, so assigning it replaces any earlier listener. It
    /// is invoked on every assignment of User, ActiveTeam and Authorized, including assignments of
    /// an unchanged value.
    /// </summary>
    public Action? StateHasChanged { get; set; }

    public bool OnBoardingComplete { get; set; }

    /// <summary>
    /// Asks JavaScript for the stored culture through blazorCulture.get and maps the code with
    /// CultureToLanguage, so it needs a live JS runtime.
    /// </summary>
    public async Task<Language> GetPrefferedLanguage()
    {
        var cultureCode = await _runtime.InvokeAsync<string>("blazorCulture.get");

        return cultureCode.CultureToLanguage();
    }

    /// <summary>
    /// Uploads an image for entity and, on success, stores the returned URL in ImageUrl for every
    /// listed image type. The entity is not saved here; callers must sync it afterwards. A 400 with
    /// a body is parsed as an ImageError. Every other failure goes to httpErrorOccurred.
    /// </summary>
    public async Task UploadImageGeneric<T>(T entity,
        IBrowserFile file,
        ImageType type,
        Action<ImageError?>? imageErrorOccurred,
        Action<UrlRequestResponse, Action?>? httpErrorOccurred) where T : ICosmosEntity,
        IImageUrl
    {
        // The file is stored under entity.Id, so the entity needs its id before the upload.
        var result = await UploadImage(file, entity.Id, type);

        if (result is { Result: true, Url: not null })
        {
            // Every listed type writes the same ImageUrl property. Any other type throws here
            // after the file is already on the server, and the entity is left unchanged.
            switch (type)
            {
                case ImageType.PortraitPrimary:
                    entity.ImageUrl = result.Url;

                    break;
                case ImageType.PortraitSecondary:
                    entity.ImageUrl = result.Url;

                    break;
                case ImageType.IconColor:
                    entity.ImageUrl = result.Url;

                    break;
                case ImageType.IconBw:
                    entity.ImageUrl = result.Url;

                    break;
                case ImageType.Headline:
                    entity.ImageUrl = result.Url;

                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
        else
        {
            ReportImageUploadError(result, imageErrorOccurred, httpErrorOccurred);
        }
    }

    /// <summary>
    /// As UploadImageGeneric, but the returned URL goes into the entity's ImageUrls, in the slot of
    /// the image type's shape.
    /// </summary>
    public async Task UploadPrimaryImageGeneric<T>(T entity,
        IBrowserFile file,
        ImageType type,
        Action<ImageError?>? imageErrorOccurred,
        Action<UrlRequestResponse, Action?>? httpErrorOccurred) where T : ICosmosEntity,
        IImageUrls
    {
        // Uses the same upload and error path as UploadImageGeneric; only the target property
        // differs.
        var result = await UploadImage(file, entity.Id, type);

        if (result is { Result: true, Url: not null })
        {
            // ImageType.Wallpaper is written to ImageUrls.Background. Other types throw after the
            // upload has already succeeded.
            switch (type)
            {
                case ImageType.Portrait:
                    entity.ImageUrls.Portrait = result.Url;

                    break;
                case ImageType.Landscape:
                    entity.ImageUrls.Landscape = result.Url;

                    break;
                case ImageType.Wallpaper:
                    entity.ImageUrls.Background = result.Url;

                    break;
                case ImageType.ThreeByTwo:
                    entity.ImageUrls.ThreeByTwo = result.Url;

                    break;
                case ImageType.Square:
                    entity.ImageUrls.Square = result.Url;

                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
        else
        {
            ReportImageUploadError(result, imageErrorOccurred, httpErrorOccurred);
        }
    }

    /// <summary>
    /// A 400 with a body is parsed as an ImageError. Every other failure goes to httpErrorOccurred.
    /// </summary>
    private static void ReportImageUploadError(UrlRequestResponse result,
        Action<ImageError?>? imageErrorOccurred,
        Action<UrlRequestResponse, Action?>? httpErrorOccurred)
    {
        // Example: a 400 with a JSON body goes to imageErrorOccurred as an ImageError. A 400 with
        // an empty body, a 500, or the 415 that UploadImage makes from an exception goes to
        // httpErrorOccurred with null as its second argument. If the matching callback is null,
        // the error is dropped.
        if (result.StatusCode == HttpStatusCode.BadRequest)
        {
            var reason = result.Reason;
            if (!string.IsNullOrEmpty(reason))
            {
                imageErrorOccurred?.Invoke(reason.FromJson<ImageError>());
            }
            else
            {
                httpErrorOccurred?.Invoke(result, null);
            }
        }
        else
        {
            httpErrorOccurred?.Invoke(result, null);
        }
    }

    /// <summary>
    /// Stamps CreatedBy with the user's id and Team with the active team's id, which is null when
    /// no team is active. Without a signed-in user the object is left as it was, and nothing is
    /// saved here.
    /// </summary>
    public void RegisterCreator(ICreatedBy created)
    {
        if (User != null)
        {
            created.CreatedBy = User.Id;
            created.Team = ActiveTeam?.Id;
        }
    }

    /// <summary>
    /// Uploads a sound file for one language and, on success, stores the returned URL and the file
    /// name in that language's slots of UrlLoc and FileNameLoc, using "" for a null value. The
    /// Sound is not saved here, so callers must sync it. Failures go to errorOccurred with null as
    /// its second argument.
    /// </summary>
    public async Task UploadSoundGeneric(Sound sound,
        IBrowserFile file,
        Language language,
        Action<SoundUrlRequestResponse, Action?>? errorOccurred)
    {
        var result = await UploadSound(file, sound, language);

        if (result.IsSuccess())
        {
            sound.UrlLoc[language] = result.Url ?? "";
            sound.FileNameLoc[language] = result.Name ?? "";
        }
        else
        {
            errorOccurred?.Invoke(result, null);
        }
    }

    /// <summary>
    /// Rejects a file over 6 × 1024 × 1024 = 6291456 bytes with 415 before any request, then
    /// streams it to PUT api/file/uploadAudio/{sound.Id}/{language} as the multipart field "files".
    /// A 2xx yields the body as Url and the browser file name as Name. A non-2xx yields its status
    /// and body, and any exception yields 415 with the exception message.
    /// </summary>
    public async Task<SoundUrlRequestResponse> UploadSound(IBrowserFile file, Sound sound, Language language)
    {
        var maxSize = 6 * 1024 * 1024; // 6MB
        var response = new SoundUrlRequestResponse(result: false);

        // Compared with the size the browser reports, so an oversized file never opens a stream; a
        // file of exactly 6291456 bytes passes.
        if (file.Size > maxSize)
        {
            return new SoundUrlRequestResponse(result: false,
                statusCode: HttpStatusCode.UnsupportedMediaType);
        }

        using var content = new MultipartFormDataContent();
        try
        {
            using var streamContent = new StreamContent(file.OpenReadStream(maxAllowedSize: maxSize));

            streamContent.Headers.ContentType = new MediaTypeHeaderValue(file.ContentType);
            content.Add(content: streamContent, name: "\"files\"", fileName: file.Name);

            using var result =
                await _http.PutAsync($"api/file/uploadAudio/{sound.Id}/{language}",
                    content);

            if (result.IsSuccessStatusCode)
            {
                // The with expression copies the failed default response and overwrites only the
                // listed properties, so Reason is carried over from that default.
                response = response with
                {
                    Name = file.Name,
                    Url = await result.Content.ReadAsStringAsync(),
                    Result = true,
                    StatusCode = result.StatusCode
                };
            }
            else
            {
                response = new SoundUrlRequestResponse(result: false)
                {
                    StatusCode = result.StatusCode,
                    Reason = await result.Content.ReadAsStringAsync()
                };
            }
        }
        catch (Exception e)
        {
            response = new SoundUrlRequestResponse(result: false)
            {
                StatusCode = HttpStatusCode.UnsupportedMediaType,
                Reason = e.Message
            };
        }

        return response;
    }

    #region Select

    /// <summary>
    /// Sets the active team by id and reports whether one is now active. Signed out, it returns
    /// false and changes nothing. A null or empty id clears the team and returns true. Otherwise
    /// the team is fetched, and any failure leaves no active team and returns false.
    /// </summary>
    public async Task<bool> SetActiveTeam(string? teamId)
    {
        if (User == null)
        {
            return false;
        }

        // Written before the lookup, so User.Team keeps the requested id even when the team cannot
        // be found. This changes User in place and does not fire StateHasChanged, but the
        // ActiveTeam assignments below do.
        User.Team = teamId;
        if (string.IsNullOrEmpty(teamId))
        {
            ActiveTeam = null;

            return true;
        }

        try
        {
            // GetTeamFromServerById also merges the fetched team into AllTeams.
            ActiveTeam = await GetTeamFromServerById(teamId);
        }
        catch (Exception)
        {
            ActiveTeam = null;
        }

        return ActiveTeam != null;
    }

    #endregion

    #region Get

    /// <summary>
    /// Cache read: loads the achievement list if it is not cached yet, then searches it in memory.
    /// The load runs even for an empty id. A failed load keeps the old list, so null can mean
    /// either absent or not loaded. The other GetXById methods follow the same pattern with their
    /// own lists.
    /// </summary>
    public async Task<Achievement?> GetAchievementById(string? id)
    {
        await Load(CosmosEntityType.Achievement);

        return string.IsNullOrEmpty(id)
            ? default
            : AllAchievements.FirstOrDefault(a => a.Id == id);
    }

    /// <summary>
    /// Bypasses the cache and does not store the result. An empty id returns null without a
    /// request, and a non-2xx response makes GetFromJsonAsync throw. The other GetXFromServerById
    /// methods work the same way, and SyncCosmosEntity uses them for its conflict check.
    /// </summary>
    public async Task<Achievement?> GetAchievementFromServerById(string? id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        return await _http.GetFromJsonAsync<Achievement?>($"api/Achievement/{id}", _options);
    }

    /// <summary>
    /// Searches the additional-content cache but keeps only ActivityTypeContent entries, so the id
    /// of another content kind yields null.
    /// </summary>
    public async Task<ActivityTypeContent?> GetActivityById(string? id)
    {
        await Load(CosmosEntityType.AdditionalContent);

        return string.IsNullOrEmpty(id)
            ? default
            : AllAdditionalContent.OfType<ActivityTypeContent>().FirstOrDefault(x => x.Id == id);
    }

    public async Task<AdditionalContent?> GetAdditionalContentById(string? id)
    {
        await Load(CosmosEntityType.AdditionalContent);

        return string.IsNullOrEmpty(id)
            ? default
            : AllAdditionalContent.FirstOrDefault(x => x.Id == id);
    }

    public async Task<AdditionalContent?> GetAdditionalContentFromServerById(string? id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        return await _http.GetFromJsonAsync<AdditionalContent?>($"api/AdditionalContent/{id}", _options);
    }

    public async Task<Anchor?> GetAnchorById(string? id)
    {
        await Load(CosmosEntityType.Anchor);

        return string.IsNullOrEmpty(id)
            ? default
            : AllAnchors.FirstOrDefault(x => x.Id == id);
    }

    public async Task<Anchor?> GetAnchorFromServerById(string? id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        return await _http.GetFromJsonAsync<Anchor?>($"api/Anchor/{id}", _options);
    }

    public async Task<BusinessLocation?> GetBusinessById(string? id)
    {
        await Load(CosmosEntityType.Business);

        return string.IsNullOrEmpty(id)
            ? default
            : AllBusinesses.FirstOrDefault(x => x.Id == id);
    }

    public async Task<BusinessLocation?> GetBusinessFromServerById(string? id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        return await _http.GetFromJsonAsync<BusinessLocation?>($"api/BusinessLocation/{id}", _options);
    }

    public async Task<City?> GetCityById(string? id)
    {
        await Load(CosmosEntityType.City);

        return string.IsNullOrEmpty(id)
            ? default
            : AllCities.FirstOrDefault(x => x.Id == id);
    }

    public async Task<City?> GetCityFromServerById(string? id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        return await _http.GetFromJsonAsync<City?>($"api/City/{id}", _options);
    }

    public async Task<Experience?> GetExperienceById(string? id)
    {
        await Load(CosmosEntityType.Experience);

        return string.IsNullOrEmpty(id)
            ? default
            : AllExperiences.FirstOrDefault(x => x.Id == id);
    }

    public async Task<Experience?> GetExperienceFromServerById(string? id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        return await _http.GetFromJsonAsync<Experience?>($"api/Experience/{id}", _options);
    }

    public async Task<Gathering?> GetGatheringById(string? id)
    {
        await Load(CosmosEntityType.Gathering);

        return string.IsNullOrEmpty(id)
            ? default
            : AllGatherings.FirstOrDefault(x => x.Id == id);
    }

    public async Task<Gathering?> GetGatheringFromServerById(string? id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        return await _http.GetFromJsonAsync<Gathering?>($"api/Gathering/{id}", _options);
    }

    public async Task<Location?> GetLocationById(string? id)
    {
        await Load(CosmosEntityType.Location);

        return string.IsNullOrEmpty(id)
            ? default
            : AllLocations.FirstOrDefault(x => x.Id == id);
    }

    public async Task<Location?> GetLocationFromServerById(string? id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        return await _http.GetFromJsonAsync<Location?>($"api/Location/{id}", _options);
    }

    public async Task<WalkingTour?> GetWalkingTourById(string? id)
    {
        await Load(CosmosEntityType.WalkingTour);

        return string.IsNullOrEmpty(id)
            ? default
            : AllWalkingTours.FirstOrDefault(x => x.Id == id);
    }

    public async Task<WalkingTour?> GetWalkingTourFromServerById(string? id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        return await _http.GetFromJsonAsync<WalkingTour?>($"api/WalkingTour/{id}", _options);
    }

    /// <summary>
    /// Fetches straight from the server with no caching, and a non-2xx response throws.
    /// </summary>
    public async Task<List<WalkingTour>?> GetWalkingToursByEmail(string email)
    {
        return await _http.GetFromJsonAsync<List<WalkingTour>?>($"api/WalkingTour/all/{email}", _options);
    }

    public async Task<ModeratedEntity?> GetModeratedEntityById(string? id)
    {
        await Load(CosmosEntityType.ModeratedEntity);

        return string.IsNullOrEmpty(id)
            ? default
            : AllModeratedEntities.FirstOrDefault(x => x.Id == id);
    }

    public async Task<ModeratedEntity?> GetModeratedEntityFromServerById(string? id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        return await _http.GetFromJsonAsync<ModeratedEntity?>($"api/ModeratedEntity/{id}", _options);
    }

    public async Task<Outing?> GetOutingById(string? id)
    {
        await Load(CosmosEntityType.Outing);

        return string.IsNullOrEmpty(id)
            ? default
            : AllOutings.FirstOrDefault(x => x.Id == id);
    }

    public async Task<Outing?> GetOutingFromServerById(string? id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        return await _http.GetFromJsonAsync<Outing?>($"api/Outing/{id}", _options);
    }

    public async Task<Sound?> GetSoundById(string? id)
    {
        await Load(CosmosEntityType.Sound);

        return string.IsNullOrEmpty(id)
            ? default
            : AllSounds.FirstOrDefault(x => x.Id == id);
    }

    public async Task<Sound?> GetSoundFromServerById(string? id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        return await _http.GetFromJsonAsync<Sound?>($"api/Sound/{id}", _options);
    }

    /// <summary>
    /// Reads the cached team list; SetActiveTeam uses GetTeamFromServerById instead, which goes to
    /// the server.
    /// </summary>
    public async Task<TeamData?> GetTeamById(string? id)
    {
        await Load(CosmosEntityType.Team);

        return string.IsNullOrEmpty(id)
            ? default
            : AllTeams.FirstOrDefault(x => x.Id == id);
    }

    /// <summary>
    /// Sends no id, so the api/UserClaims/get route alone decides which record comes back. A
    /// non-2xx response throws.
    /// </summary>
    public async Task<UserClaims?> GetCurrentUserFromServer()
    {
        return await _http.GetFromJsonAsync<UserClaims?>("api/UserClaims/get", _options);
    }

    public async Task<List<Sound>?> GetTopSounds()
    {
        await Load(CosmosEntityType.Sound);

        return new List<Sound>();
    }

    /// <summary>
    /// Loads the moderated wrappers, unwraps each Entity and keeps those of type T. OfType drops
    /// entities of other types and null entities.
    /// </summary>
    public async Task<List<T>> FilterModeratedContent<T>() where T : ICosmosEntity
    {
        await Load(CosmosEntityType.ModeratedEntity);

        return AllModeratedEntities.Select(m => m.Entity).OfType<T>().ToList();
    }

    /// <summary>
    /// Matches on the wrapped entity's Id, not the wrapper's, and the first match wins.
    /// </summary>
    public async Task<T?> FilterModeratedContentForId<T>(string id) where T : ICosmosEntity
    {
        return (await FilterModeratedContent<T>()).FirstOrDefault(x => x.Id == id);
    }

    /// <summary>
    /// Ranks cached experiences by a per-scene user count from the server. It returns an empty list
    /// when nothing is cached, when the POST fails, or when the body is null. Example: counts A=5,
    /// B=0 and C=2 yield the experiences of scene A, then those of scene C. B is dropped for its
    /// zero count, and scenes the server leaves out are dropped by the join.
    /// </summary>
    public async Task<List<Experience>?> GetTopExperiences(string? teamId = null)
    {
        await Load(CosmosEntityType.Experience);

        if (AllExperiences.Count == 0)
        {
            return new List<Experience>();
        }

        // Sends each distinct non-blank scene name once; with a teamId, only that team's
        // experiences contribute names.
        var sceneData = new PostSceneList
        {
            SceneList = (teamId != null ? AllExperiences.Where(e => e.Team == teamId) : AllExperiences)
                .Where(e => !string.IsNullOrWhiteSpace(e.SceneName))
                .Select(e => e.SceneName)
                .Distinct()
                .ToList()
        };

        var response = await _http.PostAsJsonAsync("api/GeoJsonData/getTopExperiences",
            sceneData,
            _options);

        if (!response.IsSuccessStatusCode)
        {
            return new List<Experience>();
        }

        var data = await response.Content.ReadFromJsonAsync<List<ExperienceCount>?>(_options);
        if (data == null)
        {
            return new List<Experience>();
        }

        // The join runs over all cached experiences, not just the team's, so every experience
        // sharing a returned scene name is listed, each carrying that scene's count.
        return data.Join(AllExperiences,
                count => count.SceneName,
                experience => experience.SceneName,
                (count, experience) => (experience, count: count.UserCount))
            .Where(e => e.count > 0)
            .OrderByDescending(e => e.count)
            .Select(e => e.experience)
            .ToList();
    }

    /// <summary>
    /// Loads the cached moderation list, then fetches api/ModeratedEntity/all again and returns
    /// that fresh copy without storing it, so AllModeratedEntities can differ from the result. A
    /// non-2xx on the second fetch throws, and a null body gives an empty list.
    /// </summary>
    public async Task<List<ModeratedEntity>> GetModerationQueue()
    {
        await Load(CosmosEntityType.ModeratedEntity);

        return await _http.GetFromJsonAsync<List<ModeratedEntity>>("api/ModeratedEntity/all", _options)
            ?? new List<ModeratedEntity>();
    }

    /// <summary>
    /// Each LoadX method follows this pattern. With forced false and the type's CacheStatus flag
    /// set, it returns at once. Otherwise it replaces the whole All list with the server's, using
    /// an empty list for a null body, and then sets the flag. On any exception the message goes to
    /// the console and the old list and the flag stay as they were, so an unset flag makes the next
    /// Load retry.
    /// </summary>
    private async Task LoadCities(bool forced = false)
    {
        if (!forced && CacheStatus.Get<City>())
        {
            return;
        }

        try
        {
            var response = await _http.GetFromJsonAsync<List<City>>("api/City/all", _options);
            AllCities = response ?? new List<City>();

            CacheStatus.Set<City>(true);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    private async Task LoadAchievements(bool forced = false)
    {
        if (!forced && CacheStatus.Get<Achievement>())
        {
            return;
        }

        try
        {
            var response = await _http.GetFromJsonAsync<List<Achievement>>("api/Achievement/all", _options);

            AllAchievements = response ?? new List<Achievement>();
            CacheStatus.Set<Achievement>(true);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    private async Task LoadLocations(bool forced = false)
    {
        if (!forced && CacheStatus.Get<Location>())
        {
            return;
        }

        try
        {
            var response = await _http.GetFromJsonAsync<List<Location>>("api/Location/all", _options);
            AllLocations = response ?? new List<Location>();

            CacheStatus.Set<Location>(true);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    private async Task LoadGatherings(bool forced = false)
    {
        if (!forced && CacheStatus.Get<Gathering>())
        {
            return;
        }

        try
        {
            var response = await _http.GetFromJsonAsync<List<Gathering>>("api/Gathering/all", _options);

            AllGatherings = response ?? new List<Gathering>();
            CacheStatus.Set<Gathering>(true);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    /// <summary>
    /// Works like the other loaders except that there is no try block, so a failed fetch throws out
    /// of Load and the walking-tour flag is not set.
    /// </summary>
    private async Task LoadMaps(bool forced = false)
    {
        if (!forced && CacheStatus.Get<WalkingTour>())
        {
            return;
        }

        var response = await _http.GetFromJsonAsync<List<WalkingTour>>("api/WalkingTour/all", _options);

        AllWalkingTours = response ?? new List<WalkingTour>();
        CacheStatus.Set<WalkingTour>(true);
    }

    private async Task LoadExperiences(bool forced = false)
    {
        if (!forced && CacheStatus.Get<Experience>())
        {
            return;
        }

        try
        {
            var response = await _http.GetFromJsonAsync<List<Experience>>("api/Experience/all", _options);

            AllExperiences = response ?? new List<Experience>();
            CacheStatus.Set<Experience>(true);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    private async Task LoadBusinesses(bool forced = false)
    {
        if (!forced && CacheStatus.Get<BusinessLocation>())
        {
            return;
        }

        try
        {
            var response = await _http.GetFromJsonAsync<List<BusinessLocation>>("api/BusinessLocation/all", _options);

            AllBusinesses = response ?? new List<BusinessLocation>();
            CacheStatus.Set<BusinessLocation>(true);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    private async Task LoadSounds(bool forced = false)
    {
        if (!forced && CacheStatus.Get<Sound>())
        {
            return;
        }

        try
        {
            var response = await _http.GetFromJsonAsync<List<Sound>>("api/Sound/all", _options);

            AllSounds = response ?? new List<Sound>();
            CacheStatus.Set<Sound>(true);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    private async Task LoadOutings(bool forced = false)
    {
        if (!forced && CacheStatus.Get<Outing>())
        {
            return;
        }

        try
        {
            var response = await _http.GetFromJsonAsync<List<Outing>>("api/Outing/all", _options);

            AllOutings = response ?? new List<Outing>();
            CacheStatus.Set<Outing>(true);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    private async Task LoadTeams(bool forced = false)
    {
        if (!forced && CacheStatus.Get<TeamData>())
        {
            return;
        }

        try
        {
            var teams = await _http.GetFromJsonAsync<List<TeamData>>("api/TeamData/all", _options);
            AllTeams = teams ?? new List<TeamData>();

            // Re-points ActiveTeam at the fresh instance with the same id. If that team is no
            // longer in the list, ActiveTeam becomes null and UserHasTeam false.
            if (ActiveTeam != null)
            {
                var id = ActiveTeam.Id;
                ActiveTeam = AllTeams.FirstOrDefault(t => t.Id == id);
            }

            CacheStatus.Set<TeamData>(true);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    /// <summary>
    /// Fetches one team from api/TeamData/get/{id} and merges it into AllTeams, which also
    /// re-points ActiveTeam when the ids match. A null body returns null, and so does any exception
    /// after it is logged to the console.
    /// </summary>
    private async Task<TeamData?> GetTeamFromServerById(string id)
    {
        try
        {
            var response = await _http.GetFromJsonAsync<TeamData?>($"api/TeamData/get/{id}", _options);
            if (response == null)
            {
                return null;
            }

            AddOrUpdateCachedCopy(AllTeams, response);

            return response;
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);

            return null;
        }
    }

    private async Task LoadAdditionalContent(bool forced = false)
    {
        if (!forced && CacheStatus.Get<AdditionalContent>())
        {
            return;
        }

        try
        {
            var response = await _http.GetFromJsonAsync<List<AdditionalContent>>("api/AdditionalContent/all", _options);

            AllAdditionalContent = response ?? new List<AdditionalContent>();
            CacheStatus.Set<AdditionalContent>(true);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    private async Task LoadAnchors(bool forced = false)
    {
        if (!forced && CacheStatus.Get<Anchor>())
        {
            return;
        }

        try
        {
            var response = await _http.GetFromJsonAsync<List<Anchor>>("api/Anchor/all", _options);

            AllAnchors = response ?? new List<Anchor>();
            CacheStatus.Set<Anchor>(true);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    private async Task LoadModeratedEntities(bool forced = false)
    {
        if (!forced && CacheStatus.Get<ModeratedEntity>())
        {
            return;
        }

        try
        {
            var response = await _http.GetFromJsonAsync<List<ModeratedEntity>>("api/ModeratedEntity/all", _options);

            AllModeratedEntities = response ?? new List<ModeratedEntity>();
            CacheStatus.Set<ModeratedEntity>(true);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    private async Task LoadUserClaims(bool forced = false)
    {
        if (!forced && CacheStatus.Get<UserClaims>())
        {
            return;
        }

        try
        {
            var response = await _http.GetFromJsonAsync<List<UserClaims>>("api/UserClaims/all", _options);

            AllUsers = response ?? new List<UserClaims>();
            CacheStatus.Set<UserClaims>(true);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    private async Task LoadUserData(bool forced = false)
    {
        if (!forced && CacheStatus.Get<UserData>())
        {
            return;
        }

        try
        {
            var response = await _http.GetFromJsonAsync<List<UserData>>("api/UserData/get", _options);

            AllUserData = response ?? new List<UserData>();
            CacheStatus.Set<UserData>(true);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    /// <summary>
    /// Loads one type through its loader, without forcing, so a cached type costs no request.
    /// Unknown and undefined values throw with a formatted message.
    /// </summary>
    public async Task Load(CosmosEntityType type)
    {
        switch (type)
        {
            case CosmosEntityType.Achievement:
                await LoadAchievements();

                break;
            case CosmosEntityType.AdditionalContent:
                await LoadAdditionalContent();

                break;
            case CosmosEntityType.Anchor:
                await LoadAnchors(false);

                break;
            case CosmosEntityType.Business:
                await LoadBusinesses(false);

                break;
            case CosmosEntityType.City:
                await LoadCities(false);

                break;
            case CosmosEntityType.Gathering:
                await LoadGatherings(false);

                break;
            case CosmosEntityType.Experience:
                await LoadExperiences(false);

                break;
            case CosmosEntityType.Location:
                await LoadLocations(false);

                break;
            case CosmosEntityType.ModeratedEntity:
                await LoadModeratedEntities(false);

                break;
            case CosmosEntityType.Outing:
                await LoadOutings(false);

                break;
            case CosmosEntityType.Sound:
                await LoadSounds(false);

                break;
            case CosmosEntityType.Team:
                await LoadTeams(false);

                break;
            case CosmosEntityType.WalkingTour:
                await LoadMaps(false);

                break;
            case CosmosEntityType.UserClaims:
                await LoadUserClaims(false);

                break;
            case CosmosEntityType.UserData:
                await LoadUserData(false);

                break;
            case CosmosEntityType.Unknown:
            default:
                throw new ArgumentOutOfRangeException(nameof(type),
                    string.Format(ErrorMessages.Debug_0_had_value_1, nameof(type), type.ToString()));
        }
    }

    /// <summary>
    /// Starts each requested loader at once and awaits them together, and an empty argument list
    /// completes immediately. A type listed twice starts two fetches. An invalid type throws inside
    /// the loop after loaders for earlier types have started, without awaiting them. LoadMaps is
    /// the only loader that can fault the WhenAll, because the others catch their own exceptions.
    /// </summary>
    public async Task Load(params CosmosEntityType[] types)
    {
        var tasks = new List<Task>();
        foreach (var type in types)
        {
            switch (type)
            {
                case CosmosEntityType.Achievement:
                    tasks.Add(LoadAchievements());

                    break;
                case CosmosEntityType.AdditionalContent:
                    tasks.Add(LoadAdditionalContent());

                    break;
                case CosmosEntityType.Anchor:
                    tasks.Add(LoadAnchors(false));

                    break;
                case CosmosEntityType.Business:
                    tasks.Add(LoadBusinesses(false));

                    break;
                case CosmosEntityType.City:
                    tasks.Add(LoadCities(false));

                    break;
                case CosmosEntityType.Gathering:
                    tasks.Add(LoadGatherings(false));

                    break;
                case CosmosEntityType.Experience:
                    tasks.Add(LoadExperiences(false));

                    break;
                case CosmosEntityType.Location:
                    tasks.Add(LoadLocations(false));

                    break;
                case CosmosEntityType.ModeratedEntity:
                    tasks.Add(LoadModeratedEntities(false));

                    break;
                case CosmosEntityType.Outing:
                    tasks.Add(LoadOutings(false));

                    break;
                case CosmosEntityType.Sound:
                    tasks.Add(LoadSounds(false));

                    break;
                case CosmosEntityType.Team:
                    tasks.Add(LoadTeams(false));

                    break;
                case CosmosEntityType.WalkingTour:
                    tasks.Add(LoadMaps(false));

                    break;
                case CosmosEntityType.UserClaims:
                    tasks.Add(LoadUserClaims(false));

                    break;
                case CosmosEntityType.UserData:
                    tasks.Add(LoadUserData(false));

                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type),
                        string.Format(ErrorMessages.Debug_0_had_value_1, nameof(type), type.ToString()));
            }
        }

        await Task.WhenAll(tasks);
    }

    #endregion

    /// <summary>
    /// Search and Filter methods narrow the current Selected list rather than the All list, so
    /// repeated calls stack and a Sort call is needed to start over. Matching here is a
    /// case-insensitive substring test through ToLower, and an empty term keeps every entry.
    /// </summary>
    public void SearchCities(string searchTerm)
    {
        SelectedCities = SelectedCities
            .Where(x => x.Name.ToLower()
                .Contains(searchTerm.ToLower()))
            .ToList();
    }

    public void SearchLocations(string searchTerm)
    {
        SelectedLocations = SelectedLocations
            .Where(x => x.NameLoc.AnyContains(searchTerm))
            .ToList();
    }

    /// <summary>
    /// A null city id leaves the selection unchanged rather than emptying it; FilterAnchorsBy and
    /// FilterAdditionalContentBy treat null the same way.
    /// </summary>
    public void FilterLocationsByCity(string? cityId)
    {
        if (cityId == null)
        {
            return;
        }

        SelectedLocations = SelectedLocations.Where(x => x.CityId == cityId)
            .ToList();
    }

    public void SearchGatherings(string searchTerm)
    {
        SelectedGatherings = SelectedGatherings
            .Where(x => x.NameLoc.AnyContains(searchTerm))
            .ToList();
    }

    public void SearchExperiences(string searchTerm)
    {
        SelectedExperiences = SelectedExperiences
            .Where(x => x.NameLoc.AnyContains(searchTerm))
            .ToList();
    }

    public void SearchBusinessLocations(string searchTerm)
    {
        SelectedBusinesses = SelectedBusinesses
            .Where(x => x.NameLoc.AnyContains(searchTerm))
            .ToList();
    }

    public void SearchMaps(string searchTerm)
    {
        SelectedWalkingTours = SelectedWalkingTours
            .Where(x => x.Name.ToLower()
                .Contains(searchTerm.ToLower()))
            .ToList();
    }

    public void SearchSounds(string searchTerm)
    {
        SelectedSounds = SelectedSounds
            .Where(x => x.NameLoc.AnyContains(searchTerm))
            .ToList();
    }

    public void SearchAnchors(string searchTerm)
    {
        SelectedAnchors = SelectedAnchors
            .Where(x => x.Name.ToLower()
                .Contains(searchTerm.ToLower()))
            .ToList();
    }

    public void FilterAnchorsBy(AnchorType? type)
    {
        if (type == null)
        {
            return;
        }

        SelectedAnchors = SelectedAnchors
            .Where(x => x.Type == type)
            .ToList();
    }

    public void SearchAchievements(string searchTerm)
    {
        // Achievements with no NameLoc never match, even for an empty term.
        SelectedAchievements = SelectedAchievements.Where(x => x.NameLoc?.AnyContains(searchTerm) ?? false)
            .ToList();
    }

    public void SearchOutings(string searchTerm)
    {
        SelectedOutings = SelectedOutings.Where(x => x.NameLoc.AnyContains(searchTerm))
            .ToList();
    }

    public void SearchAdditionalContent(string searchTerm)
    {
        SelectedAdditionalContent = SelectedAdditionalContent.Where(x => x.NameLoc.AnyContains(searchTerm))
            .ToList();
    }

    public void FilterAdditionalContentBy(AdditionalContentType? contentType)
    {
        if (contentType == null)
        {
            return;
        }

        SelectedAdditionalContent = SelectedAdditionalContent.Where(x => x.Type == contentType)
            .ToList();
    }

    /// <summary>
    /// Sort methods rebuild the Selected list from the All list, discarding any earlier search or
    /// filter. For experiences, Alphabetical drops garbage and template entries and orders by the
    /// name in the given language, while Recent, Garbage and Template go through SortEntities.
    /// Unknown and Popular leave the selection as it was.
    /// </summary>
    public void SortExperiences(SortMode sortBy = SortMode.Unknown, Language language = Language.en)
    {
        switch (sortBy)
        {
            case SortMode.Alphabetical:
                SelectedExperiences = AllExperiences.Where(x => x is
                    {
                        IsGarbage: false,
                        IsTemplate: false
                    })
                    .OrderBy(x => x.NameLoc.Get(language))
                    .ToList();
                break;
            case SortMode.Recent:
            case SortMode.Garbage:
            case SortMode.Template:
                SelectedExperiences = SortEntities(AllExperiences, sortBy).ToList();
                break;
            case SortMode.Unknown:
            case SortMode.Popular:
            default:
                return;
        }
    }

    /// <summary>
    /// Follows the same rules as SortExperiences, applied to business locations.
    /// </summary>
    public void SortBusinessLocations(SortMode sortBy = SortMode.Unknown, Language language = Language.en)
    {
        switch (sortBy)
        {
            case SortMode.Alphabetical:
                SelectedBusinesses = AllBusinesses.Where(x => x is
                    {
                        IsGarbage: false,
                        IsTemplate: false
                    })
                    .OrderBy(x => x.NameLoc.Get(language))
                    .ToList();
                break;
            case SortMode.Recent:
            case SortMode.Garbage:
            case SortMode.Template:
                SelectedBusinesses = SortEntities(AllBusinesses, sortBy).ToList();
                break;
            case SortMode.Unknown:
            case SortMode.Popular:
            default:
                return;
        }
    }

    /// <summary>
    /// Alphabetical orders every tour by Name, garbage and templates included; the other modes
    /// behave as in SortExperiences.
    /// </summary>
    public void SortMaps(SortMode sortBy = SortMode.Unknown)
    {
        switch (sortBy)
        {
            case SortMode.Alphabetical:
                SelectedWalkingTours = AllWalkingTours.OrderBy(x => x.Name)
                    .ToList();
                break;
            case SortMode.Recent:
            case SortMode.Garbage:
            case SortMode.Template:
                SelectedWalkingTours = SortEntities(AllWalkingTours, sortBy).ToList();
                break;
            case SortMode.Unknown:
            case SortMode.Popular:
            default:
                return;
        }
    }

    /// <summary>
    /// Unlike SortExperiences, Alphabetical here includes garbage and template sounds.
    /// </summary>
    public void SortSounds(SortMode sortBy = SortMode.Unknown, Language language = Language.en)
    {
        switch (sortBy)
        {
            case SortMode.Alphabetical:
                SelectedSounds = AllSounds.OrderBy(x => x.NameLoc.Get(language))
                    .ToList();
                break;
            case SortMode.Recent:
            case SortMode.Garbage:
            case SortMode.Template:
                SelectedSounds = SortEntities(AllSounds, sortBy).ToList();
                break;
            case SortMode.Unknown:
            case SortMode.Popular:
            default:
                return;
        }
    }

    /// <summary>
    /// Recent lists every anchor newest first, with no garbage or template filter. Garbage and
    /// Template fall to the default and leave the selection as it was.
    /// </summary>
    public void SortAnchors(SortMode sortBy = SortMode.Unknown)
    {
        switch (sortBy)
        {
            case SortMode.Recent:
                SelectedAnchors = AllAnchors.OrderByDescending(x => x.CreateDate)
                    .ToList();
                break;
            case SortMode.Alphabetical:
                SelectedAnchors = AllAnchors.OrderBy(x => x.Name)
                    .ToList();
                break;
            case SortMode.Unknown:
            case SortMode.Popular:
            default:
                return;
        }
    }

    /// <summary>
    /// Uses the same modes as SortAnchors, with names compared in the given language.
    /// </summary>
    public void SortAchievements(SortMode sortBy = SortMode.Unknown, Language language = Language.en)
    {
        switch (sortBy)
        {
            case SortMode.Recent:
                SelectedAchievements = AllAchievements.OrderByDescending(x => x.CreateDate)
                    .ToList();
                break;
            case SortMode.Alphabetical:
                SelectedAchievements = AllAchievements.OrderBy(x => x.NameLoc.Get(language))
                    .ToList();
                break;
            case SortMode.Unknown:
            case SortMode.Popular:
            default:
                return;
        }
    }

    /// <summary>
    /// Uses the same modes as SortAnchors, with names compared in the given language.
    /// </summary>
    public void SortAdditionalContent(SortMode sortBy = SortMode.Unknown, Language language = Language.en)
    {
        switch (sortBy)
        {
            case SortMode.Recent:
                SelectedAdditionalContent = AllAdditionalContent.OrderByDescending(x => x.CreateDate)
                    .ToList();
                break;
            case SortMode.Alphabetical:
                SelectedAdditionalContent = AllAdditionalContent.OrderBy(x => x.NameLoc.Get(language))
                    .ToList();
                break;
            case SortMode.Unknown:
            case SortMode.Popular:
            default:
                return;
        }
    }

    /// <summary>
    /// Follows the same rules as SortSounds, applied to outings.
    /// </summary>
    public void SortOutings(SortMode sortBy = SortMode.Unknown, Language language = Language.en)
    {
        switch (sortBy)
        {
            case SortMode.Alphabetical:
                SelectedOutings = AllOutings.OrderBy(x => x.NameLoc.Get(language))
                    .ToList();
                break;
            case SortMode.Recent:
            case SortMode.Garbage:
            case SortMode.Template:
                SelectedOutings = SortEntities(AllOutings, sortBy).ToList();
                break;
            case SortMode.Unknown:
            case SortMode.Popular:
            default:
                return;
        }
    }

    /// <summary>
    /// Uses the same modes as SortAnchors, ordering cities by Name.
    /// </summary>
    public void SortCities(SortMode sortBy = SortMode.Unknown)
    {
        switch (sortBy)
        {
            case SortMode.Recent:
                SelectedCities = AllCities.OrderByDescending(x => x.CreateDate)
                    .ToList();
                break;
            case SortMode.Alphabetical:
                SelectedCities = AllCities.OrderBy(x => x.Name)
                    .ToList();
                break;
            case SortMode.Unknown:
            case SortMode.Popular:
            default:
                return;
        }
    }

    /// <summary>
    /// Uses the same modes as SortAnchors, with names compared in the given language.
    /// </summary>
    public void SortLocations(SortMode sortBy = SortMode.Unknown, Language language = Language.en)
    {
        switch (sortBy)
        {
            case SortMode.Recent:
                SelectedLocations = AllLocations.OrderByDescending(x => x.CreateDate)
                    .ToList();
                break;
            case SortMode.Alphabetical:
                SelectedLocations = AllLocations.OrderBy(x => x.NameLoc.Get(language))
                    .ToList();
                break;
            case SortMode.Unknown:
            case SortMode.Popular:
            default:
                return;
        }
    }

    /// <summary>
    /// Uses the same modes as SortAnchors, with names compared in the given language.
    /// </summary>
    public void SortGatherings(SortMode sortBy = SortMode.Unknown, Language language = Language.en)
    {
        switch (sortBy)
        {
            case SortMode.Recent:
                SelectedGatherings = AllGatherings.OrderByDescending(x => x.CreateDate)
                    .ToList();
                break;
            case SortMode.Alphabetical:
                SelectedGatherings = AllGatherings.OrderBy(x => x.NameLoc.Get(language))
                    .ToList();
                break;
            case SortMode.Unknown:
            case SortMode.Popular:
            default:
                return;
        }
    }

    /// <summary>
    /// Shared filter for Recent, Garbage and Template. Recent keeps entries that are neither
    /// garbage nor template, while Garbage and Template keep entries with that flag, so a binned
    /// template appears under both. All three order by CreateDate, newest first. Other modes give
    /// an empty sequence, but the Sort callers pass only these three. The result is lazy, and the
    /// callers materialise it with ToList at once.
    /// </summary>
    private static IEnumerable<T> SortEntities<T>(List<T> allEntities, SortMode mode)
        where T : ICosmosEntity, ICosmosDate, IGarbage, ITemplate
    {
        return mode switch
        {
            SortMode.Recent => allEntities
                .Where(x => x is
                    {
                        IsGarbage: false, IsTemplate: false
                    })
                .OrderByDescending(x => x.CreateDate),
            SortMode.Garbage => allEntities
                .Where(x => x.IsGarbage)
                .OrderByDescending(x => x.CreateDate),
            SortMode.Template => allEntities
                .Where(x => x.IsTemplate)
                .OrderByDescending(x => x.CreateDate),
            SortMode.Unknown => Array.Empty<T>(),
            _ => Array.Empty<T>()
        };
    }
}
