namespace disable_run.My;

using Microsoft.VisualBasic.Devices;

// What the VB compiler generates as My for Form1's calls: My.Computer and the default form instances.
internal static class MyProject
{
    internal static Computer Computer { get; } = new Computer();

    internal static MyForms Forms { get; } = new MyForms();

    internal sealed class MyForms
    {
        private Form2 m_Form2;

        public Form2 Form2
        {
            get
            {
                // A default instance is made anew once the last one was closed.
                if (m_Form2 is null || m_Form2.IsDisposed)
                    m_Form2 = new Form2();
                return m_Form2;
            }
        }
    }
}
