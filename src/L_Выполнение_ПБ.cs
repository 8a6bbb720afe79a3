/*
 * A progress window with a fixed client area of 340 by 80 whose only control, LabelFile, fills it
 * and centres any text set on it.
 */
namespace _0_ГЛР_ОИП_24;

using System.Drawing;
using System.Windows.Forms;

// Окно хода выполнения отчёта
internal class L_Выполнение_ПБ : Form
{
    internal Label LabelFile = new Label();

    public L_Выполнение_ПБ()
    {
        Text = "Выполнение";
        ClientSize = new Size(340, 80);
        LabelFile.Dock = DockStyle.Fill;
        LabelFile.TextAlign = ContentAlignment.MiddleCenter;
        Controls.Add(LabelFile);
    }
}
