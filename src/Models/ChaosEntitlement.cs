/*
 * Holds one licensing session's user, app, subscription and session ids, its start and last
 * heartbeat times, and whether it is a trial.
 */
using System;

namespace RalveZo.Licensing.DotNet.Models
{
    public class Session
    {
        public string user_id { get; set; }

        public int app_id { get; set; }

        public string subscription_id { get; set; }

        public string session_id { get; set; }

        public DateTime start_time { get; set; }

        public DateTime last_heartbeat { get; set; }

        public bool is_trial { get; set; }
    }
}
