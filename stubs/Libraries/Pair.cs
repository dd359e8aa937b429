// Stand-in for Unity 3's Microsoft.Practices.Unity.Utility.Pair, gone from the served Unity 5:
// two values held together.
namespace Microsoft.Practices.Unity.Utility
{
    public class Pair<TFirst, TSecond>
    {
        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; private set; }

        public TSecond Second { get; private set; }
    }

    public static class Pair
    {
        public static Pair<TFirst, TSecond> Make<TFirst, TSecond>(TFirst first, TSecond second)
        {
            return new Pair<TFirst, TSecond>(first, second);
        }
    }
}
