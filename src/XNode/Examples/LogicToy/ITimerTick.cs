/*
 * Contract for nodes that advance by an elapsed-time step through Tick.
 */
namespace XNode.Examples.LogicToy {
    public interface ITimerTick {
        void Tick(float timeDelta);
    }
}
