/*
 * Covers several small utilities. These are command-line switch lookup, NamedParameters text round
 * trips with typed reads, a base class that keeps property values in a storage context and raises
 * change notices, and a disposable base with a timed lock. Private test classes supply an
 * in-memory storage and minimal subclasses so each base class can be driven directly.
 */
using Lib.NetExtension.Misc;
using Lib.NetExtension.Misc.Params;

namespace Lib.NetExtension.Tests;

public class MiscTests
{
    [Fact]
    public void CommandLineHelperFindsSwitchesAndTheirValues()
    {
        // Switches match regardless of case and of the / or - prefix. The text after = is the
        // value.
        var helper = new CommandLineHelper(["app", "/Verbose", "-out=a.txt", "/empty="]);
        Assert.True(helper.FindSwitch("verbose"));
        Assert.True(helper.FindSwitch("out"));
        Assert.False(helper.FindSwitch("quiet"));
        Assert.Equal("a.txt", helper.GetSwitchValue("out"));
        Assert.Equal("", helper.GetSwitchValue("empty"));
        // A switch without = has no value and gives null, while one ending in = gives an empty
        // string.
        Assert.Null(helper.GetSwitchValue("verbose"));
        Assert.False(new CommandLineHelper().FindSwitch("no-such-switch"));
    }

    #region Named parameters

    public enum Level { Low, High }

    [Fact]
    public void NamedParametersReadBackFromTheirText()
    {
        var parameters = new NamedParameters { ["b"] = "x=y;z", ["k=1"] = 3, ["when"] = new DateTime(2020, 1, 2), ["none"] = null };
        var text = parameters.SerializeToString(skipNullParameters: true);
        // = and ; inside names and values are escaped as &#61; and &#59; so they are not read as
        // separators. skipNullParameters drops the null entry.
        Assert.Equal("b=x&#61;y&#59;z;k&#61;1=3;when=01/02/2020 00:00:00", text);
        // Without skipping, a null value is written with nothing after the =.
        Assert.Equal("a&#61;b=", new NamedParameters { ["a=b"] = null }.SerializeToString());

        var read = NamedParameters.DeserializeFromString(text);
        // The three entries come back with escapes undone, each readable in its original type.
        Assert.Equal(3, read.Count);
        Assert.Equal("x=y;z", read.GetString("b"));
        Assert.Equal(3, read.GetInt("k=1"));
        Assert.Equal(new DateTime(2020, 1, 2), read.GetDateTime("when", default));
    }

    [Fact]
    public void TypedReadsConvertOrFallBackToTheirDefaults()
    {
        // The entry with an empty name and the one without = are not kept, leaving six. bad keeps
        // its text but converts to nothing.
        var read = NamedParameters.DeserializeFromString("i=12;d=1.5;b=TRUE;u=7;e=high;bad=abc;=skipped;alone");
        // TRUE and high show that bool and enum parsing ignore case.
        Assert.Equal((12, 1.5, true, 7u, Level.High), (read.GetInt("i"), read.GetDouble("d"), read.GetBool("b"), read.GetUInt("u"), read.GetEnum("e", Level.Low)));
        Assert.Equal((1.5, Level.High), (read.GetDoubleOrNull("d"), read.GetEnumOrNull<Level>("e")));
        Assert.Equal(6, read.Count);

        // A failed conversion returns the given default instead of throwing; the OrNull forms
        // return null.
        Assert.Equal((-1, -1.0, true, 9u), (read.GetInt("bad", -1), read.GetDouble("bad", -1), read.GetBool("bad", true), read.GetUInt("bad", 9)));
        Assert.Equal(Level.Low, read.GetEnum("bad", Level.Low));
        Assert.Null(read.GetDoubleOrNull("bad"));
        Assert.Null(read.GetEnumOrNull<Level>("missing"));
        Assert.Null(read.GetDateTimeOrNull("bad"));
        Assert.Equal(DateTime.MinValue, read.GetDateTime("bad", DateTime.MinValue));
        Assert.Equal("dflt", read.GetString("missing", "dflt"));
        // A key present with a null value falls back to the default, just like a missing key.
        Assert.Equal("dflt", new NamedParameters { ["n"] = null }.GetString("n", "dflt"));
        Assert.Equal(4, new NamedParameters { ["n"] = null }.GetInt("n", 4));
    }

