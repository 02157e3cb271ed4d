/*
 * Describes one entitlement record as nested plain objects. Owner, manager and user each wrap a
 * User that holds only a uuid, the resource ties the entitlement to an app id and license type,
 * and the start and end dates are Timestamp pairs.
 */
namespace RalveZo.Licensing.DotNet.Models
{
    public class ChaosEntitlement
    {
        public Metadata metadata { get; set; }

        public string id { get; set; }

        public Owner owner { get; set; }

        public Manager manager { get; set; }

        public UserWrapper user { get; set; }

        public Resource resource { get; set; }

        public int quantity { get; set; }

        public Timestamp start_date { get; set; }

        public Timestamp end_date { get; set; }

        /// <summary>
        /// A subscription_id also appears in Metadata, and nothing here keeps the two values in
        /// step.
        /// </summary>
        public string subscription_id { get; set; }

        public int usage { get; set; }

        public int pool_id { get; set; }

        public int disabled { get; set; }
    }

    public class Metadata
    {
        public string product_code { get; set; }

        public string unit_type { get; set; }

        public string order_reference { get; set; }

        public string subscription_id { get; set; }
    }

    public class Owner
    {
        public User user { get; set; }
    }

    public class Manager
    {
        public User user { get; set; }
    }

    public class UserWrapper
    {
        public User user { get; set; }
    }

    public class User
    {
        public string uuid { get; set; }
    }

    public class Resource
    {
        public int app_id { get; set; }

        public int lic_type { get; set; }

        public string usage_type { get; set; }
    }

    public class Timestamp
    {
        /// <summary>
        /// The seconds value is a string while nanos is an int, so any date arithmetic has to parse
        /// seconds first.
        /// </summary>
        public string seconds { get; set; }

        public int nanos { get; set; }
    }
}
