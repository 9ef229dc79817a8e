/*
 * These tests drive Form1 through its named controls, as a user would, and check the registry
 * values it leaves behind. Each test starts from an empty policy key, builds the form with Show,
 * and clicks buttons through PerformClick. Clicks that open a modal dialog block until it closes,
 * so WithDialog answers the dialog from a timer tick. Dispose releases the form after each test.
 */
namespace disable_run.Tests;

using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// Each test shows a Form1 as the program makes it, over Mono's registry in a fresh HOME.
public class Form1Tests : IDisposable
{
    /// <summary>
    /// The DisallowRun subkey holds the entries, and a DWORD of the same name on this key is the
    /// switch.
    /// </summary>
    private const string Policy = "Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer";
    private Form1 form;

    public Form1Tests()
    {
        // xUnit builds a new instance per test, so every test starts with no entries and no
        // switch; false means no error when the key is absent.
        Registry.CurrentUser.DeleteSubKeyTree(Policy, false);
    }

    public void Dispose()
    {
        // The form is null if a test fails before Show assigns it.
        form?.Dispose();
    }

    private static void Store(params string[] names)
    {
        // CreateSubKey also opens an existing key, and each name maps to name plus ".exe", so "3"
        // stores "3.exe".
        using var key = Registry.CurrentUser.CreateSubKey(Policy + "\\DisallowRun");
        foreach (var name in names)
            key.SetValue(name, name + ".exe");
    }

    private static string[] Stored()
    {
        using var key = Registry.CurrentUser.OpenSubKey(Policy + "\\DisallowRun");
        // Sorted by name so the result can be compared with a fixed array whatever order the
        // registry lists values in.
        return key.GetValueNames().OrderBy(name => name).ToArray();
    }

    private void Show()
    {
        form = new Form1();
        form.Show();
        // Processes pending messages so the form's load and show handlers have run before any
        // assertion.
        Application.DoEvents();
    }

    private T Control<T>(string name) where T : Control
    {
        // Looks up direct children by Name only, and a wrong type makes the cast throw.
        return (T)form.Controls[name];
    }

    private string[] Rows()
    {
        return Control<ListView>("ListView1").Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
    }

