/*
 * WaitIfOfflineAsync returns at once when a network is available; otherwise it waits for the next
 * report of one coming online, or for cancellation.
 */
using System.Net.NetworkInformation;

namespace JalviTix.Helpers;

public static class ConnectivityHelper
{
    public static Task WaitIfOfflineAsync(CancellationToken ct) =>
        NetworkInterface.GetIsNetworkAvailable() ? Task.CompletedTask : WaitForNextOnlineAsync(ct);

    // Completes on the next change to online, not on the current state.
    public static Task WaitForNextOnlineAsync(CancellationToken ct)
    {
        // Keeps awaiting code from running inside the network event handler or the cancellation
        // callback.
        var online = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        NetworkAvailabilityChangedEventHandler handler = (_, e) =>
        {
            if (e.IsAvailable) online.TrySetResult();
        };
        NetworkChange.NetworkAvailabilityChanged += handler;
        var registration = ct.Register(() => online.TrySetCanceled(ct));
        // Runs on completion or cancellation alike, detaching the handler and disposing the token
        // registration.
        online.Task.ContinueWith(_ =>
        {
            NetworkChange.NetworkAvailabilityChanged -= handler;
            registration.Dispose();
        }, TaskScheduler.Default);
        return online.Task;
    }
}
