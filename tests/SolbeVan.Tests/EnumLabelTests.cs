/*
 * Builds the resource localizers the pages read and checks that every member of each enum shown by
 * name has a key there. The key is the member's upper-cased name plus a modifier. For example,
 * Language.sv must have SV in EnumLocalization, and every ActiveDuration member also needs its
 * name followed by ADDITIONAL.
 */
using System.Reflection;
using Culture_Models.Models;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using SolbeVan.Client.Localization;
using SolbeVan.Client.Pages;
using Xunit;
using SharedConstants = SolbeVan.Client.Handlers.SharedConstants;

namespace SolbeVan.Tests;

/// <summary>
/// The labels that pages look up by an enum member's upper-cased name.
/// </summary>
public class EnumLabelTests
{
    [Fact]
    public void EveryMemberOfAnEnumShownByItsName_HasAnEntryInTheResourceItsLocalizerReads()
    {
        var factory = new ResourceManagerStringLocalizerFactory(Options.Create(new LocalizationOptions()), NullLoggerFactory.Instance);
        var enumLocalization = factory.Create(typeof(Account).Assembly.GetType("SolbeVan.Client.Localization.EnumLocalization")!);
        // EnumLocalization is looked up by full name in the assembly holding Account, and
        // ContentType, a non-public nested enum, through reflection.
        var shown = new (IStringLocalizer Loc, string Modifier, Type[] Enums)[]
        {
            // EnumSelection (ModeratedEdit adds "ADDITIONAL"), EnumSelectionCard, LangSelection, Account,
            // ModerationQueue and OnboardingVisitorContent.
            (enumLocalization, "", [typeof(AdditionalContentPage).GetNestedType("ContentType", BindingFlags.NonPublic)!,
                typeof(SharedConstants.SortMode), typeof(SharedConstants.Locations), typeof(SharedConstants.AnchorType),
                typeof(MapPointType), typeof(ResetInterval), typeof(ModeratedEntity.ActiveDuration), typeof(Language),
                typeof(ModeratedEntity.ModeratedStatus), typeof(ActivityContentType), typeof(AnchorType), typeof(Account.Sections)]),
            (enumLocalization, "ADDITIONAL", [typeof(ModeratedEntity.ActiveDuration)]),
            // AnchorCard.
            (factory.Create(typeof(GeneralLocalization)), "", [typeof(AnchorType)]),
        };

        // All missing keys are gathered, so a failure lists every one at once; ResourceNotFound
        // marks a key the resource lacks.
        Assert.Empty(shown.SelectMany(s => s.Enums.SelectMany(type => Enum.GetValues(type).Cast<object>())
            .Select(member => member.ToString()!.ToUpper() + s.Modifier).Where(key => s.Loc[key].ResourceNotFound)));
    }
}
