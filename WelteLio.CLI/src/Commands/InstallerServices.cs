using WelteLio.CLI.Services;

namespace WelteLio.CLI.Commands;

/// <summary>
/// What a setup needs to install a <see cref="Models.Module"/> — the services
/// <see cref="SetupSteps.InstallFromAsync"/> builds its download target from.
/// Records, so two sets of services compare by value.
/// </summary>
internal sealed record InstallerServices(IHttpClientFactory HttpClientFactory,
                                         IStorageService Storage,
                                         IRegistryConfigService RegistryConfig,
                                         IModuleManifestService Manifest,
                                         ICliConfigService CliConfig);
