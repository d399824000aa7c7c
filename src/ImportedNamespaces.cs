// Namespaces that some pages and cards import but take nothing from: RouteActivityEdit
// (View_Models), RouteActivityView (Messages), ExperiencePage (Pages.Forms), AchievementCard and
// AchievementStageCard (Pages.Admin). Declaring them lets those imports resolve.

namespace SolbeVan.Client.View_Models
{
}

namespace SolbeVan.Client.Messages
{
}

namespace SolbeVan.Client.Pages.Forms
{
}

namespace SolbeVan.Client.Pages.Admin
{
}
