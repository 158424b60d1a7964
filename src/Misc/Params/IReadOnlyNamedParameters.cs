namespace Lib.NetExtension.Misc.Params;

/// <summary>
/// Read-only parameters looked up by name.
/// </summary>
public interface IReadOnlyNamedParameters : IReadOnlyDictionary<string, object>
{
}
