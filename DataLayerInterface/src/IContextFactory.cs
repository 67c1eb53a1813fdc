/*
 * Declares a factory whose Create supplies a disposable IShowdownRepository.
 */
namespace DataLayerInterface
{

    public interface IContextFactory
    {
        IShowdownRepository Create();
    }
}
