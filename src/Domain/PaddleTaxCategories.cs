/*
 * Turns a tax category enum value into the lowercase, hyphenated token that Paddle requests
 * expect. An unlisted value throws instead of sending an unknown token.
 */
using Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Paddle.Domain;

/// <summary>
/// For example, WebsiteHosting becomes "website-hosting". PaddleWire.Parse drops the hyphens and
/// matches letters ignoring case, so it would parse that token back to WebsiteHosting.
/// </summary>
internal static class PaddleTaxCategories
{
    /// <summary>The request token: lowercase with hyphens, unlike every status.</summary>
    public static string ToWire(PaddleTaxCategory category) => category switch
    {
        PaddleTaxCategory.Standard => "standard",
        PaddleTaxCategory.DigitalGoods => "digital-goods",
        PaddleTaxCategory.Saas => "saas",
        PaddleTaxCategory.WebsiteHosting => "website-hosting",
        PaddleTaxCategory.ProfessionalServices => "professional-services",
        PaddleTaxCategory.SoftwareProgrammingServices => "software-programming-services",
        PaddleTaxCategory.ImplementationServices => "implementation-services",
        PaddleTaxCategory.TrainingServices => "training-services",
        PaddleTaxCategory.Ebooks => "ebooks",
        _ => throw new ArgumentOutOfRangeException(nameof(category), category, "Unknown Paddle tax category."),
    };
}
