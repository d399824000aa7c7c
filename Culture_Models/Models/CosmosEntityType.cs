namespace Culture_Models.Models;

/// <summary>
/// The stored entity kinds that DataBaseHandler.Load fetches. The pages also name a kind by a
/// plural or another word for it; those names are aliases of the kind whose data the page reads.
/// </summary>
public enum CosmosEntityType
{
    Unknown,
    Achievement,
    AdditionalContent,
    Anchor,
    Business,
    City,
    Gathering,
    Experience,
    Location,
    ModeratedEntity,
    Outing,
    Sound,
    Team,
    WalkingTour,
    UserClaims,
    UserData,

    Item = Achievement,
    Bounty = Achievement,
    Content = AdditionalContent,
    AdditionalContents = AdditionalContent,
    Heading = AdditionalContent,
    Activity = AdditionalContent,
    Activities = AdditionalContent,
    ActivityType = AdditionalContent,
    Materials = AdditionalContent,
    General = AdditionalContent,
    Anchors = Anchor,
    BusinessSiteLocation = Business,
    Cities = City,
    AllCity = City,
    CityRequest = City,
    Country = City,
    Questionnaire = City,
    Language = City,
    Experiences = Experience,
    Locations = Location,
    Moderated = ModeratedEntity,
    ModerationExperience = ModeratedEntity,
    Outings = Outing,
    Dynamic = Outing,
    Sounds = Sound,
    User = UserClaims,
    OnboardingProgress = UserData,
    OnboardingData = UserData,
    Onboarding = UserData,
    Visitor = UserData,
    VisitorProgress = UserData,
    ResidentProgress = UserData
}
