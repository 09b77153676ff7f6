/*
 * Declares an empty view model class with no state or behavior.
 */
namespace TeltaDex.Modules.SubModules.Apps.ViewModels;
public class HILTestNotSupportViewModel
{
}
