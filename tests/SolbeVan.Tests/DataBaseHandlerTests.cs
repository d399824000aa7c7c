/*
 * Exercises DataBaseHandler directly, with no page, against a StubServer that is created for each
 * test and disposed after it. Every handler from HandlerFor shares that server, so two handlers
 * act as two editors: one sees or is refused by the other's saves. The tests cover version
 * conflicts, two-step garbage deletion, the load cache, sorting and search, file uploads and the
 * size refusal. They also check that concrete subclasses come back as their own types.
 */
using System.Net;
using Culture_Models.Models;
using SolbeVan.Client.Models;
using Xunit;
using static SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Tests;

/// <summary>
/// The rules every page rests on, through DataBaseHandler, HTTP and the stand-in server.
/// </summary>
public class DataBaseHandlerTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own server; the static
    /// cache and CacheStatus are still shared.
    /// </summary>
    private readonly StubServer _server = new();

    public void Dispose() => _server.Dispose();

    [Fact]
    public async Task SaveNewThenUpdate_RefusesAnOlderCopyWithConflict()
    {
        var ada = _server.HandlerFor(StubServer.Admin);
        var city = new City { Name = "Gothenburg" };
        // The flag marks a first save, and the same city can then be saved again as an update.
        Assert.True((await ada.SyncCosmosEntity(city, true)).Result);
        Assert.True((await ada.SyncCosmosEntity(city)).Result);

        // A second editor loads the saved city, then the first one saves a change.
        var bo = _server.HandlerFor(StubServer.Admin);
        // This copy is read before the first handler's rename, so it holds the older version.
        var stale = (await bo.GetCityFromServerById(city.Id))!;
        city.Name = "Göteborg";
        Assert.True((await ada.SyncCosmosEntity(city)).Result);

        stale.Name = "Gbg";
        // Saving the stale copy is refused with 409 Conflict, and the server keeps Göteborg.
        var refused = await bo.SyncCosmosEntity(stale);

        Assert.False(refused.Result);
        Assert.Equal(HttpStatusCode.Conflict, refused.StatusCode);
        Assert.Equal("Göteborg", (await bo.GetCityFromServerById(city.Id))!.Name);
    }

    [Fact]
    public async Task Garbage_FirstToTheBinThenDeletedAndTakenOutOfItsCities()
    {
        var handler = _server.HandlerFor(StubServer.Admin);
        var experience = new Experience { IsActive = true, IsDevelopment = true };
        experience.NameLoc[Language.en] = "Harbour walk";
        await handler.SyncCosmosEntity(experience, true);
        // The city lists the experience, so deleting the experience must take it out of the city
        // too.
        var city = new City { Name = "Malmö", Experiences = { new CityItem { Id = experience.Id } } };
        await handler.SyncCosmosEntity(city, true);
        // Loading both kinds fills the handler's lists, which the final checks read.
        await handler.Load(CosmosEntityType.City, CosmosEntityType.Experience);

        // The first call only bins: the entity stays stored but is flagged as garbage and switched
        // off both live and in development.
        await handler.GarbageCosmosEntity(experience);

        var binned = (await handler.GetExperienceFromServerById(experience.Id))!;
        Assert.True(binned.IsGarbage);
        Assert.False(binned.IsActive);
        Assert.False(binned.IsDevelopment);

        // Called again on a binned entity, the same method deletes it for good and reports
        // success.
        Assert.True((await handler.GarbageCosmosEntity(experience)).Result);

        Assert.Null(await handler.GetExperienceFromServerById(experience.Id));
        Assert.DoesNotContain(handler.AllExperiences, e => e.Id == experience.Id);
        Assert.Empty((await handler.GetCityFromServerById(city.Id))!.Experiences);
    }

    [Fact]
    public async Task Load_KeepsTheCacheUntilItIsStale()
    {
        var handler = _server.HandlerFor(StubServer.Admin);
        await handler.Load(CosmosEntityType.City);
        // Nothing is stored yet, and this empty list is what the cache now holds.
        Assert.Empty(handler.AllCities);

        await _server.HandlerFor(StubServer.Admin).SyncCosmosEntity(new City { Name = "Lund" }, true);
        await handler.Load(CosmosEntityType.Cities);
        // The city another handler saved does not appear, because the cached list is served again.
        Assert.Empty(handler.AllCities);

        // Marking the City cache stale makes the next Load go to the server and pick up Lund.
        CacheStatus.Set<City>(false);
        await handler.Load(CosmosEntityType.City);
        Assert.Equal("Lund", Assert.Single(handler.AllCities).Name);
    }

    [Fact]
    public async Task SortAndSearch_WorkOnTheLoadedList()
    {
        var handler = _server.HandlerFor(StubServer.Admin);
        foreach (var name in new[] { "Uppsala", "Kiruna", "Umeå" })
        {
            // No Load is called, and the test relies on cities saved through this handler already
            // being in its lists.
            await handler.SyncCosmosEntity(new City { Name = name }, true);
        }

        // Umeå precedes Uppsala because m sorts before p.
        handler.SortCities(SortMode.Alphabetical);
        Assert.Equal(new[] { "Kiruna", "Umeå", "Uppsala" }, handler.SelectedCities.Select(c => c.Name));

        // Recent puts Umeå, the last one saved, first.
        handler.SortCities(SortMode.Recent);
        Assert.Equal("Umeå", handler.SelectedCities[0].Name);

        // The search matches "upp" whatever the case, so only Uppsala is selected.
        handler.SearchCities("upp");
        Assert.Equal("Uppsala", Assert.Single(handler.SelectedCities).Name);
    }

    [Fact]
    public async Task Uploads_StoreTheFileAndItsUrlOnTheEntity()
    {
        var handler = _server.HandlerFor(StubServer.Admin);
        var http = _server.HttpFor(StubServer.Admin);
        var experience = new Experience();
        // The bytes are arbitrary; the test only checks that they come back unchanged from the URL
        // set on the entity.
        var image = new byte[] { 137, 80, 78, 71, 1, 2, 3 };

        // A Small480 upload sets the portrait URL, which is read back through the signed-in HTTP
        // client.
        await handler.UploadPrimaryImageGeneric(experience, new PickedFile("cover.png", "image/png", image),
            ImageUrls.ImageType.Small480, null, null);

        Assert.Equal(image, await http.GetByteArrayAsync(experience.ImageUrls.Portrait));

        var sound = new Sound();
        var audio = new byte[] { 73, 68, 51, 4 };
        // A sound is filed per language, so the file name and URL are stored under the sv key.
        await handler.UploadSoundGeneric(sound, new PickedFile("guide.mp3", "audio/mpeg", audio), Language.sv, null);

        Assert.Equal("guide.mp3", sound.FileNameLoc[Language.sv]);
        Assert.Equal(audio, await http.GetByteArrayAsync(sound.UrlLoc[Language.sv]));
    }

    [Fact]
    public async Task UploadSound_RefusesAFileOverSixMebibytesBeforeSending()
    {
        var handler = _server.HandlerFor(StubServer.Admin);
        SoundUrlRequestResponse? error = null;
        var sound = new Sound();

        // 6 * 1024 * 1024 + 1 is 6,291,457 bytes, one over 6 MiB, so the callback gets 415 and no
        // URL is set.
        await handler.UploadSoundGeneric(sound, new PickedFile("long.mp3", "audio/mpeg", new byte[6 * 1024 * 1024 + 1]),
            Language.en, (response, _) => error = response);

        Assert.Equal(HttpStatusCode.UnsupportedMediaType, error!.StatusCode);
        Assert.Empty(sound.UrlLoc);
    }

    [Fact]
    public async Task ConcreteTypes_SurviveASaveAndALoad()
    {
        var handler = _server.HandlerFor(StubServer.Admin);
        await handler.SyncCosmosEntity(new ActivityTypeContent(), true);
        await handler.SyncCosmosEntity(new RouteActivityContent(), true);
        var sound = new Sound();
        // MakeModeratedCopy stores the sound as a moderated entity, which the reader finds below.
        var copy = await handler.MakeModeratedCopy(sound);

        var reader = _server.HandlerFor(StubServer.Admin);
        // The cache is reset so that the second handler's Load reads both kinds from the server.
        StubServer.ResetCache();
        await reader.Load(CosmosEntityType.AdditionalContent, CosmosEntityType.ModeratedEntity);

        // Each item comes back as its own subclass rather than the base type; ordering by type
        // name keeps the check independent of load order.
        Assert.Equal(new[] { typeof(ActivityTypeContent), typeof(RouteActivityContent) },
            reader.AllAdditionalContent.Select(c => c.GetType()).OrderBy(t => t.Name));
        Assert.Equal(sound.Id, Assert.Single(await reader.FilterModeratedContent<Sound>()).Id);
        Assert.True(copy.Result);
    }
}
