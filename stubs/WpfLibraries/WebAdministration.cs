// Stand-in for Microsoft.Web.Administration (IIS application pools), which no registry here
// serves. IIS is a host program: this only keeps each pool's state for the process.
namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Starting,
        Started,
        Stopping,
        Stopped,
        Unknown
    }

    public class ApplicationPool
    {
        public ObjectState State { get; private set; } = ObjectState.Started;

        public ObjectState Start() => State = ObjectState.Started;

        public ObjectState Stop() => State = ObjectState.Stopped;
    }

    public class ApplicationPoolCollection
    {
        private static readonly Dictionary<string, ApplicationPool> Pools = new();

        public ApplicationPool this[string name]
        {
            get
            {
                lock (Pools)
                {
                    if (!Pools.TryGetValue(name, out var pool))
                    {
                        Pools[name] = pool = new ApplicationPool();
                    }
                    return pool;
                }
            }
        }
    }

    public sealed class ServerManager : IDisposable
    {
        public ApplicationPoolCollection ApplicationPools { get; } = new();

        public void Dispose()
        {
        }
    }
}
