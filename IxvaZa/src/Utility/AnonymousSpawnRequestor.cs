/*
 * A process-wide queue that matches pending spawn requests to registered handlers each time Update
 * is called. Handlers are visited in list order, and each one is offered the remaining requests in
 * order. A handler takes at most one request, the first it accepts, and that request is removed
 * before the next handler is tried.
 */
using System.Collections.Generic;

namespace IxvaZa.Utility
{
    public class AnonymousSpawnRequestor
    {
        private static readonly AnonymousSpawnRequestor _instance = new AnonymousSpawnRequestor();

        public static AnonymousSpawnRequestor Instance => _instance;

        public List<IAnonymousSpawnHandler> SpawnHandlers = new List<IAnonymousSpawnHandler>();
        public List<SpawnRequest> SpawnRequests = new List<SpawnRequest>();
        private List<SpawnRequest> RemoveList = new List<SpawnRequest>();
        public void Update()
        {
            foreach (var handler in this.SpawnHandlers)
            {
                foreach (var request in this.SpawnRequests)
                {
                    // Break after the first success, so one handler consumes at most one request
                    // per Update.
                    bool success = handler.HandleSpawn(request.Type, request.Pos, request.Params, request.BaddieData);

                    if (success)
                    {
                        // remove from queue
                        this.RemoveList.Add(request);
                        break;
                    }
                }

                // Removal is deferred until after the loop, because changing SpawnRequests inside
                // its own foreach would throw InvalidOperationException.
                foreach (var item in this.RemoveList)
                {
                    this.SpawnRequests.Remove(item);
                }
                this.RemoveList.Clear();
            }
        }
    }
}
