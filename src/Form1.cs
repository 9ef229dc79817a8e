/*
 * Provides a Windows Forms window for editing the current user's Explorer DisallowRun policy in
 * the registry. On load, load_all reads the numbered values under the DisallowRun key into a
 * two-column list, and the check box is set from the DisallowRun flag. Picking an executable fills
 * in its file name; Add stores that name under the lowest unused number found by num and reloads
 * the list. Remove deletes the focused entry and reloads. Apply notifies the shell and ends an
 * explorer process, and the shared field n carries the chosen number from num to Button1_Click.
 */
namespace disable_run;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;

[DesignerGenerated()]
public class Form1 : Form
{
    private IContainer components = null;

    [AccessedThroughProperty("Button1")]
    private Button _Button1;

    [AccessedThroughProperty("TextBox1")]
    private TextBox _TextBox1;

    [AccessedThroughProperty("CheckBox1")]
    private CheckBox _CheckBox1;

    [AccessedThroughProperty("Button2")]
    private Button _Button2;

    [AccessedThroughProperty("ListView1")]
    private ListView _ListView1;

    [AccessedThroughProperty("Button3")]
    private Button _Button3;

    [AccessedThroughProperty("Button4")]
    private Button _Button4;

    [AccessedThroughProperty("TextBox2")]
    private TextBox _TextBox2;

    [AccessedThroughProperty("Label1")]
    private Label _Label1;

    [AccessedThroughProperty("Label2")]
    private Label _Label2;

    [AccessedThroughProperty("Label3")]
    private Label _Label3;

    [AccessedThroughProperty("Label4")]
    private Label _Label4;

    [AccessedThroughProperty("Button5")]
    private Button _Button5;
    /// <summary>
    /// Passed to SHChangeNotify in Button2_Click as the association-changed event; the IDLIST flag
    /// is harmless because both item pointers are zero.
    /// </summary>
    private const uint SHCNE_ASSOCCHANGED = 0x8000000U;
    private const uint SHCNF_IDLIST = 0U;
    /// <summary>
    /// Holds the next value name for a new entry. It starts at 1, is reset to 1 by each load_all,
    /// and is then set by num just before Button1_Click writes it.
    /// </summary>
    private int n;

    /// <summary>
    /// Declares the shell32 change-notification function so Button2_Click can call it directly.
    /// </summary>
    [DllImport("shell32.dll", EntryPoint = "SHChangeNotify", CharSet = CharSet.Auto, SetLastError = true)]
    public extern static void SHChangeNotify(uint wEventId, uint uFlags, nint dwItem1, nint dwItem2);

    public Form1()
    {
        // The Load handler is hooked before InitializeComponent, but it only runs once the form is
        // shown, after every control exists.
        Load += new EventHandler(Form1_Load);
        __ENCAddToList(this);
        n = 1;
        InitializeComponent();
    }

    private static List<WeakReference> __ENCList = new List<WeakReference>();

    [DebuggerNonUserCode()]
    private static void __ENCAddToList(object value)
    {
        // The lock keeps concurrent constructors from compacting and adding to the shared list at
        // the same time.
        lock (__ENCList)
        {
            // Dead entries are purged only when the list is full, so pruning happens just before a
            // growth. For example, at capacity 4 with one collected form, three live references
            // are moved to the front, the capacity drops to 3, and then Add grows it again.
            if (__ENCList.Count == __ENCList.Capacity)
            {
                int index = 0;
                for (int i = 0; i < __ENCList.Count; i++)
                {
                    var wref = __ENCList[i];
                    if (wref.IsAlive)
                    {
                        if (i != index)
                            __ENCList[index] = __ENCList[i];
                        index = checked(index + 1);
                    }
                }

                __ENCList.RemoveRange(index, checked(__ENCList.Count - index));
                __ENCList.Capacity = __ENCList.Count;
            }

            // Only a weak reference is kept, so this list never keeps a closed form alive.
            __ENCList.Add(new WeakReference(RuntimeHelpers.GetObjectValue(value)));
        }
    }

