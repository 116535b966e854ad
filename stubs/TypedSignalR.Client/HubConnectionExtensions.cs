// Stand-in for the TypedSignalR.Client package, which no registry here serves: typed hub calls
// and typed client handlers over a HubConnection, matched by method name.
using System.Reflection;
using Microsoft.AspNetCore.SignalR.Client;

namespace TypedSignalR.Client;

public static class HubConnectionExtensions
{
    /// <summary>A T whose every method invokes the hub method of the same name.</summary>
    public static T CreateHubProxy<T>(this HubConnection connection) where T : class
    {
        var proxy = DispatchProxy.Create<T, HubProxy>();
        ((HubProxy)(object)proxy).Connection = connection;
        return proxy;
    }

    /// <summary>Lets the server call each method of T on the receiver; dispose to remove them.</summary>
    public static IDisposable Register<T>(this HubConnection connection, T receiver) where T : class
    {
        var handlers = typeof(T).GetMethods()
            .Select(method => connection.On(
                method.Name,
                method.GetParameters().Select(p => p.ParameterType).ToArray(),
                (args, _) => (Task)method.Invoke(receiver, args)!,
                receiver))
            .ToList();
        return new Registration(handlers);
    }

    public class HubProxy : DispatchProxy
    {
        internal HubConnection Connection { get; set; } = null!;

        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
        {
            var method = targetMethod!;
            if (!method.ReturnType.IsGenericType)
            {
                return Connection.InvokeCoreAsync(method.Name, args ?? []);
            }

            var resultType = method.ReturnType.GetGenericArguments()[0];
            var result = Connection.InvokeCoreAsync(method.Name, resultType, args ?? []);
            return typeof(HubProxy).GetMethod(nameof(Cast), BindingFlags.NonPublic | BindingFlags.Static)!
                .MakeGenericMethod(resultType)
                .Invoke(null, [result]);
        }

        private static async Task<TResult> Cast<TResult>(Task<object?> task) => (TResult)(await task)!;
    }

    private sealed class Registration(List<IDisposable> handlers) : IDisposable
    {
        public void Dispose() => handlers.ForEach(h => h.Dispose());
    }
}
