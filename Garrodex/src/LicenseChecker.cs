/*
 * Component over LicensePromptModel whose only field is an ILicenseService supplied by its
 * constructor.
 */
using Garrodex.MaxDb.Vss;

internal sealed class LicenseChecker : ComponentBase<LicensePromptModel>
{
    private readonly ILicenseService _licenseService;

    public LicenseChecker(ILicenseService licenseService)
    {
        _licenseService = licenseService;
    }
}