    // Форма переопределяет dispose для очистки списка компонентов.
    [DebuggerNonUserCode()]
    protected override void Dispose(bool disposing)
    {
        try
        {
            // The components container is created only when the designer needs one, so it may be
            // null here.
            if (disposing && components is object)
            {
                components.Dispose();
            }
        }
        finally
        {
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Button1, Button3 and TextBox2 start disabled. Button1 becomes enabled after a file is
    /// picked, and Button3 after a list selection.
    /// </summary>
    [DebuggerStepThrough()]
    private void InitializeComponent()
    {
        var resources = new ComponentResourceManager(typeof(Form1));
        Button1 = new Button();
        TextBox1 = new TextBox();
        CheckBox1 = new CheckBox();
        Button2 = new Button();
        ListView1 = new ListView();
        Button3 = new Button();
        Button4 = new Button();
        TextBox2 = new TextBox();
        Label1 = new Label();
        Label2 = new Label();
        Label3 = new Label();
        Label4 = new Label();
        Button5 = new Button();
        SuspendLayout();
        // 
        // Button1
        // 
        Button1.Enabled = false;
        Button1.Location = new Point(12, 94);
        Button1.Name = "Button1";
        Button1.Size = new Size(115, 24);
        Button1.TabIndex = 0;
        Button1.Text = "Добавить";
        Button1.UseVisualStyleBackColor = true;
        // 
        // TextBox1
        // 
        TextBox1.Location = new Point(12, 23);
        TextBox1.Name = "TextBox1";
        TextBox1.Size = new Size(277, 20);
        TextBox1.TabIndex = 1;
        // 
        // CheckBox1
        // 
        CheckBox1.AutoSize = true;
        CheckBox1.Location = new Point(241, 71);
        CheckBox1.Name = "CheckBox1";
        CheckBox1.Size = new Size(75, 17);
        CheckBox1.TabIndex = 2;
        CheckBox1.Text = "Включить";
        CheckBox1.UseVisualStyleBackColor = true;
        // 
        // Button2
        // 
        Button2.Location = new Point(12, 151);
        Button2.Name = "Button2";
        Button2.Size = new Size(304, 23);
        Button2.TabIndex = 3;
        Button2.Text = "Принять изменения";
        Button2.UseVisualStyleBackColor = true;
        // 
        // ListView1
        // 
        ListView1.Location = new Point(12, 220);
        ListView1.Name = "ListView1";
        ListView1.Size = new Size(304, 263);
        ListView1.TabIndex = 4;
        ListView1.UseCompatibleStateImageBehavior = false;
        // 
        // Button3
        // 
        Button3.Enabled = false;
        Button3.Location = new Point(173, 489);
        Button3.Name = "Button3";
        Button3.Size = new Size(144, 26);
        Button3.TabIndex = 5;
        Button3.Text = "Убрать";
        Button3.UseVisualStyleBackColor = true;
        // 
        // Button4
        // 
        Button4.Location = new Point(292, 23);
        Button4.Name = "Button4";
        Button4.Size = new Size(24, 20);
        Button4.TabIndex = 6;
        Button4.Text = "...";
        Button4.UseVisualStyleBackColor = true;
        // 
        // TextBox2
        // 
        TextBox2.Enabled = false;
        TextBox2.Location = new Point(12, 68);
        TextBox2.Name = "TextBox2";
        TextBox2.Size = new Size(173, 20);
        TextBox2.TabIndex = 7;
        // 
        // Label1
        // 
        Label1.AutoSize = true;
        Label1.Location = new Point(12, 7);
        Label1.Name = "Label1";
        Label1.Size = new Size(74, 13);
        Label1.TabIndex = 8;
        Label1.Text = "Путь к файлу";
        // 
        // Label2
        // 
        Label2.AutoSize = true;
        Label2.Location = new Point(12, 52);
        Label2.Name = "Label2";
        Label2.Size = new Size(64, 13);
        Label2.TabIndex = 9;
        Label2.Text = "Имя файла";
        // 
        // Label3
        // 
        Label3.AutoSize = true;
        Label3.Location = new Point(13, 204);
        Label3.Name = "Label3";
        Label3.Size = new Size(88, 13);
        Label3.TabIndex = 10;
        Label3.Text = "Список файлов:";
        // 
        // Label4
        // 
        Label4.AutoSize = true;
        Label4.Location = new Point(10, 489);
        Label4.Name = "Label4";
        Label4.Size = new Size(86, 13);
        Label4.TabIndex = 13;
        Label4.Text = "Число файлов :";
        // 
        // Button5
        // 
        Button5.Location = new Point(202, 120);
        Button5.Name = "Button5";
        Button5.Size = new Size(114, 25);
        Button5.TabIndex = 14;
        Button5.Text = "Дополнительно";
        Button5.UseVisualStyleBackColor = true;
        // 
        // Form1
        // 
        AutoScaleDimensions = new SizeF(6, 13);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(329, 527);
        Controls.Add(Button5);
        Controls.Add(Label4);
        Controls.Add(Label3);
        Controls.Add(Label2);
        Controls.Add(Label1);
        Controls.Add(TextBox2);
        Controls.Add(Button4);
        Controls.Add(Button3);
        Controls.Add(ListView1);
        Controls.Add(Button2);
        Controls.Add(CheckBox1);
        Controls.Add(TextBox1);
        Controls.Add(Button1);
        Icon = (Icon)resources.GetObject("$this.Icon");
        Name = "Form1";
        Text = "Disable Run";
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>
    /// Each event-bearing control property detaches the handler from the old control and attaches
    /// it to the new one, so assigning a control in InitializeComponent is what wires its event.
    /// Removing works with a freshly made delegate because delegates to the same method on the same
    /// instance compare equal.
    /// </summary>
    internal virtual Button Button1
    {
        [DebuggerNonUserCode()]
        get
        {
            return _Button1;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        [DebuggerNonUserCode()]
        set
        {
            EventHandler handler = new EventHandler(Button1_Click);
            if (_Button1 is object)
            {
                _Button1.Click -= handler;
            }

            _Button1 = value;
            if (_Button1 is object)
            {
                _Button1.Click += handler;
            }
        }
    }

    /// <summary>
    /// Controls without handlers use plain setters, so assigning them wires nothing.
    /// </summary>
    internal virtual TextBox TextBox1
    {
        [DebuggerNonUserCode()]
        get
        {
            return _TextBox1;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        [DebuggerNonUserCode()]
        set
        {
            _TextBox1 = value;
        }
    }

    internal virtual CheckBox CheckBox1
    {
        [DebuggerNonUserCode()]
        get
        {
            return _CheckBox1;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        [DebuggerNonUserCode()]
        set
        {
            EventHandler handler = new EventHandler(CheckBox1_CheckedChanged);
            if (_CheckBox1 is object)
            {
                _CheckBox1.CheckedChanged -= handler;
            }

            _CheckBox1 = value;
            if (_CheckBox1 is object)
            {
                _CheckBox1.CheckedChanged += handler;
            }
        }
    }

    internal virtual Button Button2
    {
        [DebuggerNonUserCode()]
        get
        {
            return _Button2;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        [DebuggerNonUserCode()]
        set
        {
            EventHandler handler = new EventHandler(Button2_Click);
            if (_Button2 is object)
            {
                _Button2.Click -= handler;
            }

            _Button2 = value;
            if (_Button2 is object)
            {
                _Button2.Click += handler;
            }
        }
    }

    internal virtual ListView ListView1
    {
        [DebuggerNonUserCode()]
        get
        {
            return _ListView1;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        [DebuggerNonUserCode()]
        set
        {
            EventHandler handler = new EventHandler(ListView1_SelectedIndexChanged);
            if (_ListView1 is object)
            {
                _ListView1.SelectedIndexChanged -= handler;
            }

            _ListView1 = value;
            if (_ListView1 is object)
            {
                _ListView1.SelectedIndexChanged += handler;
            }
        }
    }

    internal virtual Button Button3
    {
        [DebuggerNonUserCode()]
        get
        {
            return _Button3;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        [DebuggerNonUserCode()]
        set
        {
            EventHandler handler = new EventHandler(Button3_Click);
            if (_Button3 is object)
            {
                _Button3.Click -= handler;
            }

            _Button3 = value;
            if (_Button3 is object)
            {
                _Button3.Click += handler;
            }
        }
    }

    internal virtual Button Button4
    {
        [DebuggerNonUserCode()]
        get
        {
            return _Button4;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        [DebuggerNonUserCode()]
        set
        {
            EventHandler handler = new EventHandler(Button4_Click);
            if (_Button4 is object)
            {
                _Button4.Click -= handler;
            }

            _Button4 = value;
            if (_Button4 is object)
            {
                _Button4.Click += handler;
            }
        }
    }

    internal virtual TextBox TextBox2
    {
        [DebuggerNonUserCode()]
        get
        {
            return _TextBox2;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        [DebuggerNonUserCode()]
        set
        {
            _TextBox2 = value;
        }
    }

    internal virtual Label Label1
    {
        [DebuggerNonUserCode()]
        get
        {
            return _Label1;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        [DebuggerNonUserCode()]
        set
        {
            _Label1 = value;
        }
    }

    internal virtual Label Label2
    {
        [DebuggerNonUserCode()]
        get
        {
            return _Label2;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        [DebuggerNonUserCode()]
        set
        {
            _Label2 = value;
        }
    }

    internal virtual Label Label3
    {
        [DebuggerNonUserCode()]
        get
        {
            return _Label3;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        [DebuggerNonUserCode()]
        set
        {
            _Label3 = value;
        }
    }

    internal virtual Label Label4
    {
        [DebuggerNonUserCode()]
        get
        {
            return _Label4;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        [DebuggerNonUserCode()]
        set
        {
            _Label4 = value;
        }
    }

    internal virtual Button Button5
    {
        [DebuggerNonUserCode()]
        get
        {
            return _Button5;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        [DebuggerNonUserCode()]
        set
        {
            EventHandler handler = new EventHandler(Button5_Click);
            if (_Button5 is object)
            {
                _Button5.Click -= handler;
            }

            _Button5 = value;
            if (_Button5 is object)
            {
                _Button5.Click += handler;
            }
        }
    }

    /// <summary>
    /// Finds the lowest missing number among the numeric entries. It relies on load_all having
    /// sorted the list and having zero-padded numbers below 10. With entries 01, 02 and 04, the
    /// texts convert to 1 and 2 and match i, then 4 differs from 3, so n becomes 3. With 01, 02 and
    /// 03 the loop finishes with i at 4.
    /// </summary>
    public void num()
    {
        int i = 1;
        for (int c = 0; c < ListView1.Items.Count; c++)
        {
            ListView1.Items[c].Focused = true;
            // Focusing each row in turn makes FocusedItem the current row. A non-numeric name
            // holds no number, so it is passed over.
            if (!Information.IsNumeric(ListView1.FocusedItem.Text))
                continue;
            // A mismatch means the number i is unused. Returning here keeps the first gap, even
            // when the gap is 1 itself.
            if (i != Conversions.ToInteger(ListView1.FocusedItem.Text))
            {
                n = i;
                return;
            }

            i = checked(i + 1);
        }

        // When no gap was found, n is still at the 1 set by load_all, so it takes the number after
        // the last one. An empty list leaves n at 1.
        if (n == 1)
            n = i;
    }

    private void Button1_Click(object sender, EventArgs e)
    {
        // Does nothing until Button4_Click has filled in a file name.
        if (Operators.CompareString(TextBox2.Text, "", false) != 0)
        {
            num();
            // The value name is the chosen number and its data is the bare file name, not the full
            // path. Registry.SetValue creates the DisallowRun key when it is absent.
            reg_wr("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer\\DisallowRun", Conversions.ToString(n), TextBox2.Text, RegistryValueKind.String);
            // load_all reloads the list and resets n, so the next Add recomputes the number from
            // the refreshed list.
            load_all();
            // Disabled again because load_all has cleared the text boxes. Another file must be
            // picked before the next Add.
            Button1.Enabled = false;
        }
    }

    /// <summary>
    /// Failures are reported in a message box and not rethrown, so callers carry on, for example
    /// with load_all after a failed write.
    /// </summary>
    public void reg_wr(string path, string name, string value, RegistryValueKind type)
    {
        try
        {
            My.MyProject.Computer.Registry.SetValue(path, name, value, type);
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            Interaction.MsgBox(ex.Message, MsgBoxStyle.Critical, "Error");
            ProjectData.ClearProjectError();
        }
    }

    private void CheckBox1_CheckedChanged(object sender, EventArgs e)
    {
        // Form1_Load sets Checked when the flag is already 1, which also runs this branch and
        // writes the same value again.
        if (CheckBox1.Checked)
            reg_wr("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer\\", "DisallowRun", "1", RegistryValueKind.DWord);
        else
        {
            try
            {
                // If the Explorer key or the DisallowRun value is missing, the call that follows
                // throws and the catch shows its message.
                using var key = My.MyProject.Computer.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer", RegistryKeyPermissionCheck.ReadWriteSubTree);
                key.DeleteValue("DisallowRun");
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Interaction.MsgBox(ex.Message, MsgBoxStyle.Critical, "Error");
                ProjectData.ClearProjectError();
            }
        }
    }

    public void load_all()
    {
        // Everything is cleared and n is reset, so each reload starts from a blank form.
        ListView1.Items.Clear();
        TextBox1.Clear();
        TextBox2.Clear();
        n = 1;
        string s = "";
        try
        {
            // If the DisallowRun key does not exist, OpenSubKey returns null and GetValueNames
            // throws. The catch below swallows it, leaving the list empty and the count at 0.
            using var key = My.MyProject.Computer.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer\\DisallowRun", false);
            foreach (var name in key.GetValueNames())
            {
                // Numbers below 10 get a leading zero so the ascending text sort keeps them in
                // numeric order, for example 03 before 10. Names with more digits or non-numeric
                // names are shown as they are.
                if (Information.IsNumeric(name) && Conversions.ToInteger(name) < 10)
                    s = "0" + name;
                else
                {
                    s = name;
                }

                // The value's data is added late-bound as the second column of the new row.
                NewLateBinding.LateCall(ListView1.Items.Add(s).SubItems, null, "Add", new object[] { RuntimeHelpers.GetObjectValue(key.GetValue(name)) }, null, null, null, true);
            }
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            ProjectData.ClearProjectError();
        }

        Label4.Text = "Число файлов : " + Conversions.ToString(ListView1.Items.Count);
        // Setting the sort order after filling sorts the rows, which num depends on.
        ListView1.Sorting = SortOrder.Ascending;
    }

    private void Form1_Load(object sender, EventArgs e)
    {
        // The two columns and the details view are set up before the first load_all fills the
        // rows.
        ListView1.View = View.Details;
        ListView1.GridLines = true;
        ListView1.Columns.Add("Имя ключа", 150, HorizontalAlignment.Left);
        ListView1.Columns.Add("Значение ключа", 150, HorizontalAlignment.Left);
        ListView1.FullRowSelect = true;
        load_all();
        try
        {
            // A missing value yields the null default, and comparing that with "1" is false, so
            // the box stays clear.
            object a = RuntimeHelpers.GetObjectValue(My.MyProject.Computer.Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer\\", "DisallowRun", null));
            if (Operators.ConditionalCompareObjectEqual(a, "1", false))
                CheckBox1.Checked = true;
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            ProjectData.ClearProjectError();
        }
    }

    private void Button2_Click(object sender, EventArgs e)
    {
        // Tells the shell that associations changed, with no items, before the shell is restarted.
        SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
        // Ends the first process named explorer after the notification, so the new policy takes
        // effect when the shell starts again.
        Process.GetProcessesByName("explorer")[0].Kill();
    }

    private void Button3_Click(object sender, EventArgs e)
    {
        string s = "";
        try
        {
            // Strips the padding added by load_all so the real value name is deleted, for example
            // 03 becomes 3. The replace removes every zero, which matters only for the
            // single-digit case. With no focused row the access throws, and the catch asks the
            // user to pick an entry.
            if (Information.IsNumeric(ListView1.FocusedItem.Text) && Conversions.ToInteger(ListView1.FocusedItem.Text) < 10)
                s = Strings.Replace(ListView1.FocusedItem.Text, "0", "", 1, -1, CompareMethod.Binary);
            else
            {
                s = ListView1.FocusedItem.Text;
            }

            using var key = My.MyProject.Computer.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer\\DisallowRun", RegistryKeyPermissionCheck.ReadWriteSubTree);
            key.DeleteValue(s);
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            Interaction.MsgBox("Выберите объект", MsgBoxStyle.Critical, "Error");
            ProjectData.ClearProjectError();
        }

        // The list is reloaded whether or not the delete succeeded, and Remove is disabled until a
        // new selection.
        load_all();
        Button3.Enabled = false;
    }

    private void Button4_Click(object sender, EventArgs e)
    {
        var openFileDialog1 = new OpenFileDialog();
        openFileDialog1.Title = "Открыть";
        // Only .exe files are offered. TextBox1 keeps the full path for display, while TextBox2
        // gets just the file name that Button1_Click stores.
        openFileDialog1.Filter = "Исполняемые файлы (*.exe)|*.exe;";
        openFileDialog1.FilterIndex = 1;
        openFileDialog1.FileName = "";
        if (openFileDialog1.ShowDialog() == DialogResult.OK)
        {
            TextBox1.Text = openFileDialog1.FileName;
            TextBox2.Text = Path.GetFileName(TextBox1.Text);
            Button1.Enabled = true;
        }
    }

    private void ListView1_SelectedIndexChanged(object sender, EventArgs e)
    {
        Button3.Enabled = true;
    }

    private void Button5_Click(object sender, EventArgs e)
    {
        // Shows the project's default Form2 instance without blocking this form.
        My.MyProject.Forms.Form2.Show();
    }
}
