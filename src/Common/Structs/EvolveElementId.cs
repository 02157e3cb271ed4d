/*
 * A value type that wraps an int id, with equality, hash code and ordering all taken from Id
 * alone; ToString gives the plain decimal number, the same text the JSON converter writes.
 */
namespace RalveZo.Common.Structs
{
    public struct EvolveElementId : System.IComparable<EvolveElementId>
    {
        readonly int _id;

        public int Id => _id;


        public EvolveElementId(int id)
        {
            _id = id;
        }


        public override string ToString()
        {
            return Id.ToString();
        }
        public override bool Equals(object obj)
        {
            if (obj is EvolveElementId)
            {
                var item = (EvolveElementId)obj;
                return Equals(item);
            }
            return false;
        }

        public bool Equals(EvolveElementId other)
        {
            return this.Id == other.Id; ;
        }

        public override int GetHashCode()
        {

            // The hash is the id itself, which stays consistent with Equals because both use only
            // Id.
            return this.Id;

        }

        public int CompareTo(EvolveElementId other)
        {
            return this.Id.CompareTo(other.Id);
        }
    }
}
