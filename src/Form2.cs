/*
 * An empty secondary window titled "Дополнительно", 284 by 261 client pixels, with layout
 * suspended while its properties are set.
 */
namespace disable_run;

using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

[DesignerGenerated()]
public class Form2 : Form
{
    public Form2()
    {
        InitializeComponent();
    }

    [DebuggerStepThrough()]
    private void InitializeComponent()
    {
        SuspendLayout();
        // 
        // Form2
        // 
        AutoScaleDimensions = new SizeF(6, 13);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(284, 261);
        Name = "Form2";
        Text = "Дополнительно";
        ResumeLayout(false);
    }
}
