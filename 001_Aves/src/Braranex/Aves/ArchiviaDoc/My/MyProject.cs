using System.CodeDom.Compiler;
using System.ComponentModel;

namespace BraraNex.Aves.ArchiviaDoc.My
{
    /// <summary>
    /// Radice "My" del modello applicativo di Visual Basic: applicazione, computer e form predefiniti.
    /// </summary>
    [GeneratedCode("MyTemplate", "8.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class MyProject
    {
        private static MyApplication m_Application;
        private static MyComputer m_Computer;
        private static MyForms m_Forms;

        internal static MyApplication Application
        {
            get { return m_Application ?? (m_Application = new MyApplication()); }
        }

        internal static MyComputer Computer
        {
            get { return m_Computer ?? (m_Computer = new MyComputer()); }
        }

        internal static MyForms Forms
        {
            get { return m_Forms ?? (m_Forms = new MyForms()); }
        }

        /// <summary>
        /// Istanze predefinite dei form: una nuova se quella precedente è stata chiusa.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal sealed class MyForms
        {
            private MainHiddenForm m_MainHiddenForm;

            public MainHiddenForm MainHiddenForm
            {
                get
                {
                    if (m_MainHiddenForm == null || m_MainHiddenForm.IsDisposed)
                    {
                        m_MainHiddenForm = new MainHiddenForm();
                    }
                    return m_MainHiddenForm;
                }
                set { m_MainHiddenForm = value; }
            }
        }
    }
}
