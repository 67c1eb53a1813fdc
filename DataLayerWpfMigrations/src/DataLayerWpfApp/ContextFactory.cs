using CommonLibStandard;
using DataLayerInterface;

namespace DataLayerWpfApp
{
    /// <summary>
    /// Hands out a new repository on the program's database for each unit of work.
    /// </summary>
    public class ContextFactory : IContextFactory
    {
        private readonly ICommonLibLogger _logger;

        public ContextFactory(ICommonLibLogger logger)
        {
            _logger = logger;
        }

        public IShowdownRepository Create()
        {
            return new ShowdownRepository(_logger);
        }
    }
}
