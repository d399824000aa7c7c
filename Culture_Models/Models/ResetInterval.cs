/*
 * The period an Achievement's ResetInterval holds; None comes first, so it is the default.
 */
namespace Culture_Models.Models;

public enum ResetInterval
{
    None,
    Daily,
    Weekly,
    Monthly
}
