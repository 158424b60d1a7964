/*
 * Key-value store: Store saves a value, and GetValue reports success and yields the value.
 */
namespace Lib.NetExtension.Misc
{
    public interface IStorageContext
    {
        void Store(string key, object value);

        bool GetValue<T>(string key, out T value);
    }
}
