/*
 * Declares an empty thermocouple input settings view model class.
 */
namespace PrisaDex.Zenneria.OptionCards.ViewModels;

public class Ls346ThermocoupleInputSettingsViewModel
{
}