    #endregion

    #region Storable notification object

    private sealed class MemoryStorage : IStorageContext
    {
        /// <summary>
        /// A missing key leaves the out value at default and returns false.
        /// </summary>
        public Dictionary<string, object> Values { get; } = [];

        public void Store(string key, object value) => Values[key] = value;

        public bool GetValue<T>(string key, out T value)
        {
            var found = Values.TryGetValue(key, out var stored);
            value = found ? (T)stored : default;
            return found;
        }
    }

    private sealed class Preferences(IStorageContext storage) : StorableNotificationObject(storage)
    {
        public int Size
        {
            // Values are read and written under the property's name. The argument is what the
            // getter returns when nothing is stored.
            get => RestoreProperty(10);
            set => StoreProperty(value);
        }

        public string Theme
        {
            get => RestoreProperty("light");
            set => StoreProperty(value);
        }
    }

    [Fact]
    public void StorableObjectRestoresStoresAndNotifies()
    {
        var storage = new MemoryStorage();
        storage.Values["Theme"] = "dark";
        var preferences = new Preferences(storage);
        var changed = new List<string>();
        preferences.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        Assert.Equal((10, "dark"), (preferences.Size, preferences.Theme));
        // Reading a default does not write it back.
        Assert.False(storage.Values.ContainsKey("Size"));
        preferences.Size = 12;
        // Setting an equal value, whether stored or restored, raises no PropertyChanged, so only
        // one Size notice is recorded.
        preferences.Size = 12;
        preferences.Theme = "dark";
        Assert.Equal(12, storage.Values["Size"]);
        Assert.Equal(["Size"], changed);
        // A new object over the same storage sees 12.
        Assert.Equal(12, new Preferences(storage).Size);
    }

    #endregion

    #region Disposable object

    private sealed class Resource : DisposableObject
    {
        public int Disposals { get; private set; }

        /// <summary>
        /// Counts calls so the test can show the override runs once.
        /// </summary>
        protected override void Dispose(bool disposing) => Disposals++;

        public void Use() => CheckIsNotDisposed();

        public int Locked(Func<int> action) => ExecuteInDisposeLock(action);

        public void Locked(Action action, int timeout) => ExecuteInDisposeLock(action, timeout);
    }

    [Fact]
    public void DisposableObjectDisposesOnceAndThenRefusesUse()
    {
        var resource = new Resource();
        resource.Use();
        Assert.Equal(5, resource.Locked(() => 5));
        var ran = false;
        resource.Locked(() => ran = true, 100);
        Assert.True(ran);

        resource.Dispose();
        // The second Dispose does not reach the override again.
        resource.Dispose();
        Assert.True(resource.IsDisposed);
        Assert.Equal(1, resource.Disposals);
        Assert.Throws<ObjectDisposedException>(resource.Use);
    }

    [Fact]
    public void ExecuteInDisposeLockTimesOutWhileAnotherThreadHoldsTheLock()
    {
        var resource = new Resource();
        using var held = new ManualResetEventSlim();
        using var release = new ManualResetEventSlim();
        // The holder keeps the dispose lock until release is set, so the 50 ms call from this
        // thread ends in TimeoutException.
        var holder = Task.Run(() => resource.Locked(() => { held.Set(); release.Wait(); }, Timeout.Infinite));
        held.Wait();
        Assert.Throws<TimeoutException>(() => resource.Locked(() => { }, 50));
        release.Set();
        holder.Wait();
    }

    #endregion

    [Fact]
    public void BinDirectoryIsAnExistingFolder()
    {
        Assert.True(Directory.Exists(ApplicationExecutionContext.BinDirectory));
    }
}
