/*
 * Treats two members as equal when their Key values are equal.
 */
using System.Collections.Generic;

namespace MonitoringInput.Distribute
{
    public class MemberKeyComparer : IEqualityComparer<Member>
    {
        public bool Equals(Member x, Member y)
        {
            return x.Key == y.Key;
        }

        public int GetHashCode(Member obj)
        {
            // Every member gets the same hash code, so hashed lookups compare each pair by Key.
            return 0;
        }
    }
}
