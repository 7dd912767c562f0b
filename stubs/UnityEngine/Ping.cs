// Stand-in for UnityEngine.Ping: a real ICMP echo in the background; time in ms, -1 on failure.
namespace UnityEngine
{
    public sealed class Ping
    {
        volatile bool done;
        volatile int ms = -1;

        public Ping(string address)
        {
            var p = new System.Net.NetworkInformation.Ping();
            try {
                p.SendPingAsync(address, 4000).ContinueWith(t => {
                    if (t.Status == System.Threading.Tasks.TaskStatus.RanToCompletion && t.Result.Status == System.Net.NetworkInformation.IPStatus.Success)
                        ms = (int)t.Result.RoundtripTime;
                    done = true;
                    p.Dispose();
                });
            } catch (System.Exception) {
                done = true;
            }
        }

        public bool isDone { get { return done; } }
        public int time { get { return ms; } }
    }
}
