/*
 * Event handle that can also report whether it has subscribers and raise itself.
 */
namespace Lib.NetExtension.Misc.Events
{
    public interface IEventRaiseable<TEventArgs> : IEvent<TEventArgs>, IEventBase
    {
        bool HasSubscribers { get; }

        void Raise(object sender, TEventArgs e);
    }
}
