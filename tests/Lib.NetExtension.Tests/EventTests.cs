/*
 * Tests the strong Event and the WeakReferencedEvent with three handler kinds: (sender, string),
 * (sender, EventArgs) and parameterless. Strong events keep each handler once, report a throwing
 * handler to UnhandledExceptionSink and go on, and apply adds made during a raise from the next
 * raise. Weak events also serve static handlers, skip collected targets and refuse closures. The
 * event bags and EventSink are checked last.
 */
using System.Runtime.CompilerServices;
using Lib.NetExtension.Misc;
using Lib.NetExtension.Misc.Events;

namespace Lib.NetExtension.Tests;

public class Listener
{
    /// <summary>
    /// Static so that calls reaching an already collected Listener could still be counted.
    /// </summary>
    public static int Collected;
    /// <summary>
    /// Static handlers write here; the list is shared by all tests, so only one test adds to it.
    /// </summary>
    public static List<object> StaticCalls = [];

    public List<object> Calls { get; } = [];

    public void OnTyped(object sender, string args) => Calls.Add(args);

    public void OnPlain(object sender, EventArgs args) => Calls.Add(args);

    public void OnAction() => Calls.Add("action");

    public void OnFail(object sender, string args) => throw new InvalidOperationException("handler " + args);

    public void OnCollected(object sender, string args) => Interlocked.Increment(ref Collected);

    public static void OnStaticTyped(object sender, string args) => StaticCalls.Add(args);

    public static void OnStaticPlain(object sender, EventArgs args) => StaticCalls.Add(args);

    public static void OnStaticAction() => StaticCalls.Add("action");
}

public class EventTests
{
    [Fact]
    public void StrongEventCallsEachKindOfHandlerUntilRemoved()
    {
        var ev = new Event<string>();
        var listener = new Listener();
        ev.Add(listener.OnTyped);
        ev.AddAction(listener.OnAction);
        ev.AddAction(listener.OnPlain);
        // Adding the same handler twice keeps it once, so "x" appears only once in the calls.
        ev.Add(listener.OnTyped);
        Assert.True(ev.HasSubscribers);

        ev.Raise(this, "x");
        // The string args do not fit OnPlain's EventArgs parameter, so it receives
        // EventArgs.Empty.
        Assert.Equal(["x", "action", EventArgs.Empty], listener.Calls);

        ev.Remove(listener.OnTyped);
        ev.RemoveAction(listener.OnAction);
        ev.RemoveAction(listener.OnPlain);
        Assert.False(ev.HasSubscribers);
    }

    [Fact]
    public void RemoveInstanceDropsAllItsHandlersAndClearDropsTheRest()
    {
        var ev = new Event<string>();
        var first = new Listener();
        var second = new Listener();
        ev.Add(first.OnTyped);
        ev.AddAction(first.OnAction);
        ev.Add(second.OnTyped);

        // Casting to object picks the overload that removes every handler bound to that instance.
        ev.Remove((object)first);
        ev.Raise(this, "x");
        Assert.Empty(first.Calls);
        Assert.Equal(["x"], second.Calls);

        ev.Clear();
        Assert.False(ev.HasSubscribers);
    }

    [Fact]
    public void AFailingHandlerIsReportedAndTheOthersStillRun()
    {
        var ev = new Event<string>();
        var listener = new Listener();
        ev.Add(listener.OnFail);
        ev.Add(listener.OnTyped);
        var reported = new List<ExceptionEventArgs>();
        Action<object, ExceptionEventArgs> sink = (catcher, e) =>
        {
            // The sink is static, so only reports whose catcher is this event are kept.
            if (catcher == ev)
                reported.Add(e);
        };
        UnhandledExceptionSink.ExceptionOccurred += sink;
        try
        {
            ev.Raise(this, "x");
        }
        finally
        {
            UnhandledExceptionSink.ExceptionOccurred -= sink;
        }

        Assert.Equal(["x"], listener.Calls);
        Assert.Equal("handler x", Assert.Single(reported).Exception.Message);
        // ExceptionSource is the failing handler's target.
        Assert.Same(listener, reported[0].ExceptionSource);
    }

    [Fact]
    public void AHandlerAddedDuringARaiseIsCalledFromTheNextRaise()
    {
        var ev = new Event<string>();
        var late = new Listener();
        var calls = 0;
        var adder = new Adder(() =>
        {
            calls++;
            // Add, remove by instance, add again: the net effect is one subscription, and none of
            // it reaches the raise already running.
            ev.Add(late.OnTyped);
            ev.Remove((object)late);
            ev.Add(late.OnTyped);
        });
        ev.AddAction(adder.Run);

        ev.Raise(this, "first");
        Assert.Empty(late.Calls);
        ev.Raise(this, "second");
        // The second raise re-adds the same handler, which is kept once, so "second" appears once.
        Assert.Equal(["second"], late.Calls);
        Assert.Equal(2, calls);
    }

