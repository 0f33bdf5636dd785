namespace Dorleria.NetExam.Common
{
    public static class CommonConfiguration
    {
        /// <summary>Folder of the theme under /Pics and /Resources.</summary>
        public const string ThemeStyleName = "Default";

        public const string ServerApplicationTitle = "Теоретический экзамен в ГИБДД. Сетевая версия. Сервер";

        /// <summary>The product's folder under ProgramData\&lt;vendor&gt;.</summary>
        public const string ProgramDataDirectory = "NetExam";

        /// <summary>The server's key under HKLM\Software\Dorleria Development.</summary>
        public const string ServerRegKey = "NetExam";
    }
}
