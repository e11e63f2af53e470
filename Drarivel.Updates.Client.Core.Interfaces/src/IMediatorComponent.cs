using Drarivel.Updates.Client.Domain.Parameters;

namespace Drarivel.Updates.Client.Core.Interfaces
{
    /// <summary>
    /// A component the mediator creates and wakes.
    /// </summary>
    public interface IMediatorComponent
    {
        void WakeUp(IMediator mediator, SystemParameters configuration);
        void AllComponentsHaveWakenUp();
        void Shutdown();
    }
}