    // Runs a click that opens a modal dialog, and hands that dialog to answer once it shows.
    private static void WithDialog(Action click, Action<Form> answer)
    {
        // A Windows Forms timer ticks on the UI thread, which keeps pumping inside the dialog's
        // modal loop, so it fires while click is still blocked.
        using var timer = new Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            // Form1 is not modal, so only the dialog opened by the click can match.
            var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
            if (dialog is object)
            {
                // Stopped before answer so a later tick cannot reach the same dialog again.
                timer.Stop();
                answer(dialog);
            }
        };
        timer.Start();
        click();
    }

    private string ErrorBox(Action click)
    {
        // Stays null when the click opens no dialog, because the timer is disposed as soon as
        // click returns.
        string title = null;
        WithDialog(click, dialog =>
        {
            title = dialog.Text;
            dialog.Close();
        });
        return title;
    }

    [Fact]
    public void StartShowsStoredEntriesPaddedAndSortedWithCountAndSwitch()
    {
        // Rows are padded to two digits, so "1", "3", "12" show as "01", "03", "12".
        Store("12", "3", "1");
        // A switch value of 1 must tick CheckBox1.
        Registry.CurrentUser.CreateSubKey(Policy).SetValue("DisallowRun", 1, RegistryValueKind.DWord);
        Show();
        Assert.Equal(new[] { "01", "03", "12" }, Rows());
        Assert.Equal("3.exe", Control<ListView>("ListView1").Items[1].SubItems[1].Text);
        Assert.Equal("Число файлов : 3", Control<Label>("Label4").Text);
        Assert.True(Control<CheckBox>("CheckBox1").Checked);
        // The icon from Form1's resources, a white placeholder, not Mono's default one.
        Assert.Equal(Color.White.ToArgb(), form.Icon.ToBitmap().GetPixel(16, 16).ToArgb());
    }

    [Fact]
    public void AddFillsTheLowestFreeNumberThenGoesPastTheLast()
    {
        Store("1", "3");
        Show();
        foreach (var file in new[] { "b.exe", "c.exe" })
        {
            Control<TextBox>("TextBox2").Text = file;
            // A disabled button ignores PerformClick, and Add is normally enabled only by Browse.
            Control<Button>("Button1").Enabled = true;
            Control<Button>("Button1").PerformClick();
        }

        // Values are stored unpadded, though the rows show "02" and "04".
        Assert.Equal(new[] { "1", "2", "3", "4" }, Stored());
        Assert.Equal("b.exe", Registry.CurrentUser.OpenSubKey(Policy + "\\DisallowRun").GetValue("2"));
        Assert.Equal("c.exe", Registry.CurrentUser.OpenSubKey(Policy + "\\DisallowRun").GetValue("4"));
        Assert.Equal(new[] { "01", "02", "03", "04" }, Rows());
    }

    [Fact]
    public void RemoveDeletesTheSelectedRowsValueUnpadded()
    {
        Store("5", "10");
        Show();
        foreach (var row in new[] { "10", "05" })
        {
            var item = Control<ListView>("ListView1").Items.Cast<ListViewItem>().Single(i => i.Text == row);
            item.Selected = true;
            // Both are set because Remove with no focused row shows an error instead.
            item.Focused = true;
            Control<Button>("Button3").PerformClick();
        }

        Assert.Empty(Stored());
        Assert.Empty(Rows());
    }

    [Fact]
    public void BrowseFillsPathAndBareNameAndEnablesAdd()
    {
        var file = Path.Combine(Path.GetTempPath(), "a.exe");
        // An empty file is enough, since the dialog only needs the path to exist.
        File.WriteAllText(file, "");
        Show();
        WithDialog(() => Control<Button>("Button4").PerformClick(), dialog =>
        {
            var controls = dialog.Controls.Cast<Control>();
            // The dialog's editable combo box takes the file name, and "Open" confirms it.
            controls.OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
            controls.OfType<Button>().Single(button => button.Text == "Open").PerformClick();
        });
        Assert.Equal(file, Control<TextBox>("TextBox1").Text);
        Assert.Equal("a.exe", Control<TextBox>("TextBox2").Text);
        Assert.True(Control<Button>("Button1").Enabled);
    }

    [Fact]
    public void ErrorsAreShownWhenNothingIsSelectedOrTheSwitchIsMissing()
    {
        Store("1");
        Show();
        // Selecting and deselecting a row enables "Убрать" with no row focused.
        Control<ListView>("ListView1").Items[0].Selected = true;
        Control<ListView>("ListView1").Items[0].Selected = false;
        // The failed removal leaves the stored entry in place.
        Assert.Equal("Error", ErrorBox(() => Control<Button>("Button3").PerformClick()));
        Assert.Equal(new[] { "1" }, Stored());
        // The switch's value is deleted by another program while the box is ticked.
        Control<CheckBox>("CheckBox1").Checked = true;
        // Opened writable so the switch value can be deleted behind the form's back; unticking
        // then has nothing to delete.
        Registry.CurrentUser.OpenSubKey(Policy, true).DeleteValue("DisallowRun");
        Assert.Equal("Error", ErrorBox(() => Control<CheckBox>("CheckBox1").Checked = false));
    }

    [Fact]
    public void SwitchWritesDwordOneAndDeletesItWhenUnticked()
    {
        Show();
        var box = Control<CheckBox>("CheckBox1");
        box.Checked = true;
        Assert.Equal(1, Registry.CurrentUser.OpenSubKey(Policy).GetValue("DisallowRun"));
        Assert.Equal(RegistryValueKind.DWord, Registry.CurrentUser.OpenSubKey(Policy).GetValueKind("DisallowRun"));
        box.Checked = false;
        // Unticking removes the value outright instead of writing 0.
        Assert.Null(Registry.CurrentUser.OpenSubKey(Policy).GetValue("DisallowRun"));
    }

    [Fact]
    public void MoreShowsForm2AgainAfterItWasClosed()
    {
        Show();
        for (int i = 0; i < 2; i++)
        {
            // The second pass checks that Button5 still works after the first Form2 was closed,
            // which disposes a modeless form.
            Control<Button>("Button5").PerformClick();
            var more = Application.OpenForms.OfType<Form2>().Single();
            Assert.True(more.Visible);
            more.Close();
            // Lets the close finish so OpenForms no longer lists the old Form2.
            Application.DoEvents();
        }
    }

    [Fact]
    public void ApplyNotifiesTheShellAndEndsExplorer()
    {
        // Path of the stubs/explorer program, four directories above the test output directory.
        var stub = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "explorer");
        Show();
        using var explorer = Process.Start(stub);
        try
        {
            Control<Button>("Button2").PerformClick();
            // Button2 must end the process within 5000 ms and leave Form1 open.
            Assert.True(explorer.WaitForExit(5000));
            Assert.True(form.Visible);
        }
        finally
        {
            // Ends the process when an assertion failed first, so no process outlives the test.
            if (!explorer.HasExited)
                explorer.Kill();
        }
    }
}
