/*
 * Declares an empty internal ServiceApp class with no members.
 */
namespace TeltaDex.Modules.SubModules.Services.Models
{
    class ServiceApp
    {
    }
}
