/*
 * Lists Paddle's tax categories as an internal enum; numbering starts at 1, so the default value 0
 * names no member.
 */
namespace Renrelia.Hostpanel.Plugins.Paddle.Domain.Enums;

/// <summary>
/// Paddle's tax categories.
/// </summary>
internal enum PaddleTaxCategory
{
    Unknown = 1,
    Standard = 2,
    DigitalGoods = 3,
    Saas = 4,
    WebsiteHosting = 5,
    ProfessionalServices = 6,
    SoftwareProgrammingServices = 7,
    ImplementationServices = 8,
    TrainingServices = 9,
    Ebooks = 10,
}
