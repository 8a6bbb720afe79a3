namespace _0_ГЛР_ОИП_24;

using System.IO;
using Microsoft.VisualBasic.CompilerServices;

[StandardModule]
internal sealed class mdlПараметры
{
    // строка подключения OLE DB, {0} - файл БД
    public static string strConnBD = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0}";

    // файл БД в текущей директории, где отчёты ищут и Шаблоны\
    public static string strBD => Directory.GetCurrentDirectory() + "\\БД\\ГЛР.accdb";

    public static dynamic myWB;            // заполняемая книга Excel
    public static dynamic myWS;            // заполняемый лист Excel
}
