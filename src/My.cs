namespace My;

using System.Windows.Forms;
using _0_ГЛР_ОИП_24;

// Экземпляры форм по умолчанию, как их даёт Visual Basic: форма создаётся заново, если её нет
// или она уже закрыта
internal static class MyProject
{
    internal static class Forms
    {
        private static frmMain m_frmMain;
        private static L_Выполнение_ПБ m_L_Выполнение_ПБ;

        public static frmMain frmMain => Create(ref m_frmMain);

        public static L_Выполнение_ПБ L_Выполнение_ПБ => Create(ref m_L_Выполнение_ПБ);

        private static T Create<T>(ref T instance) where T : Form, new()
        {
            if (instance == null || instance.IsDisposed)
            {
                instance = new T();
            }
            return instance;
        }
    }
}
