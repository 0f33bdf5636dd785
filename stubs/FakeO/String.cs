// Stand-in for FakeO (not served): random text.
using System.Linq;

namespace FakeO
{
    public static class String
    {
        public static string Random(int length) =>
            new string(Enumerable.Range(0, length).Select(_ => (char)('a' + Number.Random.Next(26))).ToArray());
    }
}
