/*
 * Main window that collects a report period, a region code and a district code, and starts one of
 * two reports. Each button passes the raw text of the two code boxes to the matching L_Отчёты
 * method. The period box is not an argument, but it is internal like the other fields.
 */
namespace _0_ГЛР_ОИП_24;

using System;
using System.Drawing;
using System.Windows.Forms;

// Главное окно: период отчёта, коды субъекта РФ и лесничества, кнопки форм 9-ГЛР и 15-ГЛР
internal class frmMain : Form
{
    internal ComboBox cmbox_ПериодОтчета = new ComboBox();
    internal TextBox txt_КодСубъектаРФ = new TextBox();
    internal TextBox txt_КодЛесничества = new TextBox();
    internal Button btn_Форма9 = new Button();
    internal Button btn_Форма15 = new Button();

    public frmMain()
    {
        Text = "Формы 9-ГЛР и 15-ГЛР";
        ClientSize = new Size(380, 150);
        AddField("Период отчёта", cmbox_ПериодОтчета, 12);
        AddField("Код субъекта РФ", txt_КодСубъектаРФ, 42);
        AddField("Код лесничества (* - все)", txt_КодЛесничества, 72);
        btn_Форма9.Text = "Форма 9-ГЛР";
        btn_Форма9.SetBounds(12, 108, 170, 30);
        btn_Форма9.Click += btn_Форма9_Click;
        btn_Форма15.Text = "Форма 15-ГЛР";
        btn_Форма15.SetBounds(198, 108, 170, 30);
        btn_Форма15.Click += btn_Форма15_Click;
        Controls.AddRange(new Control[] { btn_Форма9, btn_Форма15 });
    }

    /// <summary>
    /// The caption goes at x 12 and the input at x 198, each 170 wide. The caption sits 3 pixels
    /// lower so its text lines up with the 24-pixel input. The callers' rows at 12, 42 and 72 are
    /// 30 apart.
    /// </summary>
    private void AddField(string caption, Control field, int top)
    {
        Label label = new Label();
        label.Text = caption;
        label.SetBounds(12, top + 3, 170, 20);
        field.SetBounds(198, top, 170, 24);
        Controls.AddRange(new Control[] { label, field });
    }

    private void btn_Форма9_Click(object sender, EventArgs e)
    {
        L_Отчёты.L_Форма_9_ФГИС_лесн(txt_КодСубъектаРФ.Text, txt_КодЛесничества.Text);
    }

    private void btn_Форма15_Click(object sender, EventArgs e)
    {
        L_Отчёты.L_Форма_15_ФГИС_лесн(txt_КодСубъектаРФ.Text, txt_КодЛесничества.Text);
    }
}
