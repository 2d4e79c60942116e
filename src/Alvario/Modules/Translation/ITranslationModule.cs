/*
 * Marker contract with no members of its own; only the lifecycle calls from IModule apply.
 */
using Alvario.Modules.Core;

namespace Alvario.Modules.Translation
{
    public interface ITranslationModule : IModule
    {
    }
}
