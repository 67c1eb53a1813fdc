/*
 * Adds a task-returning execution method to the standard ICommand contract.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace PokerShowdown
{
   public interface IAsyncCommand : ICommand
   {
      Task ExecuteAsync(object parameter);
   }
}
