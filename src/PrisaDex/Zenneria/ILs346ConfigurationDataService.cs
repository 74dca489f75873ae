using PrisaDex.Zenneria.Enums;
using System.Collections.Generic;

namespace PrisaDex.Zenneria;

/// <summary>
///     Manages loading configuration files between The Zenneria and the Controller application.
/// </summary>
public interface ILs346ConfigurationDataService
{
    /// <summary>
    ///     Gets the file extension of the configuration files.
    /// </summary>
    string FileExtension { get; }

    /// <summary>
    ///     Returns a list containing the names of the configuration file names without the file extension.
    /// </summary>
    List<string> AvailableConfigurationFiles { get; }

    /// <summary>
    ///     Attempts to load the configuration file choses by the user.
    /// </summary>
    /// <param name="fileName">
    ///     The file name to be loaded that is stored in <see cref="AvailableConfigurationFiles"/> without the file extension.
    /// </param>
    /// <returns>The <see cref="Ls346Settings"/> from the configuration file.</returns>
    Ls346Settings LoadConfigurationFile(string fileName);
}
