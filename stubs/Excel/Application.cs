// Stand-in: sostituisce Microsoft Excel, il server COM "Excel.Application" che ArchiviaDoc crea con
// Interaction.CreateObject per l'importazione (@IMPOR). Solo i membri chiamati da importaXLS:
// Workbooks.Open, ActiveWorkbook.SaveAs (formato 20, testo), ActiveWorkbook.Close e Quit.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Excel
{
    [ProgId("Excel.Application")]
    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public Workbooks Workbooks { get; private set; }
        public Workbook ActiveWorkbook { get; internal set; }

        /// <summary>
        /// Chiude Excel: non resta alcuna cartella di lavoro aperta.
        /// </summary>
        public void Quit()
        {
            ActiveWorkbook = null;
        }
    }

    public class Workbooks
    {
        private readonly Application application;

        internal Workbooks(Application application)
        {
            this.application = application;
        }

        /// <summary>
        /// Apre la cartella di lavoro, che diventa quella attiva.
        /// </summary>
        public Workbook Open(string fileName)
        {
            application.ActiveWorkbook = new Workbook(application, File.ReadAllText(fileName));
            return application.ActiveWorkbook;
        }
    }

    public class Workbook
    {
        /// <summary>
        /// xlTextWindows: testo separato da tabulazioni.
        /// </summary>
        public const int xlTextWindows = 20;

        private readonly Application application;
        private readonly string text;

        internal Workbook(Application application, string text)
        {
            this.application = application;
            this.text = text;
        }

        public void SaveAs(string fileName, int fileFormat)
        {
            if (fileFormat != xlTextWindows)
            {
                throw new NotSupportedException("Formato di salvataggio non gestito: " + fileFormat);
            }
            File.WriteAllText(fileName, text);
        }

        public void Close(bool saveChanges)
        {
            application.ActiveWorkbook = null;
        }
    }
}
