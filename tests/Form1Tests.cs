namespace disable_run.Tests;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// Each test shows a Form1 as the program makes it, over Mono's registry in a fresh HOME.
public class Form1Tests : IDisposable
{
    private const string Policy = "Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer";
    private Form1 form;

    public Form1Tests()
    {
        Registry.CurrentUser.DeleteSubKeyTree(Policy, false);
    }

    public void Dispose()
    {
        form?.Dispose();
    }

    private static void Store(params string[] names)
    {
        using var key = Registry.CurrentUser.CreateSubKey(Policy + "\\DisallowRun");
        foreach (var name in names)
            key.SetValue(name, name + ".exe");
    }

    private static string[] Stored()
    {
        using var key = Registry.CurrentUser.OpenSubKey(Policy + "\\DisallowRun");
        return key.GetValueNames().OrderBy(name => name).ToArray();
    }

    private Form1 Show()
    {
        form = new Form1();
        form.Show();
        Application.DoEvents();
        return form;
    }

    private T Control<T>(string name) where T : Control
    {
        return (T)form.Controls[name];
    }

    private string[] Rows()
    {
        return Control<ListView>("ListView1").Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
    }

    [Fact]
    public void StartShowsStoredEntriesPaddedAndSortedWithCountAndSwitch()
    {
        Store("12", "3", "1");
        Registry.CurrentUser.CreateSubKey(Policy).SetValue("DisallowRun", 1, RegistryValueKind.DWord);
        Show();
        Assert.Equal(new[] { "01", "03", "12" }, Rows());
        Assert.Equal("3.exe", Control<ListView>("ListView1").Items[1].SubItems[1].Text);
        Assert.Equal("Число файлов : 3", Control<Label>("Label4").Text);
        Assert.True(Control<CheckBox>("CheckBox1").Checked);
    }

    [Fact]
    public void AddFillsTheLowestFreeNumberThenGoesPastTheLast()
    {
        Store("1", "3");
        Show();
        foreach (var file in new[] { "b.exe", "c.exe" })
        {
            Control<TextBox>("TextBox2").Text = file;
            Control<Button>("Button1").Enabled = true;
            Control<Button>("Button1").PerformClick();
        }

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
            item.Focused = true;
            Control<Button>("Button3").PerformClick();
        }

        Assert.Empty(Stored());
        Assert.Empty(Rows());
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
        Assert.Null(Registry.CurrentUser.OpenSubKey(Policy).GetValue("DisallowRun"));
    }

    [Fact]
    public void MoreShowsForm2AgainAfterItWasClosed()
    {
        Show();
        for (int i = 0; i < 2; i++)
        {
            Control<Button>("Button5").PerformClick();
            var more = Application.OpenForms.OfType<Form2>().Single();
            Assert.True(more.Visible);
            more.Close();
            Application.DoEvents();
        }
    }

    [Fact]
    public void ApplyNotifiesTheShellAndEndsExplorer()
    {
        var stub = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "explorer");
        using var explorer = Process.Start(stub);
        Show();
        Control<Button>("Button2").PerformClick();
        Assert.True(explorer.WaitForExit(5000));
        Assert.False(form.IsDisposed);
    }
}
