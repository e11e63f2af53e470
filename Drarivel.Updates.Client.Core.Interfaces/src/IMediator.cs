namespace Drarivel.Updates.Client.Core.Interfaces
{
    /// <summary>
    /// Hands out the components by their interface.
    /// </summary>
    public interface IMediator
    {
        T Get<T>() where T : class;
    }
}