    /// <summary>
    /// Wraps the callback in a named instance method for AddAction.
    /// </summary>
    private sealed class Adder(Action action)
    {
        public void Run() => action();
    }

    [Fact]
    public void WeakEventCallsInstanceAndStaticHandlersOfEachKind()
    {
        var ev = new WeakReferencedEvent<string>();
        var listener = new Listener();
        ev.Add(listener.OnTyped);
        ev.AddAction(listener.OnPlain);
        ev.AddAction(listener.OnAction);
        ev.Add(Listener.OnStaticTyped);
        ev.AddAction(Listener.OnStaticPlain);
        ev.AddAction(Listener.OnStaticAction);
        ev.Raise(this, "x");
        // Handlers run in the order they were added, static ones included.
        Assert.Equal(["x", EventArgs.Empty, "action"], Listener.StaticCalls);
        Assert.Equal(["x", EventArgs.Empty, "action"], listener.Calls);

        ev.Remove(listener.OnTyped);
        ev.RemoveAction(listener.OnPlain);
        ev.RemoveAction(listener.OnAction);
        ev.Remove(Listener.OnStaticTyped);
        ev.RemoveAction(Listener.OnStaticPlain);
        ev.RemoveAction(Listener.OnStaticAction);
        Assert.False(ev.HasSubscribers);
    }

    [Fact]
    public void ACollectedWeakSubscriberIsNoLongerCalled()
    {
        var ev = new WeakReferencedEvent<string>();
        var kept = new Listener();
        ev.Add(kept.OnTyped);
        // Subscribing in a NoInlining method leaves no reference to the new Listener in this
        // frame, so the collections below can reclaim it.
        SubscribeTemporaryListener(ev);
        GC.Collect();
        GC.WaitForPendingFinalizers();
        // Collect, wait for finalizers, then collect again, so objects freed by finalizers are
        // gone as well.
        GC.Collect();

        ev.Raise(this, "x");
        // The forwarder found the target collected and skipped the call.
        Assert.Equal(0, Listener.Collected);
        Assert.Equal(["x"], kept.Calls);
        // Keeps kept reachable until after the raise, so only the temporary listener can be
        // collected.
        GC.KeepAlive(kept);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void SubscribeTemporaryListener(WeakReferencedEvent<string> ev) => ev.Add(new Listener().OnCollected);

    [Fact]
    public void WeakEventRefusesALambdaWithAClosure()
    {
        var ev = new WeakReferencedEvent<string>();
        var count = 0;
        // Both lambdas capture count, so they live on a compiler-generated class, and the
        // forwarder refuses them.
        Assert.Throws<ArgumentException>(() => ev.AddAction(() => count++));
        Assert.Throws<ArgumentException>(() => ev.Add((_, _) => count++));
    }

    [Fact]
    public void WeakEventBagsHandTheRaisedArgsOn()
    {
        var listener = new Listener();
        var args = new UnhandledExceptionEventArgs("e", false);
        var bag = new WeakReferencedEventBag();
        // Raising an empty bag does nothing, and Add(null) is accepted without effect.
        bag.Raise(this, args);
        bag.Add(listener.OnPlain);
        bag.Add(null);
        bag.Raise(this, args);
        bag.Remove(listener.OnPlain);
        bag.Raise(this, args);
        // UnhandledExceptionEventArgs is an EventArgs, so OnPlain gets the raised instance, not
        // EventArgs.Empty.
        Assert.Equal([args], listener.Calls);

        var typedBag = new WeakReferencedEventBag<string>();
        typedBag.Add(listener.OnTyped);
        typedBag.Raise(this, "x");
        typedBag.Remove(listener.OnTyped);
        typedBag.Raise(this, "y");
        Assert.Equal([args, "x"], listener.Calls);
    }

    [Fact]
    public void EventSinkKeepsTheNewestArgsUntilDisposed()
    {
        var ev = new Event<string>();
        var added = 0;
        var sink = new EventSink<string>(ev, maxItemsInList: 2);
        sink.OnAdded += (_, _) => added++;
        ev.Raise(this, "a");
        ev.Raise(this, "b");
        ev.Raise(this, "c");
        // With room for two items, "a" is dropped and the newest two are kept.
        Assert.Equal(["b", "c"], sink.ReceivedEventArgs.Execute(x => x.ToArray()));
        // OnAdded still fires for all three, including the one later dropped.
        Assert.Equal(3, added);

        sink.Dispose();
        // A second Dispose is harmless.
        sink.Dispose();
        ev.Raise(this, "d");
        Assert.Equal(2, sink.ReceivedEventArgs.Execute(x => x.Count));
        // Dispose unsubscribed the sink, so the event has no subscribers left and "d" is not
        // recorded.
        Assert.False(ev.HasSubscribers);
    }
}
