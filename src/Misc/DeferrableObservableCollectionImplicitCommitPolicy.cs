/*
 * Two-valued switch: implicit commit Allowed or Prohibited.
 */
namespace Lib.NetExtension.Misc
{
    public enum DeferrableObservableCollectionImplicitCommitPolicy
    {
        Allowed,
        Prohibited,
    }
}
