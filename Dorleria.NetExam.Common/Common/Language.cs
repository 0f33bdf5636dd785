// Own code (missing in the first commit): the program's texts by key. No language file is in the repository, so
// each text is the default that the caller gives with its key.
namespace Dorleria.NetExam.Common
{
    public class Language
    {
        public static Language Instance { get; } = new Language();

        public string Get(string key, string defaultValue) => defaultValue;
    }
}
