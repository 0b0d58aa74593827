/*
 * A service contract with two cancellable async steps: handling a request, and handling a result
 * object together with synchronization-done arguments.
 */
using System.Threading;
using System.Threading.Tasks;

namespace VelnoRio.Mobile.SupplierApp.Services
{
    public interface IService
    {
        System.Threading.Tasks.Task HandleRequest(CancellationToken token);
        System.Threading.Tasks.Task HandleResult(object result, SynchronizationDoneMessageArgs args, CancellationToken token);
    }
}
