namespace Dorleria.NetExam.Common
{
    public class Language
    {
        public static Language Instance { get; } = new Language();

        public string Get(string key, string defaultValue) => defaultValue;
    }
}
