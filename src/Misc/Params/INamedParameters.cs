/*
 * Writable named parameters: a settable indexer hides the read-only one, and Remove is added.
 */
namespace Lib.NetExtension.Misc.Params
{
    public interface INamedParameters : IReadOnlyNamedParameters
    {
        new object this[string key] { get; set; }

        bool Remove(string name);
    }
}
